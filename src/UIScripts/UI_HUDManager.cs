/*
 * Drives the two-player HUD. It waits until the other singletons it needs exist, caches them, and
 * subscribes to inventory, settings, spawn, portrait-dialog and scene-loading events, each of
 * which ends up refreshing the player panels. UpdatePlayerHUD pulls stamina, special, recruit and
 * money from each Player and picks one display mode per slot. SetPlayerHUDData fills the per-slot
 * display data and the paired "chatty" character table, which AnimateChattyPortrait, Update and
 * SetChattyIdle use to swap talking faces. A CanvasGroup alpha coroutine fades the whole HUD out
 * while portraits or scene loads run and back in afterwards, but never on front-end scenes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using NaughtyAttributes;
using DG.Tweening;
using VALLARIA;

public class UI_HUDManager : MonoBehaviour
{	
	/// <summary>
	/// Static handle assigned in OnEnable, so the most recently enabled instance is the one
	/// returned.
	/// </summary>
	public static UI_HUDManager Instance;

    /// <summary>
    /// ToggleMultiplayer indexes this array by (int)PlayerCharacters, so it relies on entries
    /// sitting in enum order. DisplayDataByCharacter is built from it keyed by each entry's
    /// Character, and a repeated Character makes Dictionary.Add throw.
    /// </summary>
    [SerializeField] Data_CharacterHUDDisplay[] _HUDs;
    [SerializeField] UI_HUD_Player[] _playerHUDs;
	[SerializeField] Vector2[] _healthPortraitValues;
	[SerializeField] UI_PortraitDialogSystem _portraitDialogSystem;
	[SerializeField] CanvasGroup _canvasGroup;

	/// <summary>
	/// Display data for slot 0 and slot 1, meaning the character drawn on each panel; reallocated
	/// in CoWaitForComponents and InitPlayerHUD.
	/// </summary>
	Data_CharacterHUDDisplay[] _playerHUDDisplayDatas;
	/// <summary>
	/// For each slot, which of Kyoko or Misako supplies the chat faces on that panel. Once
	/// SetPlayerHUDData has run for both slots in order, the two entries differ.
	/// </summary>
	PlayerCharacters[] _chattyPlayerCharacters;
	Player[] _players;
	PlayerGlobalInventory _globalInventory;
	GlobalSettings _globalSettings;
	PlayerManager _playerManager;

	/// <summary>
	/// Character whose chat frames Update cycles. PlayerCharacters.Count acts as "nobody" and makes
	/// Update reset the portraits instead.
	/// </summary>
	PlayerCharacters _chattingCharacter;
	/// <summary>
	/// Seconds each of the two chat frames stays up before Update swaps it.
	/// </summary>
	float _timeInChattyFrame = 0.16f;
	bool _animatingChattyPortrait;
	/// <summary>
	/// Index into ChattyPortaits, alternating 0 and 1.
	/// </summary>
	int _currentChattyPortrait;
	float _timeInChattyFrameTimer;

	/// <summary>
	/// Built once from _HUDs in CoWaitForComponents and null before that, so SetPlayerHUDData and
	/// the chatty methods can only run after that coroutine finishes; a character with no entry
	/// throws KeyNotFoundException.
	/// </summary>
	Dictionary<PlayerCharacters, Data_CharacterHUDDisplay> DisplayDataByCharacter;

	/// <summary>
	/// Returns null when the array is missing or id is past its end; only the upper bound is
	/// checked.
	/// </summary>
	public UI_HUD_Player GetPlayerHud(int id)
	{
		if (_playerHUDs != null && id < _playerHUDs.Length)
		return _playerHUDs[id];
		else
		return null;
	}

	/// <summary>
	/// Runs on every scene load so each panel re-reads its localized text.
	/// </summary>
	public void RelocalizeHUDS()
	{
		for (int i = 0; i < _playerHUDs.Length; i++)
		{
			_playerHUDs[i].Relocalize();
		}
	}

	/// <summary>
	/// Stops the chat animation. For any slot whose panel shows Misako, it restores the normal
	/// face, hides the bubble and passes (true, false) to SetChatty.
	/// </summary>
	public void SetHUDDefaultKeepup()
	{
		_animatingChattyPortrait = false;
		for (int i = 0; i < 2 ; i++)
		{
			if (_playerHUDDisplayDatas[i].Character == PlayerCharacters.Misako)
			{
				_playerHUDs[i].SetCharacterFace(_playerHUDDisplayDatas[i].Portrait);
				_playerHUDs[i].ToggleChatBubble(false);
				_playerHUDs[i].SetChatty(true, false);
			}
		}
	}

	/// <summary>
	/// Stops the chat animation and returns both panels to their normal portrait with no bubble. It
	/// returns early, after clearing the flag, if the display data is not allocated yet.
	/// </summary>
	public void SetPlayerHUDPortraitsDefault()
	{
		_animatingChattyPortrait = false;
		if (_playerHUDDisplayDatas == null)
		return;
		for (int i = 0; i < 2; i++)
		{
			PlayerCharacters playerHUDCharacter = _playerHUDDisplayDatas[i].Character;

			_playerHUDs[i].SetCharacterFace(_playerHUDDisplayDatas[i].Portrait);
			_playerHUDs[i].ToggleChatBubble(false);
			// The second argument is true when the panel's character differs from its chatty
			// character: a Kunio panel paired with Kyoko passes true, a Kyoko panel passes false.
			_playerHUDs[i].SetChatty(false, (playerHUDCharacter == _chattyPlayerCharacters[i]) == false);
		}
	}

	/// <summary>
	/// Shows the idle chat face and hides the bubble on the slot whose chatty character matches;
	/// the other slot is untouched.
	/// </summary>
	public void SetChattyIdle(PlayerCharacters _character)
	{
		for (int i = 0; i < 2; i++)
		{	
			PlayerCharacters character = _chattyPlayerCharacters[i];

			if (_chattyPlayerCharacters[i] == _character)
			{
				_playerHUDs[i].SetChattyFace(DisplayDataByCharacter[character].ChattyIdle);
				_playerHUDs[i].ToggleChatBubble(false);
			}
		}
	}

	/// <summary>
	/// Starts the two-frame talking loop. It resets the frame and timer, then on the matching slot
	/// shows frame 0, opens the bubble and sets chatty; the other slot shows its chatty character's
	/// plain portrait. Update then advances frames every _timeInChattyFrame seconds.
	/// </summary>
	public void AnimateChattyPortrait(PlayerCharacters _character)
	{
		_currentChattyPortrait = 0;
		_chattingCharacter = _character;
		_animatingChattyPortrait = true;
		_timeInChattyFrameTimer = 0f;

		for (int i = 0; i < 2; i++)
		{
			PlayerCharacters playerHUDCharacter = _playerHUDDisplayDatas[i].Character;
			PlayerCharacters chattyCharacter = _chattyPlayerCharacters[i];
			if (chattyCharacter == _character)
			{
				_playerHUDs[i].SetChattyFace(DisplayDataByCharacter[chattyCharacter].ChattyPortaits[_currentChattyPortrait]);
				_playerHUDs[i].ToggleChatBubble(true);
				_playerHUDs[i].SetChatty(true, (playerHUDCharacter == chattyCharacter) == false);
			}
			else
			{
				_playerHUDs[i].SetChattyFace(DisplayDataByCharacter[chattyCharacter].Portrait);
			}
		}
	}

	/// <summary>
	/// Rebuilds both panels from the characters chosen in GlobalSettings, so _globalSettings must
	/// already be cached. Slot 1 is set after slot 0, which leaves the chatty pairing distinct.
	/// </summary>
	public void InitPlayerHUD()
	{
		_playerHUDDisplayDatas = new Data_CharacterHUDDisplay[2];

		SetPlayerHUDData(0, _globalSettings.Player0Character);
		SetPlayerHUDData(1, _globalSettings.Player1Character);
	}

	/// <summary>
	/// Refreshes meters, money and mode for both slots. Mode priority is: wait for next room, then
	/// please-wait while the other slot shops, then Active if a Player exists, then character
	/// select, else press-to-join.
	/// </summary>
	public void UpdatePlayerHUD()
	{
		// Constant compared with HadPlayerDiedInThisScene, so waitForSceneJoin is true exactly
		// when that slot's player died in this scene.
		bool wasPlayerDeadLastRoom = true;

		// -1 when no store screen exists; otherwise the slot currently shopping.
		int currentShopper = UI_StoreScreenV2.Instance != null ? UI_StoreScreenV2.Instance.CurrentShopper : -1;

		for (int i = 0; i < 2; i++)
		{
			bool waitForSceneJoin = Singleton<PlayerDeathManager>.instance.HadPlayerDiedInThisScene(i) == wasPlayerDeadLastRoom;
			bool waitingForOtherPlayerToFinishInStore = currentShopper != -1 && currentShopper != i;

			// Re-fetches the array from PlayerManager whenever it or this slot is null, so an
			// empty slot re-queries on every call.
			if (_players == null || _players[i] == null)
			{
				_playerManager = PlayerManager.Instance;
				_players = _playerManager.Players;
			}

			Player player = _players[i];

			UI_HUD_Player hud = _playerHUDs[i];

			if (player != null)
			{
				hud.SetStaminaMeter(player.StaminaPercent);
				hud.SetSpecialMeter(player.SpecialPercent, i);
				hud.SetRecruit(player._playerRecruit, (player.PlayerID));
			}

			if (player != null)
			{
				if (_globalInventory == null)
				{
					_globalInventory = PlayerGlobalInventory.instance;
				}
				// Money comes from the shared inventory entry indexed by the player's character
				// enum, not by slot.
				hud.SetMoneyText(_globalInventory.PlayerInventories[(int)player.ClassNameToPlayerCharacter].Money);
			}

			UI_HUD_Player.HUDType hudType = UI_HUD_Player.HUDType.Active;

			if (waitForSceneJoin)
			{
				hudType = UI_HUD_Player.HUDType.WaitForNextRoom;
			}
			else if (waitingForOtherPlayerToFinishInStore)
			{
				hudType = UI_HUD_Player.HUDType.PleaseWait;
			}
			else if (player != null)
			{
				hudType = UI_HUD_Player.HUDType.Active;
			}
			else if (Singleton<PlayerDeathManager>.instance.GetPlayerCharacterSelecting(i))
			{
				hudType = UI_HUD_Player.HUDType.CharacterSelect;
			}
			else
			{
				hudType = UI_HUD_Player.HUDType.PressXToJoin;
			}

			hud.ToggleHUDType(hudType);
		}
	}

	/// <summary>
	/// Only acts in single player. It initialises slot 1's panel with the partner of player 0's
	/// character: Misako and Kyoko pair, Kunio and Riki pair, and any other character falls back to
	/// Misako.
	/// </summary>
	public void ToggleMultiplayer()
	{

		if (_globalSettings.SinglePlayer)
		{

			PlayerCharacters pairedCharacter = PlayerCharacters.Misako;
			switch (_globalSettings.Player0Character)
			{
				case PlayerCharacters.Misako:
					pairedCharacter = PlayerCharacters.Kyoko;
					break;
				case PlayerCharacters.Kyoko:
					pairedCharacter = PlayerCharacters.Misako;
					break;
				case PlayerCharacters.Kunio:
					pairedCharacter = PlayerCharacters.Riki;
					break;
				case PlayerCharacters.Riki:
					pairedCharacter = PlayerCharacters.Kunio;
					break;
			}

			_playerHUDDisplayDatas[1] = _HUDs[(int)pairedCharacter];
			_playerHUDs[1].Init(_playerHUDDisplayDatas[1]);
		}
	}

	/// <summary>
	/// Subscribed to both damage and special changes of each Player, so any change reruns the full
	/// UpdatePlayerHUD.
	/// </summary>
	public void OnPlayerDamaged()
	{
		UpdatePlayerHUD();
	}

	void OnInventoryChanged()
	{
		UpdatePlayerHUD();
	}

	void OnSettingsChanged()
	{
		UpdatePlayerHUD();
	}

	/// <summary>
	/// Rebuilds display data, hooks damage and special events on each non-null player, and seeds
	/// its meters with starting and current values before refreshing. Each call adds the handlers
	/// again, so a player passed in twice is called back twice.
	/// </summary>
	void OnPlayersSpawned(Player[] _spawnedPlayers)
	{
		_players = _spawnedPlayers;
		InitPlayerHUD();
		for (int i = 0; i < 2; i++)
		{
			if (_players[i] != null)
			{
				_players[i].OnEntityDamaged += OnPlayerDamaged;
				_players[i].OnSpecialChanged += OnPlayerDamaged;
				_playerHUDs[i].InitValues(_players[i].StartingStamina, _players[i].Stamina, _players[i].MaxSpecial, _players[i].Special);
			}
		}
		UpdatePlayerHUD();
	}

	void OnPortraitsStarted()
	{
		FadeOutHUD();
	}

	void OnPortraitsEnded()
	{
		FadeInHUD();
	}

	/// <summary>
	/// Only one fade runs at a time. Starting either fade stops the previous one so they never
	/// fight over alpha.
	/// </summary>
	Coroutine _fadeCoroutine;

	public void FadeOutHUD()
	{
		if (_fadeCoroutine != null)
		{
			StopCoroutine(_fadeCoroutine);
			_fadeCoroutine = null;
		}

		_fadeCoroutine = StartCoroutine(CoFadeHUD(0f));
	}

	public void FadeInHUD()
	{
		if (_fadeCoroutine != null)
		{
			StopCoroutine(_fadeCoroutine);
			_fadeCoroutine = null;
		}

		var scene = Singleton<SceneLoader>.instance.ActiveScene;
		// With no scene name, alpha stays wherever the stopped fade left it.
		if (!string.IsNullOrEmpty(scene.SceneName) && !scene.IsFrontEnd)
		{//do not enable if on Frontend
			_fadeCoroutine = StartCoroutine(CoFadeHUD(1f));
		}
	}

	/// <summary>
	/// Lerps alpha from its current value to the target over 0.35 s of unscaled time, so it still
	/// runs while timeScale is 0. The timer may overshoot, e.g. 0.34 to 0.36 gives t 1.03, but
	/// Mathf.Lerp clamps t to 1, so the last frame lands on the target.
	/// </summary>
	IEnumerator CoFadeHUD(float _targetAlpha)
	{
		float fadeTime = 0.35f;
		float timer = 0f;
		float startAlpha = _canvasGroup.alpha;
		while (timer <= fadeTime)
		{
			timer += Time.unscaledDeltaTime;
			_canvasGroup.alpha = Mathf.Lerp(startAlpha, _targetAlpha, timer / fadeTime);
			yield return new WaitForEndOfFrame();
		}
	}

	void FindPlayers()
	{
		Player[] players = FindObjectsOfType<Player>();
		for (int i = 0; i < players.Length; i++)
		{
			if (players[i].GetComponent<PlayerInput>() != null)
			{
				if (players[i].GetComponent<PlayerInput>().PlayerID == 0)
				{
					_players[0] = players[i].GetComponent<Player>();
					_players[0].OnEntityDamaged += OnPlayerDamaged;
					_players[0].OnSpecialChanged += OnPlayerDamaged;
				}
				else
				{
					_players[1] = players[i].GetComponent<Player>();
					_players[1].OnEntityDamaged += OnPlayerDamaged;
					_players[1].OnSpecialChanged += OnPlayerDamaged;
				}
			}
		}

		for (int i = 0; i < 2; i++)
		{
			if (_players[i] != null)
			{
				_playerHUDs[i].InitValues(_players[i].StartingStamina, _players[i].Stamina, _players[i].MaxSpecial, _players[i].Special);
			}
		}

		UpdatePlayerHUD();
	}

	PlayerCharacters GetChattyPlayerCharacter(PlayerCharacters _otherPlayer)
	{
		if (_otherPlayer == PlayerCharacters.Kyoko ||
			_otherPlayer == PlayerCharacters.Riki)
		{
			return PlayerCharacters.Misako;
		}
		else
		{
			return PlayerCharacters.Kyoko;
		}
	}

	/// <summary>
	/// Every _timeInChattyFrame seconds of scaled time, flips the frame 0, 1, 0, … on the slot
	/// whose chatty character is talking. If the talking character is Count, it calls
	/// SetPlayerHUDPortraitsDefault, which clears the flag, so that branch runs once.
	/// </summary>
	private void Update() 
	{
		if (_animatingChattyPortrait && _chattingCharacter != PlayerCharacters.Count)
		{
			_timeInChattyFrameTimer += Time.deltaTime;
			if (_timeInChattyFrameTimer >= _timeInChattyFrame)
			{
				_timeInChattyFrameTimer = 0f;
				_currentChattyPortrait++;
				if (_currentChattyPortrait == 2)
				{
					_currentChattyPortrait = 0;
				}
				for (int i = 0; i < 2; i++)
				{
					PlayerCharacters chattyCharacter = _chattyPlayerCharacters[i];
					if (chattyCharacter == _chattingCharacter)
					{
						_playerHUDs[i].SetChattyFace(DisplayDataByCharacter[chattyCharacter].ChattyPortaits[_currentChattyPortrait]);
					}
				}
			}
		}
		else if (_animatingChattyPortrait && _chattingCharacter == PlayerCharacters.Count)
		{
			SetPlayerHUDPortraitsDefault();
		}
	}

	/// <summary>
	/// Registers the instance and scene-load hook at once; everything that depends on other
	/// singletons is deferred to CoWaitForComponents.
	/// </summary>
	private void OnEnable() 
	{
		Instance = this;
		SceneManager.sceneLoaded += SceneManager_sceneLoaded;

		StartCoroutine(CoWaitForComponents());
	}

	/// <summary>
	/// Polls every 0.25 s of real time until the dialog system, inventory, settings and player
	/// manager all exist, then caches them and subscribes.
	/// </summary>
	IEnumerator CoWaitForComponents()
	{
		while (UI_DialogSystem.instance == null ||
			   PlayerGlobalInventory.instance == null ||
			   GlobalSettings.instance == null ||
			   PlayerManager.Instance == null)
		{
			yield return new WaitForSecondsRealtime(0.25f);	
		}

		_globalInventory = PlayerGlobalInventory.instance;
		_globalSettings = GlobalSettings.instance;
		_playerManager = PlayerManager.Instance;

		_globalInventory.OnInventoryChanged += OnInventoryChanged;
		_globalSettings.OnSettingsChanged += OnSettingsChanged;
		_playerManager.OnPlayersSpawned += OnPlayersSpawned;
		_portraitDialogSystem = UI_DialogSystem.instance.GetComponent<UI_PortraitDialogSystem>();
		_portraitDialogSystem.OnPortraitsStarted += OnPortraitsStarted;
		_portraitDialogSystem.OnPortraitsEnded += OnPortraitsEnded;
	
		_playerHUDDisplayDatas = new Data_CharacterHUDDisplay[2];
		_players = new Player[2];

		// Built only once per component, so re-enabling does not re-add keys, which Dictionary.Add
		// would reject.
		if (DisplayDataByCharacter == null)
		{
			DisplayDataByCharacter = new Dictionary<PlayerCharacters, Data_CharacterHUDDisplay>();
			foreach (Data_CharacterHUDDisplay hud in _HUDs)
			{
				DisplayDataByCharacter.Add(hud.Character, hud);
			}
		}

		// The wait loop has ensured this is set, so the current players go through
		// OnPlayersSpawned.
		if (_playerManager != null)
		{
			_players = _playerManager.Players;
		
			OnPlayersSpawned(_players);
		}
		else
		{
			InitPlayerHUD();
		}
		
		// Runs one UpdatePlayerHUD so money and modes are current before the first fade-in.
		OnInventoryChanged();
		
		FadeInHUD();

		// Scene-load fades are subscribed last, so they only act after the HUD is initialised.
		Singleton<SceneLoader>.instance.OnLoadingSceneStarted += FadeOutHUD;
		Singleton<SceneLoader>.instance.OnLoadingSceneFinished += FadeInHUD;

	}

	void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
	{
		RelocalizeHUDS();
	}

	/// <summary>
	/// Undoes OnEnable and the coroutine's subscriptions and hides the HUD at alpha 0. The null
	/// checks cover a disable that happens before CoWaitForComponents cached its references.
	/// </summary>
	protected void OnDisable()
	{
		if (_fadeCoroutine != null)
		{
			StopCoroutine(_fadeCoroutine);
			_fadeCoroutine = null;
		}

		SceneManager.sceneLoaded -= SceneManager_sceneLoaded;

		_canvasGroup.alpha = 0f;

		if (_globalInventory != null)
		{
			_globalInventory.OnInventoryChanged -= OnInventoryChanged;
		}
		if (_globalSettings != null)
		{
			_globalSettings.OnSettingsChanged -= OnSettingsChanged;
		}
		if (_playerManager != null)
		{
			_playerManager.OnPlayersSpawned -= OnPlayersSpawned;
		}
		if (_portraitDialogSystem != null)
		{
			_portraitDialogSystem.OnPortraitsStarted -= OnPortraitsStarted;
			_portraitDialogSystem.OnPortraitsEnded -= OnPortraitsEnded;
		}

		Singleton<SceneLoader>.instance.OnLoadingSceneStarted -= FadeOutHUD;
		Singleton<SceneLoader>.instance.OnLoadingSceneFinished -= FadeInHUD;


	}

	/// <summary>
	/// Only asks the gameplay camera to rebuild its targets; no HUD state changes.
	/// </summary>
	public void SetActivePlayerHud()
	{
		Singleton<GameplayCamera>.instance.SetupTargets();

	}

	/// <summary>
	/// Sets a slot's display data and initialises its panel, then updates the chatty table. A Kyoko
	/// or Misako player uses their own faces and forces the other slot to the other one. Any other
	/// character takes whichever is not on the other slot: if the other slot is Kyoko it gets
	/// Misako, otherwise Kyoko.
	/// </summary>
	public void SetPlayerHUDData(int _player, PlayerCharacters _character)
	{
		Data_CharacterHUDDisplay newPlayerHUD = DisplayDataByCharacter[_character];
		_playerHUDDisplayDatas[_player] = newPlayerHUD;
		_playerHUDs[_player].Init(_playerHUDDisplayDatas[_player]);

		if (_chattyPlayerCharacters == null)
		{
			_chattyPlayerCharacters = new PlayerCharacters[2];
		}

		if (_character == PlayerCharacters.Kyoko || _character == PlayerCharacters.Misako)
		{
			_chattyPlayerCharacters[_player] = _character;
			_chattyPlayerCharacters[_player == 0 ? 1 : 0] = _character == PlayerCharacters.Kyoko ? PlayerCharacters.Misako : PlayerCharacters.Kyoko;
		}
		else
		{
			switch (_chattyPlayerCharacters[_player == 0 ? 1 : 0])
			{
				case PlayerCharacters.Kyoko:
					_chattyPlayerCharacters[_player] = PlayerCharacters.Misako;
					break;
				default:
					_chattyPlayerCharacters[_player] = PlayerCharacters.Kyoko;
					break;
			}
		}
	}

	
}
