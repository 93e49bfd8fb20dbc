/*
 * Base for menu screens shown on the phone, adding left and right trigger paging between screens
 * and closing the phones on deselect or Start. OnEnable finds the parent UI_PhoneDisplayManager,
 * subscribes the three input handlers and starts a timer coroutine; OnDisable and OnDestroy remove
 * them. Closing is allowed only once that timer reaches 0.25 seconds and no phone animation is
 * running, so an input landing right after the screen appears does not shut it.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

/// <summary> Base script placed on menu screens to work within the phone display format. </summary>
public class UI_MenuScreen_Phone : UI_MenuScreen
{
    [BoxGroup("Phone Screen")]
    [SerializeField]
    private string      _previousScreen;
    [BoxGroup("Phone Screen")]
    [SerializeField]
    private string      _previousScreenKey;


    public string PreviousScreen                { get { return _previousScreen; } }
    public string PreviousScreenKey             { get { return _previousScreenKey; } }
    public float TimeOnScreen                   { get { return m_timeOnScreen; } }


    protected UI_PhoneDisplayManager            _phoneDisplayManager;
    protected int                               _playerID;
    protected float                             m_timeOnScreen;
    protected bool                              _firstEnable = true;


    public override void Reset()
    {
        base.Reset();
    }

    /// <summary>
    /// Plays the tab audio, switches without recording history, then sets the player's selection to
    /// the start selectable of the screen that is now current; an empty next screen name only logs.
    /// </summary>
    public void GotoNextScreen(int _player)
    {
        if(!string.IsNullOrEmpty(_nextScreen))
        {
            _phoneDisplayManager.PlayTabRightAudio();

            _screenManager.GotoScreenNoRecord(_nextScreen);
            _inputSystem.SetPlayerSelectable(_player, _screenManager.CurrentScreen.StartSelectable, false);
        }

        else    Debug.Log("No next screen available for " + name);
    }

    public void GotoPreviousScreen(int _player)
    {
        if (!string.IsNullOrEmpty(_previousScreen))
        {
            _phoneDisplayManager.PlayTabLeftAudio();

            _screenManager.GotoScreenNoRecord(_previousScreen);
            // The start selectable here comes from the screen that GetNextScreen returns for
            // _previousScreen, not from CurrentScreen as in GotoNextScreen.
            _inputSystem.SetPlayerSelectable(_player, _screenManager.GetNextScreen(_previousScreen).StartSelectable, false);
        }

        else    Debug.Log("No previous screen available for " + name);
    }


    #region Input Funcs

    /// <summary>
    /// Paging is ignored while the map or the tutorial slide in is open; the counter reset to zero
    /// is raised again within this class only by CoIncreaseTimeOnScreen.
    /// </summary>
    public virtual void OnPlayerHitTriggerLeft( int _player, ref bool _makeSound)
    {
        if(!_phoneDisplayManager.MapOpen && !UI_TutorialSlideIn.Instance.Open)
        {
            GotoPreviousScreen(_player);
            m_timeOnScreen = 0;
        }
    }

    public virtual void OnPlayerHitTriggerRight(int _player, ref bool _makeSound)
    {
        if(!_phoneDisplayManager.MapOpen && !UI_TutorialSlideIn.Instance.Open)
        {
            GotoNextScreen(_player);
            m_timeOnScreen = 0f;
        }
    }

    /// <summary>
    /// Only waits 0.025 seconds of real time and ends; a caller yielding on it is delayed by that
    /// amount.
    /// </summary>
    public IEnumerator CoDelayStartInput()
    {
        yield return new WaitForSecondsRealtime(0.025f);
    }
    #endregion

    #region Protected Functions

    /// <summary>
    /// Exposes the protected deselect handler so code outside the class hierarchy can trigger the
    /// same close behavior.
    /// </summary>
    public void OnPlayerDeselectPublic(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        OnPlayerDeselected(_player, _selectable, ref _makeSound);
    }

    protected override void OnPlayerDeselected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        if (!UI_PhoneManager.instance.CurrentlyAnimatingPhone && m_timeOnScreen >= 0.25f)
        {
            _phoneDisplayManager.CloseAllPhones();
            _inputSystem.ResetPlayerInputs();
        }
    }

    protected virtual void OnPlayerHitStart(int _player, ref bool _makeSound)
    {
        if (!UI_PhoneManager.instance.CurrentlyAnimatingPhone && m_timeOnScreen >= 0.25f)
        {
            _phoneDisplayManager.CloseAllPhones();
            _inputSystem.ResetPlayerInputs();
        }
    }

    /// <summary>
    /// Counts up in 0.025 steps of real time, about ten steps, and stops near 0.25, so TimeOnScreen
    /// stays around that value rather than tracking total time. A TutorialTrigger already triggered
    /// starts it at 420, skipping the loop so close inputs work immediately.
    /// </summary>
    protected IEnumerator CoIncreaseTimeOnScreen()
    {
        m_timeOnScreen = 0f;

        // Makes sure tutorial triggers flash right away
        if (GetComponent<TutorialTrigger>() != null)
            if (GetComponent<TutorialTrigger>().WasTriggered)
                m_timeOnScreen = 420f;
            
        while (m_timeOnScreen < 0.25f)
        {
            m_timeOnScreen += 0.025f;
            yield return new WaitForSecondsRealtime(0.025f);
        }
    }
    #endregion

    #region Unity Functions

    protected override void OnEnable()
    {
        base.OnEnable();

        // Both lookups run on every enable, so moving the screen under another phone or screen
        // manager picks up the new ones.
        _phoneDisplayManager    = GetComponentInParent<UI_PhoneDisplayManager>();
        _playerID               = _screenManager.GetComponent<PlayerInput>().PlayerID;

        _inputSystem.OnPlayerHitTriggerLeft     += OnPlayerHitTriggerLeft;
        _inputSystem.OnPlayerHitTriggerRight    += OnPlayerHitTriggerRight;
        _inputSystem.OnPlayerHitStart           += OnPlayerHitStart;
        
        StartCoroutine(CoIncreaseTimeOnScreen());
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        _inputSystem.OnPlayerHitTriggerLeft     -= OnPlayerHitTriggerLeft;
        _inputSystem.OnPlayerHitTriggerRight    -= OnPlayerHitTriggerRight;
        _inputSystem.OnPlayerHitStart           -= OnPlayerHitStart;
    }

    protected override void OnDestroy()
    {
        // Unsubscribing again after OnDisable is harmless, since removing a handler that is not
        // attached leaves a C# event unchanged.
        _inputSystem.OnPlayerHitTriggerLeft     -= OnPlayerHitTriggerLeft;
        _inputSystem.OnPlayerHitTriggerRight    -= OnPlayerHitTriggerRight;
        _inputSystem.OnPlayerHitStart           -= OnPlayerHitStart;

        base.OnDestroy();
    }

    protected void ReassignStartSelectable()
    {
        _inputSystem.ReassignStartSelectable(_startSelectable);
    }

    protected override void Start()
    {
        base.Start();
    }

    #endregion
}
