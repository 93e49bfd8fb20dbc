/*
 * Keeps up to two players alive across scene loads, rebuilds them for each gameplay scene, and
 * answers queries about which players are present and alive. Awake registers the singleton and
 * keeps it across loads, and Start hooks OnSceneChanged to the SceneLoader's loading-finished
 * event. For a gameplay scene, OnSceneChanged destroys the old players, adopts players already
 * placed in the scene or spawns new ones from prefabs, places them at a spawn point or door,
 * retargets the camera and raises OnPlayersSpawned. If TriggerBattleStartSequence set the static
 * flag before the load, it then runs the battle intro coroutine.
 */
using VALLARIA;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerManager : MonoBehaviour, IAssetable
{
	#region Singleton

	/// <summary>
	/// Logs an error but still returns null when no manager exists, so callers must test the
	/// result, as TriggerBattleStartSequence does.
	/// </summary>
	public static PlayerManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				Debug.LogError("[PlayerManager::Instance] - Singleton link doesn't exist.");
			}

			return s_instance;
		}
	}

	/// <summary>
	/// Set by the first manager to run Awake; any later manager that differs from it destroys its
	/// own GameObject.
	/// </summary>
	private static PlayerManager s_instance = null;


	// hard code variable that can be persistent throughout the SceneManagement.LoadScene calls
	private static bool _battleStartTrigger = false;
	/// <summary>
	/// Set only by TriggerBattleStartSequence and cleared only inside CoPlayBattleIntro, once the
	/// intro UI exists.
	/// </summary>
	private static bool battleStartTrigger
	{
		get
		{
			return _battleStartTrigger;
		}
	}

	/// <summary>
	/// Clamps on both read and write, so a negative value typed in the inspector also reads as
	/// zero; for example, -0.3 gives 0.
	/// </summary>
	public float battleFanfareDelay
	{
		get
		{
			return Mathf.Max(_battleFanfareDelay, 0f);
		}
		set
		{
			_battleFanfareDelay = Mathf.Max(value, 0f);
		}
	}

	public float battleFanfareDuration
	{
		get
		{
			return Mathf.Max(_battleFanfareDuration, 0f);
		}
		set
		{
			_battleFanfareDuration = Mathf.Max(value, 0f);
		}
	}

	public float battleFanfareDurationDetention
	{
		get
		{
			return Mathf.Max(_battleFanfareDurationDetention, 0f);
		}
		set
		{
			_battleFanfareDurationDetention = Mathf.Max(value, 0f);
		}
	}

	#endregion

	/// <summary>
	/// Receives the whole slot array, in which either entry may be null.
	/// </summary>
	public System.Action<Player[]> OnPlayersSpawned;
	public System.Action<Player, bool> OnPlayerJoinAvailable;
	public System.Action<Player, bool> OnPlayerRespawnAvailable;
	/// <summary>
	/// Raised at the end of PlayerQuit, after the player has been removed from its slot.
	/// </summary>
	public System.Action OnPlayerDied;

	/// <summary>
	/// If this is non-null when the phone-close callback fires, that player is passed to
	/// PlayerDeathManager.Die.
	/// </summary>
	Player otherPlayerAtPhoneClose = null;
	#region Inspector
	/// <summary>
	/// Controls only whether m_overridePlayerCharacters is shown in the inspector, through the
	/// ShowIf attribute.
	/// </summary>
	[SerializeField]
	[Tooltip("Overrides the spawned player characters.\n-- UNITY EDITOR ONLY --")]
	private bool m_doesOverridePlayerCharacters = false;
	#endregion

	#region Member Variables

	/// <summary>
	/// Index 0 is player one and index 1 is player two, and a PlayerInput.PlayerID is used directly
	/// as the index; SpawnPlayers replaces the whole array.
	/// </summary>
	private Player[] m_players = new Player[2];
	#region inspector
	/// <summary>
	/// Indexed by casting a PlayerCharacters value to int, so the order must match that enum.
	/// </summary>
	[SerializeField]
	private GameObject[] _playerPrefabs = new GameObject[4];
	[SerializeField]
	[NaughtyAttributes.ShowIf("m_doesOverridePlayerCharacters")]
	private PlayerCharacters[] m_overridePlayerCharacters = new PlayerCharacters[2];
	[SerializeField]
	private float _battleFanfareDelay = 0.05f;
	[SerializeField]
	private float _battleFanfareDuration = 1f;
	[SerializeField]
	private float _battleFanfareDurationDetention = 5f;

	#endregion
	public Player PlayerOne
	{
		get { return m_players[0]; }
		private set { m_players[0] = value; }
	}

	public Player PlayerTwo
	{
		get { return m_players[1]; }
		private set { m_players[1] = value; }
	}

	public Player[] Players
	{
		get { return m_players; }
	}

	/// <summary>
	/// Returns false whenever a slot is empty, even if the player who is present has stamina left.
	/// </summary>
	public bool BothPlayersAlive()
	{
		bool ret = true;
		if (PlayerOne == null || PlayerTwo == null)
			return false;

		return PlayerOne.Stamina > 0 && PlayerTwo.Stamina > 0;
	}


	/// <summary>
	/// True if at least one slot holds an active object; for example, an inactive player one with
	/// an empty player-two slot gives false.
	/// </summary>
	public bool PlayersLoaded
	{
		get
		{
			if (m_players == null)
			{
				return false;
			}

			for (int i = 0; i < m_players.Length; ++i)
			{
				if (m_players[i] != null && m_players[i].gameObject.activeSelf == true)
				{
					return true;
				}
			}

			return false;
		}
	}

	#endregion

	#region MonoBehaviour Functions

	void Awake()
	{
		if (s_instance != null)
		{
			if (s_instance != this)
			{
				Destroy(this.gameObject);
			}

			Debug.Log("[PlayerManager::Awake] - Duplicate instance found!");
			return;
		}

		s_instance = this;
		// Objects parented to this transform, as adopted scene players are, survive scene loads
		// along with the manager.
		DontDestroyOnLoad(this.gameObject);
	}

	void Start()
	{
		Validate();

		// Validate only logs problems, so a missing SceneLoader still throws here.
		Singleton<SceneLoader>.instance.OnLoadingSceneFinished += OnSceneChanged;
	}

	private void OnDestroy()
	{
		// Removes the phone-close handler in case the manager is destroyed while it is still
		// subscribed.
		if (UI_PhoneManager.instance != null) { UI_PhoneManager.instance.OnPhoneCloseFinish -= OnPhoneCloseFinish_callback; }
	}
	#endregion

	#region Custom Functions

	private void Validate()
	{
		if (GlobalSettings.instance == null)
		{
			Debug.LogError("[PlayerManager::Validate] - Failure, no GlobalSettings found!");
		}

		if (Singleton<SceneLoader>.instance == null)
		{
			Debug.LogError("[PlayerManager::Validate] - Failure, no SceneLoader found!");
		}
	}

	private void OnSceneChanged()
	{

		// Front-end scenes only hide the players and return before any respawn, so the player
		// objects keep their state.
		if (Singleton<SceneLoader>.instance.ActiveScene != null && Singleton<SceneLoader>.instance.ActiveScene.IsFrontEnd)
		{
			for (int i = 0; i < m_players.Length; ++i)
			{
				if (m_players[i] != null)
				{
					m_players[i].gameObject.SetActive(false);
				}
			}

			return;
		}

		// A scene named MainMenu also skips the respawn.
		if (SceneManager.GetActiveScene().name == "MainMenu") return;

		// DestroyImmediate nulls the slots and removes the objects in the same frame, so
		// FindObjectsOfType in SwapWithDebugPlayers cannot return the old players.
		DestroyPlayers();

		// If any player already placed in the scene is adopted, no prefab is spawned, not even for
		// a slot that no placed player filled.
		if (SwapWithDebugPlayers() == false)
		{
			SpawnPlayers();
		}

		SetupPlayers();

		if (Singleton<GameplayCamera>.HasInstance())
		{
			Singleton<GameplayCamera>.instance.SetupTargets();
		}

		if (OnPlayersSpawned != null)
		{
			OnPlayersSpawned(m_players);
		}

		// The coroutine receives the clamped property values, not the raw fields.
		if (battleStartTrigger)
		{
			// load new battle in the scene
			StartCoroutine(CoPlayBattleIntro(battleFanfareDelay, battleFanfareDuration));
		}
	}

	private bool SwapWithDebugPlayers()
	{
		// Determine if we have any players that have been placed in the scene at design-time. This should generally only happen in an editor session.

		List<Player> playersInScene = new List<Player>(GameObject.FindObjectsOfType<Player>());
		// These removals only matter if the slots are still filled; straight after DestroyPlayers
		// they remove nothing.
		playersInScene.Remove(PlayerOne);
		playersInScene.Remove(PlayerTwo);

		if (playersInScene.Count != 0)
		{
			for (int i = 0; i < playersInScene.Count; ++i)
			{
				// The PlayerID becomes an array index, so any value outside 0 and 1 throws.
				int playerID = playersInScene[i].GetComponent<PlayerInput>().PlayerID;

				// A player that already sits in its own slot is left untouched.
				if (m_players[playerID] == playersInScene[i])
				{
					continue;
				}

				if (m_players[playerID] != null)
				{
					DestroyImmediate(m_players[playerID].gameObject);
				}

				Debug.Log("<color=green>[PlayerManager::SwapWithDebugPlayers]</color> - Replacing player " + (playerID + 1) + " with manually placed player: " + playersInScene[i].name);

				m_players[playerID] = playersInScene[i];
				m_players[playerID].transform.SetParent(this.transform);
			}

			return true;
		}

		return false;
	}

	private void DestroyPlayers()
	{
		for (int i = 0; i < m_players.Length; ++i)
		{
			if (m_players[i] != null)
			{
				DestroyImmediate(m_players[i].gameObject);
				m_players[i] = null;
			}
		}
	}

	private void SpawnPlayers()
	{
		PlayerCharacters p1Char = GlobalSettings.instance.Player0Character;
		PlayerCharacters p2Char = GlobalSettings.instance.Player1Character;

		// The fresh array drops any references left in the old slots.
		m_players = new Player[2];

		bool player01 = false;
		bool player02 = false;

		if (GlobalSettings.instance.SinglePlayer == false)
		{
			player01 = true;
			player02 = true;
		}
		else
		{
			// In single-player mode, an ActivePlayer value that matches neither case leaves both
			// flags false.
			switch (GlobalSettings.instance.ActivePlayer)
			{
				case GlobalSettings.eActivePlayer.PlayerOneOnly: player01 = true; break;
				case GlobalSettings.eActivePlayer.PlayerTwoOnly: player02 = true; break;
			}
		}

		// The death record can veto a slot: in a two-player game where player two is dead, only
		// player one spawns. Reset then clears that record after it has been read.
		if (!Singleton<PlayerDeathManager>.instance.PlayerOneAlive())
			player01 = false;

		if (!Singleton<PlayerDeathManager>.instance.PlayerTwoAlive())
			player02 = false;

		Singleton<PlayerDeathManager>.instance.Reset();

		if (player01) { PlayerOne = SpawnPlayer(p1Char); }
		// Player two gets Rewired id 1 and, with friendly fire on, the Player2 team. If
		// SpawnPlayer returned null, the GetComponent call here throws.
		if (player02) { PlayerTwo = SpawnPlayer(p2Char); PlayerTwo.GetComponent<PlayerInput>().SetRewiredPlayerId(1); if (GlobalSettings.instance.FriendlyFire) CombatEnitityMainManager.GetInstance(true).SwitchTeamReference(PlayerTwo, TeamType.Player2); }
	}

	private Player SpawnPlayer(PlayerCharacters _character)
	{
		// Checks the cast enum value against the prefab count; for example, value 4 with four
		// prefabs logs an error and returns null.
		if ((int)_character >= _playerPrefabs.Length)
		{
			Debug.LogError("[PlayerManager::SpawnPlayer] - Serialized player prefabs are invalid length for character: " + _character);
			return null;
		}

		GameObject spawnObj = GameObject.Instantiate(_playerPrefabs[(int)_character]);

		if (spawnObj == null)
		{
			Debug.LogError("[PlayerManager::SpawnPlayer] - Player prefabs entry is invalid for: " + _character);
			return null;
		}

		Player player = spawnObj.GetComponent<Player>();

		// Still returns null after logging, and the instantiated object stays in the scene.
		if (player == null)
		{
			Debug.LogError("[PlayerManager::SpawnPlayer] - Failure to find player component on prefab for: " + _character.ToString());
		}

		return player;
	}

	/// <summary>
	/// A player joins at runtime through this path. It fills the slot directly, sets the Rewired id
	/// and team from playerId, and switches to multiplayer. It also retargets the camera, revives
	/// the player in PlayerDeathManager, rumbles the controller and refreshes the HUD. playerId
	/// must be 0 or 1.
	/// </summary>
	public Player SpawnPlayer(PlayerCharacters _character, int playerId = 0)
	{
		m_players[playerId] = SpawnPlayer(_character);
		m_players[playerId].GetComponent<PlayerInput>().SetRewiredPlayerId(playerId);
		if (GlobalSettings.instance.FriendlyFire)
		{
			if (playerId == 0)
				m_players[playerId].Team.TeamType = TeamType.Player;
			else if (playerId == 1)
				m_players[playerId].Team.TeamType = TeamType.Player2;
		}
		GlobalSettings.instance.SetSinglePlayer(false);
		Singleton<GameplayCamera>.instance.SetupTargets();
		Singleton<PlayerDeathManager>.instance.PlayerRevive(playerId);
		Rumble.RumbleController(playerId, Singleton<RumbleDefs>.instance.UI_Playerjoin);
		UI_HUDManager.Instance.SetActivePlayerHud();
		return m_players[playerId];
	}

	private void SetupPlayers()
	{
		StartSceneWithPortraits startSequence = FindObjectOfType<StartSceneWithPortraits>();
		// Input stays locked while a start sequence with portraits can still play.
		bool inputLocked = (startSequence != null && startSequence.CanBePlayed());

		PlayerSpawnPoint spawnPoint = FindObjectOfType<PlayerSpawnPoint>();
		// A usable spawn point takes priority, and slot i goes to Points[i].
		if (spawnPoint != null && spawnPoint.IsAvailable())
		{
			for (int i = 0; i < m_players.Length; ++i)
			{
				if (m_players[i] == null) { continue; }

				UpdatePosition(m_players[i], spawnPoint.Points[i], spawnPoint.FaceRight);
				m_players[i].GetComponent<PlayerInput>().LockInput = inputLocked;
			}
		}
		else
		{
			// Create vars
			bool playerOne = false;
			bool playerTwo = false;

			{
				// Determine availability
				switch (GlobalSettings.instance.ActivePlayer)
				{
					case GlobalSettings.eActivePlayer.PlayerOneOnly: playerOne = true; break;
					case GlobalSettings.eActivePlayer.PlayerTwoOnly: playerTwo = true; break;
					case GlobalSettings.eActivePlayer.PlayerBoth: { playerOne = true; playerTwo = true; } break;
				}

				// Find door
				Door door = FindDoorFromName(SaveScene.GetDoor());
				if (door == null)
				{
					door = FindRandomDoor();
				}

				if (door == null)
				{
					if (SceneManager.GetActiveScene().name == "MainMenu" == false) { Debug.LogError("No door Found"); }
				}
				else
				{


					// Place player onto available door
					if (PlayerOne != null)
					{
						// Whichever player exists takes SpawnPoint1; SpawnPoint2 is used only when
						// both players exist.
						UpdatePosition(PlayerOne, GetDoorSpawnPos(door.DoorData.SpawnPoint1), door.DoorData.FaceRight);
					}
					else
					if (PlayerTwo != null)
					{
						UpdatePosition(PlayerTwo, GetDoorSpawnPos(door.DoorData.SpawnPoint1), door.DoorData.FaceRight);
					}
					else
					{
						Debug.LogError("Both player is not there");
					}

					// Update second player position
					if (PlayerOne != null && PlayerTwo != null)
					{
						UpdatePosition(PlayerTwo, GetDoorSpawnPos(door.DoorData.SpawnPoint2), door.DoorData.FaceRight);
					}
				}
			}


			// Unlock player input if no start sequence
			if (PlayerOne != null)
			{
				// The same lock state as the spawn-point branch, applied to each player who
				// exists.
				PlayerOne.GetComponent<PlayerInput>().LockInput = inputLocked;
			}

			if (PlayerTwo != null)
			{
				PlayerTwo.GetComponent<PlayerInput>().LockInput = inputLocked;
			}
		}
	}

	private void OnBattleIntroStarted()
	{
		// Player controls and enemy AI are switched off for the length of the intro.
		CombatEnitityMainManager.GetInstance(true).EnableControlsOnAllPlayers(false);
		CombatEnitityMainManager.GetInstance(true).TurnEnableAllAIOnEnemies(false, true);
	}

	private void OnBattleIntroEnded()
	{
		CombatEnitityMainManager.GetInstance(true).EnableControlsOnAllPlayers(true);
		CombatEnitityMainManager.GetInstance(true).TurnEnableAllAIOnEnemies(true, true);
		// ChangeState to PlayerIdle takes both players out of the battle-start state.
		if (PlayerOne) { PlayerOne.ChangeState<PlayerIdle>(-1); }
		if (PlayerTwo) { PlayerTwo.ChangeState<PlayerIdle>(-1); }
	}

	private void PlayBattleFanfare()
	{
		UI_BattleIntroSequence.PlayIntro();
	}

	IEnumerator CoPlayBattleIntro(float fanfareDelay = 0.025f, float fanfareDuration = 1f)
	{
		// If the intro UI never appears, this loop waits every frame and the flag stays set.
		while (UI_BattleIntroSequence.instance == null)
		{
			yield return new WaitForEndOfFrame(); // waiting until UI is 'loaded'
		}

		_battleStartTrigger = false;
		OnBattleIntroStarted();
		// wait 1 last frame
		yield return new WaitForEndOfFrame();

		// Both players enter PlayerBattleStart before the fanfare plays.
		if (PlayerOne) { PlayerBattleStart battleStart = (PlayerOne.ChangeState<PlayerBattleStart>(10)) as PlayerBattleStart; }
		if (PlayerTwo) { PlayerBattleStart battleStart = (PlayerTwo.ChangeState<PlayerBattleStart>(10)) as PlayerBattleStart; }

		yield return new WaitForSeconds(fanfareDelay);

		PlayBattleFanfare();

		// Controls come back only after the delay and the duration have both passed.
		yield return new WaitForSeconds(fanfareDuration);

		OnBattleIntroEnded();

	}

	private void AddPlayerListeners()
	{
	}

	private void UpdatePosition(Player _player, Vector3 _pos, bool _faceRight)
	{
		_player.transform.position = _pos;
		// Maps the flag to a sign: true gives 1 and false gives -1.
		_player.Facing.SetFacingFromSign(_faceRight ? 1 : -1);
	}

	private Vector3 GetDoorSpawnPos(Transform _doorSpawnPos)
	{
		// Get center position of door, and lowest y for ground
		Bounds doorSpawnBounds = _doorSpawnPos.GetComponent<MeshCollider>().bounds;
		// Takes the bottom-centre of the MeshCollider bounds; for example, centre (3,2,0) with
		// extents (1,1,1) gives (3,1,0). The transform must have a MeshCollider.
		Vector3 doorPos = new Vector3(doorSpawnBounds.center.x, doorSpawnBounds.min.y, doorSpawnBounds.center.z);

		return doorPos;
	}

	private Vector3 GetPlayerAdjacentSafeSpawnPos(Player _playerRoot)
	{
		return _playerRoot.transform.position;
	}

	private Door FindRandomDoor()
	{
		// FindObjectOfType returns the first Door it finds, not a random one.
		Door randomDoor = GameObject.FindObjectOfType<Door>();

		return randomDoor;
	}

	private Door FindDoorFromName(string doorName)
	{
		// GameObject.Find searches active objects by name and returns null when none matches.
		GameObject door = GameObject.Find(doorName);
		if (!door) return null;

		Door doorScript = door.GetComponent<Door>();

		return doorScript;
	}

	public void StopAllInputToggle(bool _enabled)
	{
		if (PlayerOne != null)
		{
			// Passing true locks input; passing false unlocks it.
			PlayerOne.GetComponent<PlayerInput>().LockInput = _enabled;
		}

		if (PlayerTwo != null)
		{
			PlayerTwo.GetComponent<PlayerInput>().LockInput = _enabled;
		}
	}

	public void OnStartSession()
	{

	}

	/// <summary>
	/// Does nothing when no manager exists. Otherwise it stores the timings through the clamping
	/// setters and sets the flag, which the next gameplay scene load consumes.
	/// </summary>
	public static void TriggerBattleStartSequence(float delay = 0.1f, float duration = 2.0f)
	{
		if (Instance)
		{
			Instance.battleFanfareDelay = delay;
			Instance.battleFanfareDuration = duration;
			_battleStartTrigger = true;
		}
	}

	public Player GetRandomAlivePlayer()
	{
		// When both players are usable, Random.Range(0, 2) returns 0 or 1, because the int maximum
		// is exclusive.
		if (PlayerOne != null && PlayerTwo != null && PlayerOne.gameObject.activeInHierarchy && PlayerTwo.gameObject.activeInHierarchy && PlayerOne.Stamina > 0 && PlayerTwo.Stamina > 0) return Players[UnityEngine.Random.Range(0, 2)];
		else if (PlayerOne != null && PlayerOne.gameObject.activeInHierarchy && PlayerOne.Stamina > 0) return PlayerOne;
		else if (PlayerTwo != null && PlayerTwo.gameObject.activeInHierarchy && PlayerTwo.Stamina > 0) return PlayerTwo;
		else
		{
			return null;
		}
	}

	public Player GetAlivePlayer_LeftMost()
	{
		// Ignores whether the objects are active. When player one is missing or has zero stamina,
		// player two is returned without a stamina check, and a tie on x goes to player one.
		if (PlayerOne == null || PlayerOne.Stamina <= 0)
			return PlayerTwo;
		else
		if (PlayerTwo == null || PlayerTwo.Stamina <= 0)
			return PlayerOne;
		else if (PlayerOne != null && PlayerTwo != null && PlayerOne.Stamina > 0 && PlayerTwo.Stamina > 0)
		{
			if (PlayerOne.transform.position.x <= PlayerTwo.transform.position.x)
				return PlayerOne;
			else
				return PlayerTwo;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Counts by stamina only, so inactive players are still counted.
	/// </summary>
	public int GetNumberOfAlivePlayers()
	{
		int numAliveCount = 0;
		if (PlayerOne != null && PlayerOne.Stamina > 0) numAliveCount++;
		if (PlayerTwo != null && PlayerTwo.Stamina > 0) numAliveCount++;
		return numAliveCount;
	}

	/// <summary>
	/// Scans both slots for an active player whose PlayerID matches; if both match, the later slot
	/// wins.
	/// </summary>
	public Player GetPlayer(int _playerID)
	{
		PlayerInput playerInput;
		Player characterPlayer = null;

		for (int i = 0; i < Players.Length; i++)
		{
			if (Players[i] != null && Players[i].CombatInput is PlayerInput)
			{
				playerInput = Players[i].CombatInput as PlayerInput;

				if (_playerID == playerInput.PlayerID && Players[i].isActiveAndEnabled)
				{
					characterPlayer = Players[i];
				}
			}
		}

		return characterPlayer;
	}

	public Player GetOtherPlayer(int _playerID)
	{
		return GetOtherPlayer(GetPlayer(_playerID));
	}

	/// <summary>
	/// Any argument other than PlayerOne, including null, returns PlayerOne.
	/// </summary>
	public Player GetOtherPlayer(Player inPlayer)
	{
		if(PlayerOne == inPlayer)
		{
			return PlayerTwo;
		}
		else
		{
			return PlayerOne;
		}
	}

	/// <summary>
	/// Returns true only for a found player whose CanDie is false.
	/// </summary>
	public bool IsPlayerAlive(int _playerID)
	{
		Player player = GetPlayer(_playerID);

		if(player == null)
		{
			return false;
		}

		if(player.CanDie())
		{
			return false;
		}

		return true;
	}

	public void PlayerQuit(int nPlayerID)
	{
		Player playerToQuit = GetPlayer(nPlayerID);
		PlayerQuit(playerToQuit);
	}

	public void PlayerQuit(Player inPlayer)
	{
		int nPlayersCanDie = GetNumberOfAlivePlayers();

		Player OtherPlayer = Instance.GetOtherPlayer(inPlayer);
		
		// A player with zero stamina is reported to PlayerDeathManager before removal.
		if (inPlayer.Stamina <= 0)
		{
			Singleton<PlayerDeathManager>.instance.Die(inPlayer);
		}


		if (inPlayer.DoorSwitch != null && inPlayer.DoorSwitch.DoorEntered != null)
		{
			// Tells the door the player was in that this player has left.
			inPlayer.DoorSwitch.DoorEntered.PlayerDoorStatusExit(inPlayer.PlayerID);
		}


		// Saves the player before DeletePlayer deactivates it.
		inPlayer.Save();
		DeletePlayer(inPlayer);

		if (OnPlayerDied != null)
			OnPlayerDied();
	}

	private void OnPhoneCloseFinish_callback(int playerID)
	{
		// Unsubscribes first, so the handler runs at most once for each subscription.
		UI_PhoneManager.instance.OnPhoneCloseFinish -= OnPhoneCloseFinish_callback;

		if(otherPlayerAtPhoneClose != null)
		{
			Singleton<PlayerDeathManager>.instance.Die(otherPlayerAtPhoneClose);
		}
	}

	public void DeletePlayer(Player inPlayer)
	{
		if (PlayerOne == inPlayer)
			PlayerOne = null;

		if (PlayerTwo == inPlayer)
			PlayerTwo = null;

		// Deactivating the player takes it out of play at once, and Destroy removes the object 0.2
		// seconds later.
		inPlayer.gameObject.SetActive(false);
		Destroy(inPlayer.gameObject, 0.2f);

		// Camera targets are refreshed only when a ScreenLock instance exists.
		if (ScreenLock.Instance != null)
			Singleton<GameplayCamera>.instance.SetupTargets();

		UI_HUDManager.Instance.UpdatePlayerHUD();
	}

	#endregion 
}
