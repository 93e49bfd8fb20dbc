/*
 * Persistent singleton that swaps the game between scenes behind a screen transition.
 * LoadActiveScene fades to black and waits for the transitioner's fade-out callback. It then loads
 * either the cinematic scene or ActiveScene in single mode. The matching sceneLoaded handler loads
 * the queued SecondaryScenes additively, raises OnLoadingSceneFinished and fades back in, plainly
 * or with an iris zoom. Two serialized lists back an inspector toggle, and Scenes returns
 * whichever is shown, while the lookup helpers always read _allScenes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine.SceneManagement;

using VALLARIA;

using NaughtyAttributes;

public class SceneLoader : Singleton<SceneLoader>, IAssetable
{
	[ShowIf("_showReorderable"),ReorderableList]
	[SerializeField]
	private List<RCGScene> _allScenesReorderable;

	[ShowIf("_showRegular")]
	[SerializeField]
	private List<RCGScene> _allScenes;

	public List<RCGScene> Scenes { get { return _showRegular ? _allScenes : _allScenesReorderable; } }

	public RCGScene ActiveScene;
	public RCGScene UIScene;
	public RCGScene CinematicScene;

	private UI_SceneTransitioner _loadingCanvas;

	public System.Action OnLoadingSceneStarted;
	public System.Action OnLoadingSceneFinished;

	private bool _canLoadSecondaries;
	private bool _secondariesLoaded;
	private bool _uiLoaded;

	private bool _showReorderable;
	private bool _showRegular = true;

	public bool _isSceneLoading;
	public bool _UseIrisIn = false;

	/// <summary>
	/// Make sure the scene names are exact!
	/// </summary>
	public List<RCGScene> SecondaryScenes = new List<RCGScene>();

	/// <summary>
	/// Cleared by LoadActiveScene and filled as scenes are requested, not when they finish loading.
	/// </summary>
	public List<RCGScene> TotalScenesLoaded = new List<RCGScene>();

	/// <summary>
	/// Get the Credit Scene, if any.
	/// </summary>
	public RCGScene GetCreditScene()
	{
		// Searches from the end, so with duplicate names the last Credits entry wins; returns null
		// when there is none.
		for (int i = _allScenes.Count-1; i >= 0; i--)
		{
			if(_allScenes[i].SceneName == "Credits")
			{
				return _allScenes[i];
			}
		}

		Debug.LogError("ScenLoader cannot find Credits");

		return null;
	}

	/// <summary>
	/// Gets the Loading Canvas of the scene transition. Use this for difficulty drones only for now.
	/// </summary>
	public UI_SceneTransitioner GetLoadingCanvas()
	{
		return _loadingCanvas;
	}

	public void ClearCinematics()
	{
		for (int i = 0; i < _allScenes.Count; i++)
		{
			_allScenes[i].CinematicWatched = false;
		}
	}

	/// <summary>
	/// Get the RCGScene in _allScenes, which matches the name.
	/// </summary>
	public RCGScene GetRCGSceneByName(string _name)
	{
		// Returns the first match. An unknown name is logged and the first list entry is returned
		// instead of null; an empty list throws.
		for (int i = 0; i < _allScenes.Count; i++)
		{
			if(_allScenes[i].SceneName.Equals(_name))
			{
				return _allScenes[i];
			}
		}
		
		Debug.Log("No Scene found called \"" + _name + "\". Please double check the name.");
		
		return _allScenes[0];
	}
	
	public void SetActiveRCGScene(string _name)
	{
		ActiveScene = GetRCGSceneByName(_name);
	}

	public void LoadActiveScene(float overrideFadeTime = -1, bool _irisInTransistion = false)
	{
		_UseIrisIn = _irisInTransistion;
		TotalScenesLoaded.Clear();
		StartCoroutine(CoLoadSingleScene(overrideFadeTime));
	}
	
	protected IEnumerator CoLoadSingleScene(float overrideFadeTime = -1)
	{
		_isSceneLoading = true;

		List<AsyncOperation> ops = new List<AsyncOperation>();

		// Flashback styling applies when the cinematic name contains manga_02 and the skip event
		// has not been called.
		bool flashback = ActiveScene.CinematicName.Contains("manga_02") && !EventManager.instance.GetEventCalled(ActiveScene.SkipCinematicIfEventFired);

		_loadingCanvas.FadeToColor(Color.black, overrideFadeTime, flashback);

		_loadingCanvas.ToggleLoadingIcon(true);

		// OnTransitionOutDone removes this handler itself and sets _canLoadSecondaries, which
		// releases the wait loop below.
		_loadingCanvas.OnFadeOutComplete += OnTransitionOutDone;
		
		_canLoadSecondaries = false;
		
		if(OnLoadingSceneStarted != null) {
			OnLoadingSceneStarted();
		}
		
		while(!_canLoadSecondaries) 
		{ 
			// Polls every 0.1 s of scaled game time until the screen is fully black.
			yield return new WaitForSeconds( 0.1f);
		}

		if(_canLoadSecondaries)
		{
			// Clearing the watched flag here lets the intro cinematic replay while that event has
			// not been called.
			if(ActiveScene.SkipCinematicWatchedIfEventIsntFired != null && EventManager.instance.GetEventCalled(ActiveScene.SkipCinematicWatchedIfEventIsntFired) == null) // for batteries since right now after the 2nd player dies it will call the event to game over.
			{
				ActiveScene.CinematicWatched = false;
			}
			
			if(ActiveScene.HasIntroCinematic && !ActiveScene.CinematicWatched)
			{
				if(ActiveScene.EventRequiredToWatch == null || EventManager.instance.GetEventCalled(ActiveScene.EventRequiredToWatch) != null)
				{
					// If the skip event has fired at least once, the scene loads directly and the
					// cinematic is not marked watched.
					if(ActiveScene.SkipCinematicIfEventFired != null && EventManager.instance.GetEventTimesFired(ActiveScene.SkipCinematicIfEventFired) > 0)
					{
						ops.Add(SceneManager.LoadSceneAsync(ActiveScene.SceneName, LoadSceneMode.Single));

						SceneManager.sceneLoaded += OnSceneLoaded;

						TotalScenesLoaded.Add (ActiveScene);

						yield break;
					}

					Debug.Log("Loading CinematicScene");
					ops.Add(SceneManager.LoadSceneAsync(CinematicScene.SceneName, LoadSceneMode.Single));
					
					// The cinematic path hands off to OnCinematicSceneLoaded, which fades in
					// without loading SecondaryScenes, so queued ones wait for the next load.
					SceneManager.sceneLoaded += OnCinematicSceneLoaded;

					TotalScenesLoaded.Add (CinematicScene);

					ActiveScene.CinematicWatched = true;

					// Also marks the _allScenes entry with the same name, which matters when
					// ActiveScene is a separate object.
					GetRCGSceneByName(ActiveScene.SceneName).CinematicWatched = true;

					if(ActiveScene.EventOnCinematic != null)
						EventManager.instance.CallEvent(ActiveScene.EventOnCinematic);

					yield break;
				}
			}			
			
			Debug.LogFormat("Loading Scene {0}", ActiveScene);
			ops.Add(SceneManager.LoadSceneAsync(ActiveScene.SceneName, LoadSceneMode.Single));
			SceneManager.sceneLoaded += OnSceneLoaded;

			TotalScenesLoaded.Add (ActiveScene);
		}
	}
	
	protected void OnCinematicSceneLoaded(Scene _scene, LoadSceneMode _mode)
	{
		StartCoroutine(CoOnCinematicSceneLoaded());
	}
	
	protected IEnumerator CoOnCinematicSceneLoaded()
	{
		yield return new WaitForSeconds( 0.1f);
		
		OnGoToScene(false);
		
		SceneManager.sceneLoaded -= OnCinematicSceneLoaded;
	}
	
	protected void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		// Unsubscribed at once, because the additive secondary loads that follow raise sceneLoaded
		// too.
		SceneManager.sceneLoaded -= OnSceneLoaded;
		RCGAnalytics.instance.ScreenHit (scene.name);
		StartCoroutine(CoOnSceneLoaded());

	}
	
	protected IEnumerator CoOnSceneLoaded()
	{
		yield return new WaitForSeconds( 0.1f);
		// Secondary scenes must finish loading before listeners hear OnLoadingSceneFinished and
		// before the fade-in starts.
		yield return StartCoroutine(CoLoadSecondaryScenes());
		
		if(OnLoadingSceneFinished != null)
			OnLoadingSceneFinished();
		
		OnGoToScene(true);

		_isSceneLoading = false;

		SceneManager.sceneLoaded -= OnSceneLoaded;
	}
	
	protected IEnumerator CoLoadSecondaryScenes()
	{		
		_secondariesLoaded = false;
		List<AsyncOperation> ops = new List<AsyncOperation>();
		for(int i = 0; i < SecondaryScenes.Count; i ++)
		{
			Debug.LogFormat("Loading Scene {0}", SecondaryScenes[i].SceneName);
			ops.Add(SceneManager.LoadSceneAsync(SecondaryScenes[i].SceneName, LoadSceneMode.Additive));
			ops[i].allowSceneActivation = true;

			TotalScenesLoaded.Add (SecondaryScenes[i]);
			
			// Scenes load one at a time; each waits until progress reaches 0.9, where Unity's
			// async load is ready to activate.
			while(ops[i].progress < 0.9f) 
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
		
		if(SecondaryScenes.Count == 0)
			Debug.Log("NO SECONDARY SCENE TO BE LOADED!");
		
		_secondariesLoaded = true;
		// Cleared after loading, so a queued batch loads only once.
		SecondaryScenes.Clear();
	}
	
	public void UnloadScene(string _scene)
	{
		SceneManager.UnloadSceneAsync(_scene);
		TotalScenesLoaded.Remove (GetRCGSceneByName (_scene));
	}

	public void UnloadScene(RCGScene _scene)
	{
		bool _foundScene = false;

		for (int i = 0; i < SceneManager.sceneCount; i++) {
			if (SceneManager.GetSceneAt (i).isLoaded)
			{
				if(SceneManager.GetSceneAt (i).name.Equals(_scene.SceneName))
				{
					_foundScene = true;
					break;
				}
			}
		}

		// UnloadSceneAsync runs only when a loaded scene has that name, but the entry leaves
		// TotalScenesLoaded either way.
		if(_foundScene)
		{
			SceneManager.UnloadSceneAsync(_scene.SceneName);
		}

		TotalScenesLoaded.Remove (_scene);
	}

	protected void OnGoToScene(bool _clearSecondaries)
	{
		// Uses a plain fade-in with the loading icon, unless LoadActiveScene asked for the iris
		// transition.
		if (!_UseIrisIn)
		{
			bool flashback = ActiveScene.CinematicName.Contains("manga_02") && !EventManager.instance.GetEventCalled(ActiveScene.SkipCinematicIfEventFired);

			_loadingCanvas.ToggleLoadingIcon(true);
			_loadingCanvas.FadeToColor(Color.clear, -1, flashback);
			_loadingCanvas.OnFadeInComplete += OnTransitionInDone;
		}
		else
		{
			// In the iris branch, the flashback look also requires the cinematic to be unwatched.
			bool flashback = ActiveScene.CinematicName.Contains("manga_02") && !EventManager.instance.GetEventCalled(ActiveScene.SkipCinematicIfEventFired) && !ActiveScene.CinematicWatched;
			_loadingCanvas.ToggleLoadingIcon(false);
			// A 0.01 s fade clears the screen almost at once, so the iris zoom on the left-most
			// alive player's sprite does the reveal. With no such player, only the fade runs.
			_loadingCanvas.FadeToColor(Color.clear, 0.01f, flashback);
			VALLARIA.Player player = PlayerManager.Instance.GetAlivePlayer_LeftMost();
			if(player != null)
			{
				UI_Iris.instance.StartZoom_Reverse(player.CharacterSprite.RendererPosition, OnTransitionInDone);
                // Player controls and enemy AI are switched off during the zoom.
                CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(false);
                CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(false, true);
            }
					
		}
		if(_clearSecondaries)
			SecondaryScenes.Clear();
	}
	
	protected void OnTransitionOutDone()
	{		
		_loadingCanvas.OnFadeOutComplete -= OnTransitionOutDone;
        Debug.Log("OnTransitionOutDone GB");
		// Garbage collection runs while the screen is black, before the next scene is requested;
		// the time scale is then restored to 1.
		System.GC.Collect();
		_canLoadSecondaries = true;
		Time.timeScale = 1;
	}
	
	protected void OnTransitionInDone()
	{
		
	}
	
	// Use this for initialization
	void Start ()
	{
		_loadingCanvas = LoadRequiredAssets.GetLoadedComponent<UI_SceneTransitioner>();
		
		// Passing the component keeps its whole GameObject alive across scene loads.
		DontDestroyOnLoad(this);
		
		TotalScenesLoaded.Add (GetRCGSceneByName (SceneManager.GetActiveScene ().name));
		
		// _foundUIScene stays true only when no open scene is named GameplayUI. In that case
		// UIScene is queued and loaded additively, at most once per instance via _uiLoaded.
		bool _foundUIScene = true;
		
		for (int i = 0; i < SceneManager.sceneCount; i++) {
			if(SceneManager.GetSceneAt (i).name.Equals ("GameplayUI"))
			{
				_foundUIScene = false;
			}
		}
		
		if(_foundUIScene && !_uiLoaded)
		{
			print ("LOADING YEA");
			SecondaryScenes.Add (UIScene);
			StartCoroutine(LoadSecondaryScenesOnly());
			_uiLoaded = true;
		}
	}
	
	public IEnumerator LoadSecondaryScenesOnly()
	{
		// A realtime wait, so it still elapses when Time.timeScale is 0.
		yield return new WaitForSecondsRealtime( 0.25f );
		
		// Additively load all new scenes.
		yield return StartCoroutine(CoLoadSecondaryScenes());
		
		// Let everyone know we are finished loading the scene
		if(OnLoadingSceneFinished != null)
		{
			// Debug menu input on each present player is reset only when something listens for
			// OnLoadingSceneFinished; each player must carry a PlayerInput.
			VALLARIA.Player playerOne = PlayerManager.Instance.PlayerOne;
			VALLARIA.Player playerTwo = PlayerManager.Instance.PlayerTwo;

			if(playerOne != null)
			{
				PlayerInput playerOneInput = playerOne.GetComponent<PlayerInput>();
				playerOneInput.ResetDebugMenuInput();
			}

			if(playerTwo != null)
			{
				PlayerInput playerTwoInput = playerTwo.GetComponent<PlayerInput>();
				playerTwoInput.ResetDebugMenuInput();
			}

			OnLoadingSceneFinished();
		}
	}

	[Button("Toggle Reorderable")]
	void ToggleReorderable ()
	{
		// Entries are copied into new RCGScene objects, so the two lists never share instances.
		// The view flags flip inside the loop, so an empty source list leaves the current view
		// unchanged.
		if(_showRegular)
		{
			_allScenesReorderable = new List<RCGScene> ();
			
			for (int i = 0; i < _allScenes.Count; i++) 
			{
				_allScenesReorderable.Add(new RCGScene());
				_allScenesReorderable[i].CopyValues(_allScenes[i]);
				_showRegular = false;
				_showReorderable = true;
			}
		}
		else
		{
			_allScenes = new List<RCGScene>();
			
			for(int i = 0; i < _allScenesReorderable.Count; i++)
			{
				_allScenes.Add(new RCGScene());
				_allScenes[i].CopyValues(_allScenesReorderable[i]);
				_showRegular = true;
				_showReorderable = false;
			}
		}
	}

	public static int GetCurrentWorld ()
	{
		if (SceneManager.GetActiveScene ().name.StartsWith ("World_"))
		{
			// Takes the first run of digits: World_12_Cave gives 12. With no digits, TryParse
			// fails and 0 is returned, as for any scene not starting with World_.
			string trimmed = Regex.Match(SceneManager.GetActiveScene().name, @"\d+").Value;
			int out_int = 0;
			int.TryParse(trimmed, out out_int);
			return out_int;
		}
		return 0;
	}

	/// <summary>
	/// Scene info. Watch out for duplicated names in _allScenes.
	/// </summary>
	[System.Serializable]
	public class RCGScene
	{
		public string SceneName;
		public bool HasIntroCinematic;
		public RCG_Event EventRequiredToWatch;
		public RCG_Event SkipCinematicWatchedIfEventIsntFired;
		public string CinematicName;
		public bool CinematicWatched;
		public RCG_Event SkipCinematicIfEventFired;
		public RCG_Event EventOnCinematic;
		public bool IsFrontEnd;

		/// <summary>
		/// Copies all nine fields by plain assignment.
		/// </summary>
		public void CopyValues(RCGScene _copy)
		{
			SceneName = _copy.SceneName;
			HasIntroCinematic = _copy.HasIntroCinematic;
			EventRequiredToWatch = _copy.EventRequiredToWatch;
			SkipCinematicWatchedIfEventIsntFired = _copy.SkipCinematicWatchedIfEventIsntFired;
			CinematicName = _copy.CinematicName;
			SkipCinematicIfEventFired = _copy.SkipCinematicIfEventFired;
			EventOnCinematic = _copy.EventOnCinematic;
			CinematicWatched = _copy.CinematicWatched;
			IsFrontEnd = _copy.IsFrontEnd;
		}
	}
}
