/*
 * Mirrors GlobalSettings into the phone's settings widgets and writes every edit back. Horizontal
 * input arrives in OnPlayerMovedDoubleCheck, which passes it to one Check method per option.
 * Changes reach OnSettingsChanged, which pushes all values to GlobalSettings, raises its event and
 * then calls Reset, which rereads them through UpdateFromOnSettingsChanged. _globalSettings is
 * fetched in OnEnable and Start and must be set before any handler runs. While _isConfirmingQuit
 * is true, move, select and back input go to the quit popup, and music keeps playing only while
 * the first audio slider is selected.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using VALLARIA;
using static VALLARIA.CombatEnitityMainManager;

public class UI_PhoneScreen_Settings : UI_MenuScreen_Phone
{
    // Audio Stuff-----------------------------------
    [BoxGroup("Audio Options"), ReorderableList, SerializeField]
    protected UI_SettingsSlider[] _audioSliders = null;

    /// <summary>
    /// Working copy of the stored volumes, where entry i belongs to _audioSliders[i]; each refresh
    /// replaces the whole array with GetVolumesAsArray.
    /// </summary>
    [BoxGroup("Audio Options"), ReadOnly, SerializeField]
    protected float[] _volumes = null;

    public float[] Volumes {
        get { return _volumes; }
    }

    /// <summary>
    /// Volume step for one horizontal input: 0.5 with a right input becomes 0.51, and 0.995 would
    /// clamp to 1.0.
    /// </summary>
    private const float _tick = 0.01f;

    //Settings Options--------------------------------
    [BoxGroup("Other Options"), SerializeField]
    protected UI_SettingsLanguage _subtitleLanguageOptions = null;
    [BoxGroup("Other Options"), SerializeField]
    protected UI_SettingsSubtitles _showSubtitlesOptions = null;
    [BoxGroup("Other Options"), SerializeField]
    protected UI_SettingsTextSpeed _textSpeedOption = null;
    [BoxGroup("Other Options"), SerializeField]
    protected UI_SettingsFriendlyFire _friendlyFireOption = null;
    [BoxGroup("Other Options"), SerializeField]
    protected UI_SettingsRumble _rumbleOption = null;
    [BoxGroup("Other Options"), SerializeField]
    protected UI_SettingsSelector _quitOption = null;

    [BoxGroup("Confirm Popup"), SerializeField]
    protected UI_Confirm _quitConfirm = null;

    public bool ShowSubtitles {
        get { return _showSubtitlesOptions.ShowSubtitles; }
    }

    public LocalizationLanguages SubtitleLanguage {
        get { return _subtitleLanguageOptions.CurrentLanguage; }
    }

    public UI_SettingsTextSpeed.TextSpeedValues TextSpeed {
        get { return _textSpeedOption.TextSpeed; }
    }

    public bool FriendlyFire {
        get { return _friendlyFireOption.FriendlyFire; }
    }

    public bool RumbleOn {
        get { return _rumbleOption.RumbleOn; }
    }

    private GlobalSettings _globalSettings = null;

    /// <summary>
    /// While true, moves are sent to the popup, select answers it and back closes it instead of
    /// leaving the screen.
    /// </summary>
    private bool _isConfirmingQuit = false;

    //--------------------------Main Functions-------------------------------
    public override void Reset()
    {
        // Rereads the stored settings before the base reset, so every widget shows the saved
        // values; the quit popup is then hidden.
        UpdateFromOnSettingsChanged();

        base.Reset();

        _isConfirmingQuit = false;
        _quitConfirm.gameObject.SetActive(false);
    }

    /// <summary>
    /// Subscribed to each option widget's OnSettingChanged in InitSettings and called directly
    /// after each audio tick. Raising the global event runs UpdateFromOnSettingsChanged through the
    /// OnEnable subscription, and the Reset below runs it a second time.
    /// </summary>
    protected void OnSettingsChanged() {
        // Sync back to global settings
        _globalSettings.SetVolumes(_volumes[0], _volumes[1], _volumes[2]);
        _globalSettings.SetSubtitleLanguage(_subtitleLanguageOptions.CurrentLanguage);
        _globalSettings.SetShowSubtitles(_showSubtitlesOptions.ShowSubtitles);
        _globalSettings.SetTextSpeed(_textSpeedOption.TextSpeed);
        _globalSettings.SetFriendlyFire(_friendlyFireOption.FriendlyFire);
        _globalSettings.SetRumble(_rumbleOption.RumbleOn);

		_globalSettings.OnSettingsChanged.Invoke();

        Reset();
    }

    //--------------------------Other Functions------------------------------

    protected bool CheckAudioSliderInput(Vector2 _dir, UI_InputSelectable _selectable) {
        for (int i = 0; i < _audioSliders.Length; i++) {
            if (_audioSliders[i].IsSelected) {
                float tick = 0.0f;
                // Directions are compared exactly with Vector2.right and Vector2.left, so any
                // other vector leaves tick at zero.
                if (_dir == Vector2.right) {
                    tick = _tick;
                }
                if (_dir == Vector2.left) {
                    tick = -_tick;
                }

                _volumes[i] += tick;
                _volumes[i] = Mathf.Clamp(_volumes[i], 0.0f, 1.0f);
                _audioSliders[i].SetSliderValue(_volumes[i]);

                OnSettingsChanged();

                bool makeSound = false;

                makeSound = _volumes[i] == 0.0f || _volumes[i] == 1.0f;

                // With no step applied the value is unchanged, so the input counts as not
                // consumed.
                if(Mathf.Approximately(tick, 0.0f)) {
                    makeSound = true;
                }

                return !makeSound;
            }
        }

        return false;
    }

    /// <summary>
    /// Steps the enum by one through its underlying integer, blocked at Fast on the right and at
    /// Slow on the left. SetSliderValue is called even when tick is zero. It returns true only when
    /// the value actually moved.
    /// </summary>
    protected bool CheckTextSpeedSliderInput(Vector2 _dir, UI_InputSelectable _selectable) {
        if (_selectable.GetComponent<UI_SettingsTextSpeed>() != null) {
            int tick = 0;
            if (_dir == Vector2.right && TextSpeed != UI_SettingsTextSpeed.TextSpeedValues.Fast) {
                tick = 1;
            }
            else if (_dir == Vector2.left && TextSpeed != UI_SettingsTextSpeed.TextSpeedValues.Slow) {
                tick = -1;
            }

            UI_SettingsTextSpeed.TextSpeedValues val = TextSpeed;
            val = (UI_SettingsTextSpeed.TextSpeedValues)((int)val + tick);

            _textSpeedOption.SetSliderValue((int)val);

            return tick != 0;
        }

        return false;
    }

    protected bool CheckLanguageInput(Vector2 _dir, UI_InputSelectable _selectable) {
        // The four toggle-style checks hand the direction to their widget, whose result sets both
        // the sound flag and the internal-move flag in the caller.
        return _subtitleLanguageOptions.ChangeLanguageOption(_dir);
    }

    protected bool CheckSubtitleInput(Vector2 _dir, UI_InputSelectable _selectable) {
        return _showSubtitlesOptions.ChangeSubtitlesOption(_dir);
    }

    protected bool CheckFriendlyFireInput(Vector2 _dir, UI_InputSelectable _selectable) {
        return _friendlyFireOption.ChangeFriendlyFireOption(_dir);
    }

    protected bool CheckRumbleInput(Vector2 _dir, UI_InputSelectable _selectable) {
        return _rumbleOption.ChangeRumbleOption(_dir);
    }

    protected override void OnPlayerHitStart(int _player, ref bool _makeSound)
    {
		// While the tutorial slide-in is open, this handler and every handler below swallow input
		// silently.
		if(UI_TutorialSlideIn.Instance.Open)
		{
            _makeSound = false;
            return;
		}

        // Music is paused before the base handler runs.
        MusicManager.instance.OnPause();
        base.OnPlayerHitStart(_player, ref _makeSound);
	}

    protected override void OnPlayerDeselected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
		if(UI_TutorialSlideIn.Instance.Open)
		{
            _makeSound = false;
            return;
		}

        // Back during the popup only closes it and plays the sound, so the player stays on this
        // screen.
        if (_isConfirmingQuit) {
            _quitConfirm.gameObject.SetActive(false);
            _isConfirmingQuit = false;

            _makeSound = true;
		}
		else {  
        MusicManager.instance.OnPause();
        base.OnPlayerDeselected(_player, _selectable, ref _makeSound);
		}
	}

    /// <summary>
    /// Guards run in this order: tutorial, quit popup, horizontal edits of options, then base
    /// navigation. The audio and text-speed checks both run before the toggle options are tested.
    /// Each toggle branch returns early, so base navigation is skipped when a toggle option is
    /// selected.
    /// </summary>
    protected override void OnPlayerMovedDoubleCheck(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
		if(UI_TutorialSlideIn.Instance.Open)
		{
            _makeSound = false;
            return;
		}

        if(_isConfirmingQuit) {
            _makeSound = _quitConfirm.CheckConfirmMove(_player, _dir);
            return;
        }

        bool[] changes = new bool[2];

        // Only the horizontal component counts, so vertical moves go straight to base navigation.
        bool didMove = _dir.x != 0;

        if (_selectable) {
            if (didMove) {
                changes[0] = CheckAudioSliderInput(_dir, _selectable);
                changes[1] = CheckTextSpeedSliderInput(_dir, _selectable);
                if (_subtitleLanguageOptions.IsSelected) {
                    _makeSound = CheckLanguageInput(_dir, _selectable);
                    _internalMove = _makeSound;

                    // Check sound change
                    SetMusicVolumeBaseOnSlider();

                    return;
                }
                else if (_showSubtitlesOptions.IsSelected) {
                    _makeSound = CheckSubtitleInput(_dir, _selectable);
                    _internalMove = _makeSound;

                    // Check sound change
                    SetMusicVolumeBaseOnSlider();

                    return;
                }
                else if (_friendlyFireOption.IsSelected) {
                    _makeSound = CheckFriendlyFireInput(_dir, _selectable);
                    _internalMove = _makeSound;

                    // Check sound change
                    SetMusicVolumeBaseOnSlider();

                    return;
                }
                else if (_rumbleOption.IsSelected) {
                    _makeSound = CheckRumbleInput(_dir, _selectable);
                    _internalMove = _makeSound;

                    // Check sound change
                    SetMusicVolumeBaseOnSlider();

                    return;
                }
            }
        }

        // A slider change marks the move as internal and silent before the base runs, so the base
        // receives those flags.
        for (int i = 0; i < changes.Length; i++) {
            if (changes[i]) {
                _makeSound = false;
                _internalMove = true;
                break;
            }
        }

        base.OnPlayerMovedDoubleCheck(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);

        // Hands the possibly updated selectable back to the input system for this player.
        if (_selectable) {
            _inputSystem.SetPlayerSelectable(_player, _selectable, true);
        }

        // Check sound change
        SetMusicVolumeBaseOnSlider();
    }

    /// <summary>
    /// Music plays only while the first audio slider is selected, so its level can be heard; any
    /// other selection, or none (index -1), pauses it.
    /// </summary>
    private void SetMusicVolumeBaseOnSlider() {
        int theIndex = -1;
        for (int i = 0; i < _audioSliders.Length; i++) {
            if (_audioSliders[i].IsSelected) {
                theIndex = i;
                break;
            }
        }

        if (theIndex == 0) { // Music
            MusicManager.instance.OnUnpause();
        }
        else {
            MusicManager.instance.OnPause();
        }
    }

    private IEnumerator CoLeaveGame() {
        // Locks players out of control, makes them unhittable and stops enemy AI for the
        // one-second wait, then restores all three after the phones close.
        CombatEnitityMainManager.GetInstance(true).EnableControlsOnAllPlayers(false);
        CombatEnitityMainManager.GetInstance(true).EnableCanNotGetHitOnAllPlayers(true);
        CombatEnitityMainManager.GetInstance(true).TurnEnableAllAIOnEnemies(false, true);

        // Real-time wait, so it still ends when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(1.0f);
        UI_PhoneManager.instance.ClosePhones();

        CombatEnitityMainManager.GetInstance(true).EnableControlsOnAllPlayers(true);
        CombatEnitityMainManager.GetInstance(true).EnableCanNotGetHitOnAllPlayers(false);
        CombatEnitityMainManager.GetInstance(true).TurnEnableAllAIOnEnemies(true, true);
    }

    protected override void OnPlayerSelected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
		if(UI_TutorialSlideIn.Instance.Open)
		{
            _makeSound = false;
            return;
		}

        // During the popup, select answers it: yes saves and exits, no takes the same path as
        // back.
        if (_isConfirmingQuit) {
            bool yes = _quitConfirm.CheckConfirmSelect(_player);
            if(yes) {
                // Save and Exit
                SessionManager.instance.SaveAndExit();
            }
            else {
                OnPlayerDeselected(_player, _selectable, ref _makeSound);
            }
        }
        else {
            base.OnPlayerSelected(_player, _selectable, ref _makeSound);
            if (_selectable) {
                var checker = _selectable.GetComponent<UI_SettingsSelector>();
                // A selectable without a UI_SettingsSelector yields null here, which does not
                // match the assigned _quitOption.
                if (checker == _quitOption) {
                    bool shouldJustLeave = false;

                    // Single player
                    if (_globalSettings.SinglePlayer) {
                        shouldJustLeave = true;
                    }
                    // Only if this player was not yet here, or he is fading out
                    else {
                        var otherPlayer = PlayerManager.Instance.GetOtherPlayer(_player);
                        // The whole game is left only when no second player is actively present:
                        // missing, fading out, or at zero stamina.
                        if (otherPlayer == null || otherPlayer.Fsm.IsCurrentState<PlayerFadeout>() || otherPlayer.Stamina <= 0) {
                            shouldJustLeave = true;
                        }
                        else {
                            // Otherwise only this player drops out: their phone closes, they are
                            // removed, and the game switches to single player without a popup.
                            UI_PhoneManager.instance.OpenClosePhone(_player, false);
                            PlayerManager.Instance.PlayerQuit(_player);
                            GlobalSettings.instance.SetSinglePlayer(true);
                        }
                    }

                    // Opens the popup with this player hovering its start option.
                    if(shouldJustLeave) {
                        _isConfirmingQuit = true;
                        _quitConfirm.gameObject.SetActive(true);
                        _quitConfirm.SetHoveredOption(_player, _quitConfirm.StartOption);
                    }

                    // Both quit paths play the big select audio in place of the default sound.
                    _phoneDisplayManager.PlayBigSelectAudio();
                    _makeSound = false;
                }
            }
        }
    }

    public override void OnPlayerHitTriggerLeft(int _player, ref bool _makeSound)
    {
		if (UI_TutorialSlideIn.Instance.Open) {
			_makeSound = false;
			return;
		}

        // Music is paused before the base trigger handling, the same as with Start.
        MusicManager.instance.OnPause();
        base.OnPlayerHitTriggerLeft(_player, ref _makeSound);
    }

    public override void OnPlayerHitTriggerRight(int _player, ref bool _makeSound)
    {
		if (UI_TutorialSlideIn.Instance.Open) {
			_makeSound = false;
			return;
		}

        MusicManager.instance.OnPause();
        base.OnPlayerHitTriggerRight(_player, ref _makeSound);
    }

    //--------------------------Other Functions------------------------------

    private void OnPlayerHorizontalReleased(int _player, ref bool _makeSound) {
        // When the horizontal input is released, the selected audio slider (first match) or the
        // text speed option plays a sound test and the default sound is suppressed; with neither
        // selected, _makeSound is left as it was.
        for (int i = 0; i < _audioSliders.Length; i++) {
            UI_SettingsSlider slider = _audioSliders[i];
            if (slider.IsSelected) {
                slider.SoundTest();
                _makeSound = false;
                return;
            }
        }

        if (_textSpeedOption.IsSelected) {
            _textSpeedOption.SoundTest();
            _makeSound = false;
            return;
        }
    }

    protected void UpdateMusicVolume() {
    }

    protected void UpdateFromOnSettingsChanged() {
        // The slider loop below indexes this array by slider, so it needs at least as many entries
        // as there are sliders.
        _volumes = _globalSettings.GetVolumesAsArray();
        _subtitleLanguageOptions.Init(_globalSettings.SubtitleLanguage);
        _showSubtitlesOptions.Init(_globalSettings.ShowSubtitles);
        _textSpeedOption.Init(_globalSettings.TextSpeed);
        _friendlyFireOption.Init(_globalSettings.FriendlyFire);
        _rumbleOption.Init(_globalSettings.RumbleOn);

        for (int i = 0; i < _audioSliders.Length; i++) {
            _audioSliders[i].SetSliderValue(_volumes[i]);
        }
    }

    /// <summary>
    /// Same reads as UpdateFromOnSettingsChanged plus the widget subscriptions; it is called only
    /// from Start, so the handlers are added once.
    /// </summary>
    protected void InitSettings() {
        _volumes = _globalSettings.GetVolumesAsArray();
        _subtitleLanguageOptions.Init(_globalSettings.SubtitleLanguage);
        _showSubtitlesOptions.Init(_globalSettings.ShowSubtitles);
        _textSpeedOption.Init(_globalSettings.TextSpeed);
        _friendlyFireOption.Init(_globalSettings.FriendlyFire);
        _rumbleOption.Init(_globalSettings.RumbleOn);

        _subtitleLanguageOptions.OnSettingChanged += OnSettingsChanged;
        _showSubtitlesOptions.OnSettingChanged += OnSettingsChanged;
        _textSpeedOption.OnSettingChanged += OnSettingsChanged;
        _friendlyFireOption.OnSettingChanged += OnSettingsChanged;
        _rumbleOption.OnSettingChanged += OnSettingsChanged;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Fetched here as well as in Start because OnEnable runs before Start, and the
        // subscription below needs it.
        _globalSettings = GlobalSettings.instance;
        _inputSystem.OnPlayerHorizontalReleased += OnPlayerHorizontalReleased;

        // Keeps the widgets in step with setting changes made anywhere; this is undone in
        // OnDisable.
        _globalSettings.OnSettingsChanged += UpdateFromOnSettingsChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Hiding the screen cancels any pending quit confirmation.
        _isConfirmingQuit = false;
        _quitConfirm.gameObject.SetActive(false);

        _inputSystem.OnPlayerHorizontalReleased -= OnPlayerHorizontalReleased;

        _globalSettings.OnSettingsChanged -= UpdateFromOnSettingsChanged;
    }

    //Starting
    protected override void Start()
    {
        base.Start();

        _globalSettings = GlobalSettings.instance;

        InitSettings();

        // Sliders are set from the volumes that InitSettings loaded.
        for (int i = 0; i < _audioSliders.Length; i++) {
            _audioSliders[i].SetSliderValue(_volumes[i]);
        }
    }
}
