using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UI_ScreenManager : MonoBehaviour
{
    public delegate void ScreenChangeEvent();

    public bool SkipTutorial;
    [SerializeField] private UI_SceneTransitioner _transitioner;
    [SerializeField] private UI_InputSystem _inputSystem;
    [SerializeField] private MenuTypes _menuType;
    [SerializeField] private int _startScreen;
    [SerializeField] private bool _startDisabled;
    [SerializeField] private bool _delayedDisable;
    [SerializeField, NaughtyAttributes.ReorderableList] private UI_MenuScreen[] _screens;
    private Stack<UI_MenuScreen> _screenQueue;
    private UI_MenuScreen _currentScreen;
    private int _currentScreenIdx;
    private float _currentOverrideFadeTime;

    private bool _poppingScreen;
    private bool _isMainMenu;

    #region Properties
    public UI_SceneTransitioner Transitioner
    {
        get
        {
            return _transitioner;
        }
    }

    public UI_InputSystem InputSystem
    {
        get
        {
            return _inputSystem;
        }
    }

    public UI_MenuScreen CurrentScreen
    {
        get
        {
            return _currentScreen;
        }
    }

    public MenuTypes MenuType
    {
        get
        {
            return _menuType;
        }
    }

    public bool IsMainMenu
    {
        get
        {
            return _isMainMenu || _menuType == MenuTypes.MainMenu;
        }
    }
    #endregion

    public event ScreenChangeEvent OnScreenChanged;

    #region Public Methods
    public void GotoScreenNoRecord(int _idx, float overrideFadeTime = -1f)
    {
        _currentOverrideFadeTime = overrideFadeTime;
        _currentScreen = _screens[_idx];
        _currentScreenIdx = _idx;
        _transitioner.FadeToColor(Color.black, _currentOverrideFadeTime);
        _transitioner.ToggleLoadingIcon(false);

        _transitioner.OnFadeOutComplete += OnTransitionOutComplete;
    }

    public void GotoScreen(int _idx, float overrideFadeTime = -1f)
    {
        if (!_poppingScreen)
        {
            _screenQueue.Push(_currentScreen);
        }

        _currentOverrideFadeTime = overrideFadeTime;
        _currentScreenIdx = _idx;
        _transitioner.FadeToColor(Color.black, _currentOverrideFadeTime);
        _transitioner.ToggleLoadingIcon(false);

        _transitioner.OnFadeOutComplete += OnTransitionOutComplete;

        _poppingScreen = false;
    }

    public void GotoScreenNoRecord(string _name, float overrideFadeTime = -1f)
    {
        int _idx = 0;
        for (int i = 0; i < _screens.Length; i++)
        {
            if (_screens[i].ScreenName.ToLower().Equals(_name.ToLower()))
            {
                _idx = i;
                break;
            }
        }

        GotoScreenNoRecord(_idx, overrideFadeTime);
    }

    public void GotoScreen(string _name, float overrideFadeTime = -1f)
    {
        int _idx = 0;
        for (int i = 0; i < _screens.Length; i++)
        {
            if (_screens[i].ScreenName.ToLower().Equals(_name.ToLower()))
            {
                _idx = i;
                break;
            }
        }

        GotoScreen(_idx, overrideFadeTime);
    }

    public UI_MenuScreen GetNextScreen(string _nextScreen)
    {
        UI_MenuScreen _screen = _screens[0];

        for (int i = 0; i < _screens.Length; i++)
        {
            if (_screens[i].ScreenName.ToLower().Equals(_nextScreen.ToLower()))
            {
                _screen = _screens[i];
                break;
            }
        }

        return _screen;
    }

    public UI_MenuScreen PopScreen()
    {
        UI_MenuScreen _screen = _screenQueue.Pop();
        _poppingScreen = true;
        GotoScreen(_screen.ScreenName);
        return _screen;
    }
    #endregion

    #region Loading Screens
    public void ForceLoadingScreenBlack()
    {
        _transitioner.ForceToBlack();
    }

    public void ToggleLoadingScreen(bool _on)
    {
        _transitioner.FadeToColor(_on ? Color.black : Color.clear);
    }
    #endregion

    public void ResetCurrentSelectable()
    {
        _inputSystem.ReassignStartSelectable(_currentScreen.StartSelectable);
    }

    public void SetCurrentSelectable(UI_InputSelectable _startSelectable)
    {
        _inputSystem.ReassignStartSelectable(_startSelectable);
    }

    #region Protected Methods
    protected virtual void GetScreenTransitioner()
    {
        if(_transitioner == null)
        {
            _transitioner = LoadRequiredAssets.GetLoadedComponent<UI_SceneTransitioner>();
        }
    }

    #endregion

    #region Private Events
    private void OnTransitionOutComplete()
    {
        _currentScreen = _screens[_currentScreenIdx];
        DisableOtherScreens(_currentScreenIdx);

        if(_menuType == MenuTypes.Phone && !SkipTutorial)
        {
            try
            {
                if (GlobalSettings.instance.SinglePlayer)
                {
                    _currentScreen.GetComponent<TutorialTrigger>().ShowTutorial(0f);
                    (_currentScreen as UI_MenuScreen_Phone).StartCoroutine("CoDelayStartInput");
                }
                else
                {
                    _currentScreen.GetComponent<TutorialTrigger>().CallTutorialEvent();
                }
            }
            catch (System.Exception)
            {
                Debug.LogError("Something went wrong trying to call a Cell Phone's tutorial!!");
                Debug.LogError("Are you sure " + _currentScreen.name + " has a TutorialTrigger attached?");
            }
        }

        _transitioner.FadeToColor(Color.clear, _currentOverrideFadeTime);
        _transitioner.OnFadeInComplete += OnTransitionInComplete;
    }

    private void OnTransitionInComplete()
    {
        _transitioner.OnFadeOutComplete -= OnTransitionOutComplete;
        _transitioner.OnFadeInComplete -= OnTransitionInComplete;
    }
    #endregion

    private IEnumerator CoDelayedDisableOtherScreens(int _currentScreen)
    {
        yield return new WaitForSecondsRealtime(0.125f);
        DisableOtherScreens(_currentScreen);
    }

    #region Private Functions
    private void DisableOtherScreens(int _currentIdx)
    {
        for (int i = 0; i < _screens.Length; i++)
        {
            if(_screens[i] != null)
            {
                _screens[i].ScreenObject.SetActive(i == _currentIdx);
            }
        }

        #if !UNITY_WEBGL
        if(LoadRequiredAssets.HasLoaded())
        {
            _screens[_currentIdx].Reset();
        }
        #endif

        if(OnScreenChanged != null)
        {
            OnScreenChanged();
        }
    }

    private int CurrentScreenIdx()
    {
        int _idx = 0;

        for(int i = 0; i < _screens.Length; i++)
        {
            if(_screens[i] == _currentScreen)
            {
                _idx = i;
                break;
            }
        }

        return _idx;
    }
    #endregion

    #region Input Events
    private void OnHitSelect(int i, ref bool _makeSound)
    {
    }
    #endregion

    #region MonoBehaviour
    void Start()
    {
        GetScreenTransitioner();
    }

    private void OnDisable()
    {
        _inputSystem.OnPlayerHitStart -= OnHitSelect;
    }

    void Awake()
    {

    }

    void OnEnable()
    {        
        if(_inputSystem == null)
        {
            _inputSystem = UnityEngine.Object.FindObjectOfType<UI_InputSystem>();
        }

        _inputSystem.OnPlayerHitStart += OnHitSelect;

        _screenQueue = new Stack<UI_MenuScreen>();
        _currentScreen = _screens[_startScreen];
        _currentScreenIdx = _startScreen;

        if (!_startDisabled)
        {
            if (_delayedDisable)
            {
                StartCoroutine(CoDelayedDisableOtherScreens(_startScreen));
            }
            else
            {
                DisableOtherScreens(_startScreen);
            }
        }
    }

    void OnDrawGizmos()
    {
        _isMainMenu = _menuType == MenuTypes.MainMenu;
    }
    #endregion
}
