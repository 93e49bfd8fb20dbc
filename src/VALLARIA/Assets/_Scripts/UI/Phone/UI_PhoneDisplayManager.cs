/*
 * Drives one player's phone display. It fires Animator triggers for opening, closing and the map
 * views, and switches screens and input through the UI_ScreenManager on the same object. It also
 * refreshes the next and previous tab labels and plays the tab sounds. Start must run first,
 * because it caches the Animator, ScreenManager and the UI_PhoneManager on the parent.
 * UI_PhoneManager calls the open, close and map methods and listens to OnCloseAnimationFinish.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NaughtyAttributes;
using FMODUnity;
using System;

public class UI_PhoneDisplayManager : MonoBehaviour
{
    [HideInInspector]
    public UI_ScreenManager ScreenManager;
    [SerializeField]
    private int _playerNumber;
    [BoxGroup("Navigation")]
    [SerializeField]
    private TextMeshProUGUI _nextScreenNavText;
    [BoxGroup("Navigation")]
    [SerializeField]
    private TextMeshProUGUI _previousScreenNavText;
    [BoxGroup("Nav SFX")]
    [SerializeField][EventRef]
    private string _tabLeftAudioEvent;
    [BoxGroup("Nav SFX")]
    [SerializeField][EventRef]
    private string _tabRightAudioEvent;
    [BoxGroup("Nav SFX")]
    [SerializeField][EventRef]
    private string _bigConfirmAudioEvent;

    [SerializeField]
    private Image _phoneFrame;
    [SerializeField]
    private string _openMapTrigger;

    [SerializeField]
    private UI_PhoneScreen_ExtendedMap _extendedMap;
    [SerializeField]
    private Vector2[] _extendedMapScales;
    [SerializeField]
    private Vector3[] _extendedMapPositions;

    [SerializeField]
    private RCG_Event _firstOpenEvent;

    private UI_PhoneManager _phoneManager;
    private Animator _animator;
    private bool _mapOpen;

    public Action OnCloseAnimationFinish;
    
    public int PlayerNumber
    {
        get { return _playerNumber; }
    }

    public bool MapOpen
    {
        get { return _mapOpen; }
    }

    public void ResetInputs()
    {
        ScreenManager.InputSystem.ResetPlayerInputs();
    }

    /// <summary>
    /// UI_PhoneManager passes the player's character index as _positionIndex, so the frame and the
    /// extended map's scale and position all follow the chosen character. Both arrays need an entry
    /// at that index, or the call throws.
    /// </summary>
    public void SetPhoneFrame(Sprite _sprite, int _positionIndex)
    {
        _phoneFrame.sprite = _sprite;
        _extendedMap.GetComponent<RectTransform>().localScale = _extendedMapScales[_positionIndex];
        _extendedMap.GetComponent<RectTransform>().anchoredPosition = _extendedMapPositions[_positionIndex];
    }

    public void OpenMapShowIndicators()
    {
        StartCoroutine(CoOpenMapShowIndicators());
    }

    /// <summary>
    /// Waits on real time because UI_PhoneManager.ShowMapIndicators sets Time.timeScale to 0 before
    /// starting this coroutine, and scaled waits would never finish.
    /// </summary>
    private IEnumerator CoOpenMapShowIndicators()
    {
        EventManager.instance.CallEvent(_firstOpenEvent);

        ScreenManager.ForceLoadingScreenBlack();
        ScreenManager.GotoScreenNoRecord((int)ScreenList.MapV2, -1f);
        // Clearing both close triggers stops a stale Close or Close Map from firing right after
        // Open. The casts below expect the current screen to be a UI_PhoneScreen_MapV2; otherwise
        // the cast yields null and the call throws.
        _animator.ResetTrigger("Close");
        _animator.ResetTrigger("Close Map");
        _animator.SetTrigger("Open");
        (ScreenManager.CurrentScreen as UI_PhoneScreen_MapV2).HideStaticMapIndicators();
        yield return new WaitForSecondsRealtime(0.5f);
        // After a 0.5 s real-time pause, player 0's phone opens its map to the left and any other
        // player's to the right.
        _animator.SetTrigger(_playerNumber == 0 ? "Open Map Left" : "Open Map Right");
        (ScreenManager.CurrentScreen as UI_PhoneScreen_MapV2).ShowMapIndicators();
        yield return new WaitForSecondsRealtime(0.55f);
    }

    public void CloseMapShowIndicators() //Unpause the game!
    {
        StartCoroutine(CoCloseMapShowIndicators());
    }

    /// <summary>
    /// Game time stays frozen through the whole sequence (Close Map, 0.35 s, Close, 0.25 s). Only
    /// then does CloseMapIndicators set timeScale back to 1 and the state to Playing.
    /// </summary>
    private IEnumerator CoCloseMapShowIndicators()
    {
        _animator.SetTrigger("Close Map");
        yield return new WaitForSecondsRealtime(.35f);
        _animator.ResetTrigger("Open");
        _animator.SetTrigger("Close");
        yield return new WaitForSecondsRealtime(.25f);
        _phoneManager.CloseMapIndicators();
    }

    public void OpenMap()
    {
        _mapOpen = true;
        // OpenMap and CloseMap each reset the other's trigger, so a queued one cannot undo this
        // change.
        _animator.ResetTrigger("Close Map");
        _animator.SetTrigger(_openMapTrigger);
        _extendedMap.UpdateMap();
        _extendedMap.ToggleWorlds(string.Empty);
    }

    public void CloseMap()
    {
        _mapOpen = false;
        _animator.ResetTrigger(_openMapTrigger);
        _animator.SetTrigger("Close Map");
    }

    public void Open(int _startScreen = -1)
    {
        UI_InputSystem _inputSystem = GetComponent<UI_InputSystem>();
        if (_inputSystem != null)
        {
            _inputSystem.ResetPlayerInput_NoWait();
        }
        
        EventManager.instance.CallEvent(_firstOpenEvent);

        ScreenManager.ForceLoadingScreenBlack();
        _animator.ResetTrigger("Close");
        _animator.SetTrigger("Open");

        // -1 means keep the current screen and just Reset it. Any other value is a screen index to
        // jump to without recording it, as UI_PhoneManager does with LastNotificationScreen.
        if (_startScreen != -1)
        {
            ScreenManager.GotoScreenNoRecord(_startScreen, -1f);
        }
        else
        {
            if (ScreenManager.CurrentScreen)
            {
                ScreenManager.CurrentScreen.Reset();
            }
        }

        // Input is reset and re-enabled after the screen is chosen, so the player's selection
        // starts at that screen's StartSelectable rather than one left over from a previous menu.
        ScreenManager.InputSystem.ResetPlayerInputs();
        ScreenManager.InputSystem.ToggleCanReceiveInput(true);
        ScreenManager.ResetCurrentSelectable();
        ScreenManager.InputSystem.SetPlayerSelectable(_playerNumber, ScreenManager.CurrentScreen.StartSelectable, false);
        Singleton<Localizer>.instance.OnRelocalize();

        OnScreenChanged();
    }

    /// <summary>
    /// Only animates and re-enables input, with no screen, selection or loading-screen changes.
    /// UI_PhoneManager uses this and CloseVisually to hide and restore the other phone around the
    /// extended map.
    /// </summary>
    public void OpenVisually()
    {
        _animator.SetTrigger("Open");
        ScreenManager.InputSystem.ToggleCanReceiveInput(true);
    }

    public void Close()
    {
        _animator.ResetTrigger("Open");
        _animator.SetTrigger("Close");
        ScreenManager.InputSystem.ToggleCanReceiveInput(false);
        ScreenManager.ToggleLoadingScreen(true);
        ScreenManager.InputSystem.ResetPlayerInputs();
    }

    public void CloseVisually()
    {
        // Both triggers are cleared first so that a pending Open cannot reopen the phone after it
        // closes.
        _animator.ResetTrigger("Close");
        _animator.ResetTrigger("Open");
        _animator.SetTrigger("Close");
        ScreenManager.InputSystem.ToggleCanReceiveInput(false);
    }

    public void CloseAllPhones()
    {
        _phoneManager.ClosePhones();
    }

    public void PlayTabLeftAudio()
    {
        RCGAudio.instance.PlayOneShot(_tabLeftAudioEvent, default(Vector3));
    }

    public void PlayTabRightAudio()
    {
        RCGAudio.instance.PlayOneShot(_tabRightAudioEvent, default(Vector3));
    }

    public void PlayBigSelectAudio()
    {
        RCGAudio.instance.PlayOneShot(_bigConfirmAudioEvent, default(Vector3));
    }

    protected void OnScreenChanged()
    {
        // This handler is also subscribed to GlobalSettings.OnSettingsChanged, so it can run when
        // no screen is current; the checks skip the update then. The previous label needs the
        // current screen to be a UI_MenuScreen_Phone, because the cast otherwise yields null.
        if (ScreenManager != null && //Remember, this script runs for both phone displays. Hence the difference.
            ScreenManager.CurrentScreen != null)
        {
            _nextScreenNavText.text = Singleton<Localizer>.instance.GetTranslatedKey(ScreenManager.CurrentScreen.NextScreenKey,
                FontType.KOMTXTB_BlackOutline, ref _nextScreenNavText);

            _previousScreenNavText.text = Singleton<Localizer>.instance.GetTranslatedKey(
                (ScreenManager.CurrentScreen as UI_MenuScreen_Phone).PreviousScreenKey,
                FontType.KOMTXTB_BlackOutline, ref _previousScreenNavText);
        }
    }

    protected void Start()
    {
        _animator = GetComponent<Animator>();
        ScreenManager = GetComponent<UI_ScreenManager>();
        _phoneManager = transform.parent.GetComponent<UI_PhoneManager>();

        ScreenManager.InputSystem.ToggleCanReceiveInput(false);
        ScreenManager.OnScreenChanged += OnScreenChanged;
        GlobalSettings.instance.OnSettingsChanged += OnScreenChanged;
    }

    protected void OnDestroy()
    {
        // Only the GlobalSettings handler is removed here. The check skips it when GlobalSettings
        // is gone or has no handlers.
        if (GlobalSettings.instance != null &&
            GlobalSettings.instance.OnSettingsChanged != null)
        {
            GlobalSettings.instance.OnSettingsChanged -= OnScreenChanged;
        }
    }

    /// <summary>
    /// Invokes OnCloseAnimationFinish, which UI_PhoneManager subscribes to in its Start so it can
    /// unpause the game after a close.
    /// </summary>
    private void FireAction_OnCloseAnimationFinish()
    {
        if (OnCloseAnimationFinish != null)
        {
            OnCloseAnimationFinish.Invoke();
        }
    }
}
