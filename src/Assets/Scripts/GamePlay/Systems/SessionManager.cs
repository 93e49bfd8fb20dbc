/*
 * Tracks play time and runs the save-and-quit-to-main-menu sequence. SaveAndExit freezes time and
 * fades to black. When the fade ends, OnFadeOutComplete restores time and starts CoSaveGame, which
 * saves, waits for phones to close, loads the main menu scene and resets inventories, events and
 * session values. Play time builds up in Update while in a world. The pre-save hook writes it into
 * PersistentData, and it is read back on the first World_ scene load while _starting is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALLARIA;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SessionManager : Singleton<SessionManager>, IAssetable
{
	[SerializeField]
	private string _mainMenuScene;
    private UI_SceneTransitioner _transitioner;
	private bool _exiting;
	private float _timePlayed;
	private float _timePlayedThisRun;
	/// <summary>
	/// True until a World_ scene load restores the timers; SaveAndExit sets it again so the next
	/// game loaded reads them afresh.
	/// </summary>
	private bool _starting = true;

	public float TimePlayedThisRun
	{
		get { return _timePlayedThisRun; }
	}

	public bool IsExiting()
	{
		return _exiting;
	}

	public void SaveAndExit()
	{
		_starting = true;
		_transitioner.FadeToColor(Color.black, -1.0f);
		_transitioner.OnFadeOutComplete += OnFadeOutComplete;
		GameState.CurrentState = GameStates.Paused;
		UI_ScreenLockChains.Instance.HideChains(true);
		UI_TutorialSlideIn.Instance.ForceClose();
		PlayerGlobalInventory.instance.SaveAcquiredMoves();
		UI_DialogSystem.instance.Clear();
		// Freezes scaled time during the fade; OnFadeOutComplete restores it.
		Time.timeScale = 0;

		PlayerManager.Instance.StopAllInputToggle(false);
	}

	protected void OnFadeOutComplete()
	{
		// Restored before the coroutine starts, because the WaitForSeconds in CoSaveGame counts
		// scaled time and would not finish while timeScale is 0.
		Time.timeScale = 1;
		// Unsubscribes so later fades by the transitioner do not start the exit again.
		_transitioner.OnFadeOutComplete -= OnFadeOutComplete;

		// Force close Cellphone Quit Confirm
		GameObject cellPhone = GameObject.Find("CellphoneQuitConfirm");
		if (cellPhone != null)
			cellPhone.SetActive(false);

		StartCoroutine(CoSaveGame());
	}
	
	/// <summary>
	/// Yield instruction that holds the coroutine while any phone is animating or open.
	/// </summary>
	public class WaitForPhoneToClose : CustomYieldInstruction
	{
		public override bool keepWaiting
		{
			get { return UI_PhoneManager.instance.CurrentlyAnimatingPhone || UI_PhoneManager.instance.Open; }
		}
	}
	
	protected IEnumerator CoSaveGame()
	{
		// Re-entry guard: a second run while an exit is in progress ends at once.
		if (_exiting)
			yield break;

		_exiting = true;

		// Save before we do any changes so that the fundies earned from the game
		// we destroy are saved before we destroy the player object.
		PersistentData.Instance.SaveAll();

        // While phones close, players cannot act or be hit and enemy AI is off; all three are
        // restored once the wait ends.
        VALLARIA.CombatEnitityMainManager.GetInstance(true).EnableControlsOnAllPlayers(false);
        VALLARIA.CombatEnitityMainManager.GetInstance(true).EnableCanNotGetHitOnAllPlayers(true);
        VALLARIA.CombatEnitityMainManager.GetInstance(true).TurnEnableAllAIOnEnemies(false, true);
        UI_PhoneManager.instance.ClosePhones();
		yield return new WaitForPhoneToClose();
        VALLARIA.CombatEnitityMainManager.GetInstance(true).EnableControlsOnAllPlayers(true);
        VALLARIA.CombatEnitityMainManager.GetInstance(true).EnableCanNotGetHitOnAllPlayers(false);
        VALLARIA.CombatEnitityMainManager.GetInstance(true).TurnEnableAllAIOnEnemies(true, true);

        yield return new WaitForSeconds(0.5f);
		// Switches the active scene to the main menu, then resets global state; PlayerDeathManager
		// is killed only if an instance exists.
		SceneLoader.instance.SetActiveRCGScene(_mainMenuScene);
		SceneLoader.instance.SecondaryScenes.Clear();
		SceneLoader.instance.UnloadScene(SceneLoader.instance.UIScene);
		RoomSwitch.instance.ClearDoorData();
		SceneLoader.instance.LoadActiveScene();
		SceneLoader.instance.ClearCinematics();
		PlayerGlobalInventory.instance.ResetToDefaults();
		UI_DebugMenu_Manager.Instance.Reset();
		EventManager.instance.ClearAllEvents();
		PersistentData.Instance.ResetSessionValues();

		if (PlayerDeathManager.HasInstance())
			PlayerDeathManager.instance.Kill();

		_exiting = false;
		
		// Pairs with the StopAllInputToggle(false) call in SaveAndExit.
		PlayerManager.Instance.StopAllInputToggle(true);		
	}

	protected void Start()
	{
	    _transitioner = LoadRequiredAssets.GetLoadedComponent<UI_SceneTransitioner>();
		// Persists across scene loads, so the sceneLoaded and pre-save handlers stay registered.
		DontDestroyOnLoad(this);
		MoneyObjectPool moneyPool = MoneyObjectPool.Instance;
		SceneManager.sceneLoaded += OnSceneLoaded;
		PersistentData.Instance.RegisterPreSaveAction(OnPreSave);
	}

	private void OnDestroy()
	{
		// Handlers are removed only while PersistentData still exists.
		if (PersistentData.HasInstance)
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			PersistentData.Instance.DeregisterPreSaveAction(OnPreSave);
		}
	}

	private void Update()
	{
		// Uses scaled deltaTime, so stretches with timeScale at 0 add nothing, and time counts
		// only while the current world is above 0.
		if (SceneLoader.HasInstance() && SceneLoader.GetCurrentWorld() > 0)
		{
			_timePlayed += Time.deltaTime;
			_timePlayedThisRun += Time.deltaTime;
		}
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
	{
		// We were loading from persistent data, so take what time that was
		if (SceneManager.GetActiveScene().name.Contains("World_") && _starting)
		{
			_timePlayed = PersistentData.Instance.PlayedTimeInSeconds;
			_timePlayedThisRun = PersistentData.Instance.TimePlayedThisRun;

			// Also read in achievements now, so that Game Progress
			// in the map reads in the current achievements
			if (PersistentData.Instance.Achievements != null)
				AchievementTracker.Instance.AllAchievements = PersistentData.Instance.Achievements;

			_starting = false;
		}
	}

	private void OnPreSave()
	{
		if (SceneManager.GetActiveScene().name.Contains("World_"))
		{
			// The uint cast drops the fraction, so 125.9 seconds is saved as 125.
			PersistentData.Instance.PlayedTimeInSeconds = (uint)_timePlayed;
			PersistentData.Instance.TimePlayedThisRun = (uint)_timePlayedThisRun;
			PersistentData.Instance.Achievements = AchievementTracker.Instance.AllAchievements;
		}
	}

	/// <summary>
	/// Logs the active scene name on every call.
	/// </summary>
	public bool IsPlayingGame()
	{
		Debug.Log("IsPlayingGame active scene: " + SceneManager.GetActiveScene().name);
		return SceneManager.GetActiveScene().name.Contains("World_");
	}
}
