/*
 * Switches between a fixed set of menu screens behind a fade to black, and keeps a stack of
 * earlier screens so PopScreen can return to them. A GotoScreen call sets the target screen, asks
 * the transitioner to fade out and subscribes OnTransitionOutComplete. That handler activates only
 * the target screen's object, raises OnScreenChanged and fades back in, and OnTransitionInComplete
 * then unsubscribes both handlers. Screens are chosen by index or by a name match that ignores
 * case, and OnEnable resets the history and shows the start screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UI_ScreenManager_CellPhone : MonoBehaviour
{
    public delegate void ScreenChangeEvent();

    [SerializeField] private UI_SceneTransitioner _transitioner;
    [SerializeField] private UI_InputSystem _inputSystem;
    [SerializeField] private bool _mainMenu;
    /// <summary>
    /// Index into _screens that becomes the current screen in OnEnable; it must lie within the
    /// array.
    /// </summary>
    [SerializeField] private int _startScreen;
    /// <summary>
    /// When true, OnEnable records the start screen as current but leaves the active state of every
    /// screen object unchanged.
    /// </summary>
    [SerializeField] private bool _startDisabled;
    [SerializeField, NaughtyAttributes.ReorderableList] private UI_MenuScreen[] _screens;
    /// <summary>
    /// Screens left by GotoScreen, with the most recent on top; OnEnable recreates it, so disabling
    /// the component clears the history.
    /// </summary>
    private Stack<UI_MenuScreen> _screenQueue;
    private UI_MenuScreen _currentScreen;

    /// <summary>
    /// Set by PopScreen so the following GotoScreen skips the push; otherwise each return would
    /// push the screen being left, and the next PopScreen would go back to it instead of further
    /// down the history.
    /// </summary>
    private bool _poppingScreen;

    #region Properties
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

    public bool MainMenu
    {
        get
        {
            return _mainMenu;
        }
    }
    #endregion

    public event ScreenChangeEvent OnScreenChanged;

    #region Public Methods
    /// <summary>
    /// Switches the same way as GotoScreen but leaves the history untouched, so PopScreen will not
    /// come back to the screen being left.
    /// </summary>
    public void GotoScreenNoRecord(int _idx)
    {
        _currentScreen = _screens[_idx];
        _transitioner.FadeToColor(Color.black);

        _transitioner.OnFadeOutComplete += OnTransitionOutComplete;
    }

    public void GotoScreen(int _idx)
    {
        if (!_poppingScreen)
        {
            _screenQueue.Push(_currentScreen);
        }

        _currentScreen = _screens[_idx];
        _transitioner.FadeToColor(Color.black);

        _transitioner.OnFadeOutComplete += OnTransitionOutComplete;
        // The pop flag only covers the one GotoScreen call made by PopScreen.
        _poppingScreen = false;
    }

    /// <summary>
    /// If no name matches, _idx stays 0, so an unknown name switches to the first screen.
    /// </summary>
    public void GotoScreenNoRecord(string _name)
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

        GotoScreenNoRecord(_idx);
    }

    public void GotoScreen(string _name)
    {
        int _idx = 0;
        for(int i = 0; i < _screens.Length; i++)
        {
            if(_screens[i].ScreenName.ToLower().Equals(_name.ToLower()))
            {
                _idx = i;
                break;
            }
        }

        GotoScreen(_idx);
    }

    /// <summary>
    /// Looks up a screen without switching to it; an unknown name returns _screens[0], and an empty
    /// array throws.
    /// </summary>
    public UI_MenuScreen GetNextScreen(string _nextScreen)
    {
        UI_MenuScreen _screen = _screens[0];

        for(int i = 0; i < _screens.Length; i++)
        {
            if(_screens[i].ScreenName.ToLower().Equals(_nextScreen.ToLower()))
            {
                _screen = _screens[i];
                break;
            }
        }

        return _screen;
    }

    /// <summary>
    /// Takes the most recent screen off the history and shows it without recording it again;
    /// Stack.Pop throws InvalidOperationException when the history is empty. The screen is found
    /// again by name, so the first entry with that name is the one shown.
    /// </summary>
    public UI_MenuScreen PopScreen()
    {
        UI_MenuScreen _screen = _screenQueue.Pop();
        _poppingScreen = true;
        GotoScreen(_screen.ScreenName);
        return _screen;
    }
    #endregion

    #region Loading Screens
    /// <summary>
    /// Fades the transitioner without changing screens or subscribing the transition handlers.
    /// </summary>
    public void ToggleLoadingScreen(bool _on)
    {
        _transitioner.FadeToColor(_on ? Color.black : Color.clear);
    }
    #endregion

    public void SetCurrentSelectable(UI_InputSelectable _startSelectable)
    {
        _inputSystem.ReassignStartSelectable(_startSelectable);
    }

    #region Protected Methods
    /// <summary>
    /// Called from Awake; it replaces any serialized transitioner with the first
    /// UI_SceneTransitioner found in the loaded scenes, and subclasses can override how it is
    /// found.
    /// </summary>
    protected virtual void GetScreenTransitioner()
    {
        _transitioner = UnityEngine.Object.FindObjectOfType<UI_SceneTransitioner>();
    }

    #endregion

    #region Private Events
    /// <summary>
    /// Runs while the view is black: it swaps the active screen object, then starts the fade back
    /// to clear.
    /// </summary>
    private void OnTransitionOutComplete()
    {
        DisableOtherScreens(_currentScreen);
        _transitioner.FadeToColor(Color.clear);
        _transitioner.OnFadeInComplete += OnTransitionInComplete;
    }

    /// <summary>
    /// Both handlers are removed here so that later fades, such as those from ToggleLoadingScreen,
    /// do not switch screens again.
    /// </summary>
    private void OnTransitionInComplete()
    {
        _transitioner.OnFadeOutComplete -= OnTransitionOutComplete;
        _transitioner.OnFadeInComplete -= OnTransitionInComplete;
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Overload used at startup; unlike the screen overload it does not raise OnScreenChanged.
    /// </summary>
    private void DisableOtherScreens(int _currentIdx)
    {
        for (int i = 0; i < _screens.Length; i++)
        {
            _screens[i].ScreenObject.SetActive(i == _currentIdx);
        }
    }

    /// <summary>
    /// Keeps active each entry equal to _currentScreen, deactivates the rest, then notifies
    /// OnScreenChanged listeners.
    /// </summary>
    private void DisableOtherScreens(UI_MenuScreen _currentScreen)
    {
        for (int i = 0; i < _screens.Length; i++)
        {
            _screens[i].ScreenObject.SetActive(_screens[i] == _currentScreen);
        }

        if (OnScreenChanged != null)
        {
            OnScreenChanged();
        }
    }

    /// <summary>
    /// Returns the position of _currentScreen in _screens, or 0 when no entry matches.
    /// </summary>
    private int CurrentScreenIdx()
    {
        int _idx = 0;

        for (int i = 0; i < _screens.Length; i++)
        {
            if (_screens[i] == _currentScreen)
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
    void Awake()
    {
        GetScreenTransitioner();
    }

    private void OnDisable()
    {
        _inputSystem.OnPlayerHitStart -= OnHitSelect;
    }

    void OnEnable()
    {
        // The serialized input system is replaced with the one on this GameObject before
        // subscribing, and OnDisable unsubscribes from that same instance.
        _inputSystem = GetComponent<UI_InputSystem>();
        _inputSystem.OnPlayerHitStart += OnHitSelect;

        _screenQueue = new Stack<UI_MenuScreen>();
        // Throws if _startScreen lies outside _screens.
        _currentScreen = _screens[_startScreen];

        if (!_startDisabled)
        {
            DisableOtherScreens(_startScreen);
        }
    }
    #endregion
}
