/*
 * Holds several Unity UI behaviours: an options screen that edits audio, subtitle, text speed,
 * rumble and resolution settings and pushes them into GlobalSettings, a title screen that waits
 * for start input and drops back to the intro when menu music stops, a watermark singleton that
 * reads a revision text file, a helper that adds one inventory item, and a base class for
 * selectable display items. On the options screen, Start caches GlobalSettings and InitSettings
 * loads every option and subscribes OnSettingsChanged to each option's change event. Directional
 * input then flows through OnPlayerMovedDoubleCheck to the per-option handlers, which update
 * values and call OnSettingsChanged to write them back.
 */
using FMODUnity;
using NaughtyAttributes;
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_ScreenOptions : UI_MenuScreen {
	[SerializeField]
	private ButtonPromptText _buttonPrompt;

	[SerializeField]
	private TextMeshProUGUI _promptText;

	[BoxGroup("Audio Options")]
	[ReorderableList]
	[SerializeField]
	protected UI_MainSettingsSlider[] _audioSliders;

	/// <summary>
	/// Volume per audio slider, indexed like _audioSliders; OnSettingsChanged passes the first
	/// three entries to SetVolumes, so the array needs at least three entries and no fewer than the
	/// slider count.
	/// </summary>
	[BoxGroup("Audio Options")]
	[ReadOnly]
	[SerializeField]
	protected float[] _volumes;

	private const float _tick = 0.01f;

	[BoxGroup("Other Options")]
	[SerializeField]
	protected UI_MainSettingsLanguage _subtitleLanguageOptions;

	[BoxGroup("Other Options")]
	[SerializeField]
	protected UI_MainSettingsSubtitles _showSubtitlesOptions;

	[BoxGroup("Other Options")]
	[SerializeField]
	protected UI_MainSettingsTextSpeed _textSpeedOption;

	[BoxGroup("Other Options")]
	[SerializeField]
	protected UI_MainSettingsRumble _rumbleOption;

	[BoxGroup("Other Options")]
	[SerializeField]
	protected UI_MainSettingsResolution _resolutionOption;

	[BoxGroup("Other Options")]
	[SerializeField]
	protected UI_MainSettingsSelector _keyboardOption;

	[BoxGroup("Other Options")]
	[SerializeField]
	protected UI_MainSettingsSelector _creditsOption;

	[BoxGroup("Other Options")]
	[SerializeField]
	protected UI_MainSettingsSelector _backOption;

	[BoxGroup("PC Only")]
	[SerializeField]
	protected GameObject _pcOnly;

	[BoxGroup("PC Only")]
	[SerializeField]
	protected GameObject[] _pcOnlyArray;

	[SerializeField]
	[FMODUnity.EventRef]
	private string _MenuMusicEventFMOD;

	[SerializeField]
	private ButtonPromptOnStart _resolutionDialogYes;

	[SerializeField]
	private ButtonPromptOnStart _resolutionDialogNo;

	private GlobalSettings _globalSettings;

	public float[] Volumes => _volumes;

	public bool ShowSubtitles => _showSubtitlesOptions.ShowSubtitles;

	public LocalizationLanguages SubtitleLanguage => _subtitleLanguageOptions.CurrentLanguage;

	public UI_SettingsTextSpeed.TextSpeedValues TextSpeed => _textSpeedOption.TextSpeed;

	private void SetPCOnlyGameObject(bool bSetActive) {
		if (_pcOnlyArray == null) {
			return;
		}
		for (int i = 0; i < _pcOnlyArray.Length; i++) {
			_pcOnlyArray[i].SetActive(bSetActive);
		}
	}

	/// <summary>
	/// Copies every option's current value into GlobalSettings, fires its change event, then
	/// re-syncs the slider visuals and relocalizes the resolution dialog buttons. This is the
	/// single write-back path, whether it is called directly by the volume handler or through the
	/// option components' OnSettingChanged events.
	/// </summary>
	protected void OnSettingsChanged() {
		_globalSettings.SetVolumes(_volumes[0], _volumes[1], _volumes[2]);
		_globalSettings.SetSubtitleLanguage(_subtitleLanguageOptions.CurrentLanguage);
		_globalSettings.SetShowSubtitles(_showSubtitlesOptions.ShowSubtitles);
		_globalSettings.SetTextSpeed(_textSpeedOption.TextSpeed);
		_globalSettings.SetRumble(_rumbleOption.RumbleOn);
		_globalSettings.SetScreenResolution(_resolutionOption.CurrentResIndex, !_resolutionOption.IsWindowed);
		_globalSettings.OnSettingsChanged.Invoke();
		for (int i = 0; i < _audioSliders.Length; i++) {
			_audioSliders[i].SetSliderValue(_volumes[i]);
		}
		_resolutionDialogYes.Relocalize();
		_resolutionDialogNo.Relocalize();
	}

	protected void OnPressCredits(int _player) {
		Singleton<SceneLoader>.instance.SetActiveRCGScene("Credits");
		Singleton<SceneLoader>.instance.LoadActiveScene(-1f, false);
	}

	/// <summary>
	/// Matches the selectable against the first _audioSliders.Length entries of _selectables, so
	/// those entries must line up index by index with _audioSliders. A right press adds 0.01 and a
	/// left press subtracts it, so crossing the full 0–1 range takes 100 presses. For example,
	/// 0.995 plus 0.01 gives 1.005, which is clamped to 1, and the method returns false. It returns
	/// true only when the direction was exactly left or right and the clamped volume stays strictly
	/// between 0 and 1.
	/// </summary>
	protected bool CheckAudioSliderInput(Vector2 _dir, UI_InputSelectable _selectable) {
		for (int i = 0; i < _audioSliders.Length; i++) {
			if (_selectable == _selectables[i]) {
				float step = 0f;
				if (_dir == Vector2.right) {
					step = 0.01f;
				}
				if (_dir == Vector2.left) {
					step = -0.01f;
				}
				_volumes[i] += step;
				_volumes[i] = Mathf.Clamp(_volumes[i], 0f, 1f);
				_audioSliders[i].SetSliderValue(_volumes[i]);
				// Runs even when the step is zero, so settings are re-applied on any horizontal
				// input over a volume row.
				OnSettingsChanged();
				bool atLimit = false;
				atLimit = ((_volumes[i] == 0f || _volumes[i] == 1f) ? true : false);
				if (Mathf.Approximately(step, 0f)) {
					atLimit = true;
				}
				return !atLimit;
			}
		}
		return false;
	}

	/// <summary>
	/// Moves the text speed one enum value up or down, stopping at Slow and Fast. At an end the
	/// step is 0, the unchanged value is written back, and false is returned.
	/// </summary>
	protected bool CheckTextSpeedSliderInput(Vector2 _dir, UI_InputSelectable _selectable) {
		if (_selectable.GetComponent<UI_MainSettingsTextSpeed>() != null) {
			int step = 0;
			if (_dir == Vector2.right && TextSpeed != UI_SettingsTextSpeed.TextSpeedValues.Fast) {
				step = 1;
			} else if (_dir == Vector2.left && TextSpeed != UI_SettingsTextSpeed.TextSpeedValues.Slow) {
				step = -1;
			}
			UI_SettingsTextSpeed.TextSpeedValues textSpeedValues = TextSpeed;
			textSpeedValues = (UI_SettingsTextSpeed.TextSpeedValues)((int)textSpeedValues + step);
			_textSpeedOption.SetSliderValue((int)textSpeedValues);
			return step != 0;
		}
		return false;
	}

	protected bool CheckLanguageInput(Vector2 _dir, UI_InputSelectable _selectable) => _subtitleLanguageOptions.ChangeLanguageOption(_dir);

	protected bool CheckSubtitleInput(Vector2 _dir, UI_InputSelectable _selectable) => _showSubtitlesOptions.ChangeSubtitlesOption(_dir);

	protected bool CheckRumbleInput(Vector2 _dir, UI_InputSelectable _selectable) => _rumbleOption.ChangeRumbleOption(_dir);

	/// <summary>
	/// The resolution option gets the first chance at the input, because it may move the selection
	/// itself. Otherwise horizontal input goes to the volume and text speed handlers. The language,
	/// subtitle and rumble handlers return early, which skips the base navigation and the prompt
	/// refresh.
	/// </summary>
	protected override void OnPlayerMovedDoubleCheck(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove) {
		if (_resolutionOption.IsSelected && _resolutionOption.ChangeResolutionOption(_dir, ref _selectable, ref _makeSound)) {
			return;
		}
		bool[] sliderMoved = new bool[2];
		bool isHorizontal = _dir.x != 0f;
		if ((bool)_selectable) {
			if (isHorizontal) {
				sliderMoved[0] = CheckAudioSliderInput(_dir, _selectable);
				sliderMoved[1] = CheckTextSpeedSliderInput(_dir, _selectable);
				if (_subtitleLanguageOptions.IsSelected) {
					_makeSound = CheckLanguageInput(_dir, _selectable);
					_internalMove = _makeSound;
					return;
				}
				if (_showSubtitlesOptions.IsSelected) {
					_makeSound = CheckSubtitleInput(_dir, _selectable);
					_internalMove = _makeSound;
					return;
				}
				if (_rumbleOption.IsSelected) {
					_makeSound = CheckRumbleInput(_dir, _selectable);
					_internalMove = _makeSound;
					return;
				}
			}
		}
		// A slider that actually moved mutes the default move sound and marks the move as internal
		// before the base handler runs.
		for (int i = 0; i < 2; i++) {
			if (sliderMoved[i]) {
				_makeSound = false;
				_internalMove = true;
				break;
			}
		}
		base.OnPlayerMovedDoubleCheck(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);
		// After base navigation, the prompt bar is chosen from the row now selected. Rows other
		// than credits, back and keyboard get the slider prompt.
		if ((bool)_selectable) {
			_inputSystem.SetPlayerSelectable(_player, _selectable, true);
			UI_MainSettingsSelector selector = _selectable.GetComponent<UI_MainSettingsSelector>();
			if (selector == _creditsOption) {
				ShowCreditsPrompts();
			} else if (selector == _backOption) {
				ShowConfirmPrompt();
			} else if (selector == _keyboardOption) {
				ShowKeyboardPrompts();
			} else {
				ShowSliderPrompts();
			}
		}
	}

	/// <summary>
	/// Cancel backs out in stages on the resolution row. First a pending apply prompt is reset,
	/// then unapplied changes ask for confirmation, and only after that does the screen close.
	/// </summary>
	protected override void OnPlayerDeselected(int _player, UI_InputSelectable _selectable, ref bool _makeSound) {
		if (_resolutionOption.IsSelected) {
			if (_resolutionOption.IsConfirmingApply) {
				_makeSound = true;
				_resolutionOption.ResetChanges();
				return;
			}
			if (_resolutionOption.IsDirty) {
				_makeSound = true;
				_resolutionOption.ShowConfirmApply(true);
				return;
			}
		}
		((UI_MainSettingsButton)(object)_backOption).PlayPressedAnim();
		// Pops this screen, puts the player on the previous screen's start selectable, and saves
		// all persistent data, so settings reach disk only when the screen is left this way.
		_inputSystem.SetPlayerSelectable(_player, _screenManager.PopScreen().StartSelectable, true);
		RCGAudio.instance.PlayOneShot(_inputSystem.SFXReturn, default(Vector3));
		PersistentData.Instance.SaveAll();
	}

	/// <summary>
	/// On the resolution row, accept either confirms a pending apply or toggles windowed mode.
	/// Elsewhere, credits, keyboard and back are routed by comparing the row's selector component,
	/// and anything else falls through to the base handler.
	/// </summary>
	protected override void OnPlayerSelected(int _player, UI_InputSelectable _selectable, ref bool _makeSound) {
		if (_resolutionOption.IsSelected) {
			if (_resolutionOption.IsConfirmingApply) {
				_resolutionOption.ConfirmChanges();
			} else if (_resolutionOption.IsChangingWindowed) {
				_resolutionOption.ToggleWindowed();
			}
		} else {
			if (_selectable) {
				UI_MainSettingsSelector selector = _selectable.GetComponent<UI_MainSettingsSelector>();
				if (selector == _creditsOption) {
					OnPressCredits(_player);
					return;
				}
				if (selector == _keyboardOption) {
					OnPressKeyboard(_player);
					return;
				}
				if (selector == _backOption) {
					OnPlayerDeselected(_player, _selectable, ref _makeSound);
					return;
				}
			}
			base.OnPlayerSelected(_player, _selectable, ref _makeSound);
		}
	}

	/// <summary>
	/// Plays the preview sound for the selected volume slider or text speed row when horizontal
	/// input is released, so the preview plays on release rather than on each step. It also
	/// suppresses the default sound.
	/// </summary>
	private void OnPlayerHorizontalReleased(int _player, ref bool _makeSound) {
		for (int i = 0; i < _audioSliders.Length; i++) {
			UI_MainSettingsSlider slider = _audioSliders[i];
			if (slider.IsSelected) {
				slider.SoundTest();
				_makeSound = false;
				return;
			}
		}
		if (_textSpeedOption.IsSelected) {
			_textSpeedOption.SoundTest();
			_makeSound = false;
		}
	}

	/// <summary>
	/// Call once: each call adds another subscription, which would make OnSettingsChanged run more
	/// than once per change.
	/// </summary>
	protected void InitSettings() {
		_volumes = _globalSettings.GetVolumesAsArray();
		_subtitleLanguageOptions.Init(_globalSettings.SubtitleLanguage);
		_showSubtitlesOptions.Init(_globalSettings.ShowSubtitles);
		_textSpeedOption.Init(_globalSettings.TextSpeed);
		_rumbleOption.Init(_globalSettings.RumbleOn);
		_resolutionOption.Init();
		_subtitleLanguageOptions.OnSettingChanged += OnSettingsChanged;
		_showSubtitlesOptions.OnSettingChanged += OnSettingsChanged;
		_textSpeedOption.OnSettingChanged += OnSettingsChanged;
		_rumbleOption.OnSettingChanged += OnSettingsChanged;
		_resolutionOption.OnSettingChanged += OnSettingsChanged;
	}

	/// <summary>
	/// Resets the screen state. It switches to menu music, shows prompts only once the required
	/// assets have loaded, and rewires navigation: down from rumble goes to resolution, and up from
	/// credits and back goes to the keyboard row.
	/// </summary>
	public override void Reset() {
		if ((bool)MusicManager.instance) {
			MusicManager.instance.SwitchLevelMusic(_MenuMusicEventFMOD, 0f);
		}
		if (LoadRequiredAssets.HasLoaded()) {
			ShowSliderPrompts();
		}
		_resolutionDialogYes.Relocalize();
		_resolutionDialogNo.Relocalize();
		UI_InputSelectable rumbleSelectable = _rumbleOption.GetComponent<UI_InputSelectable>();
		UI_InputSelectable creditsSelectable = _creditsOption.GetComponent<UI_InputSelectable>();
		UI_InputSelectable backSelectable = _backOption.GetComponent<UI_InputSelectable>();
		UI_InputSelectable resolutionSelectable = _resolutionOption.GetComponent<UI_InputSelectable>();
		UI_InputSelectable keyboardSelectable = _keyboardOption.GetComponent<UI_InputSelectable>();
		rumbleSelectable.Navigation.Down = resolutionSelectable;
		creditsSelectable.Navigation.Up = keyboardSelectable;
		backSelectable.Navigation.Up = keyboardSelectable;
		SetPCOnlyGameObject(true);
	}

	/// <summary>
	/// OnEnable runs before Start on first activation, so it reads GlobalSettings.instance directly
	/// rather than the cached _globalSettings. Each time the screen is enabled, the sliders and
	/// _volumes are refreshed from the stored volumes.
	/// </summary>
	protected override void OnEnable() {
		base.OnEnable();
		for (int i = 0; i < _audioSliders.Length; i++) {
			_audioSliders[i].SetSliderValue(GlobalSettings.instance.GetVolumesAsArray()[i]);
			_volumes[i] = GlobalSettings.instance.GetVolumesAsArray()[i];
		}
		// Subscribed here and removed in OnDisable, so release previews only fire while the screen
		// is active.
		_inputSystem.OnPlayerHorizontalReleased += OnPlayerHorizontalReleased;
	}

	protected override void OnDisable() {
		base.OnDisable();
		_inputSystem.OnPlayerHorizontalReleased -= OnPlayerHorizontalReleased;
	}

	/// <summary>
	/// The instance must be cached before InitSettings, because InitSettings reads every stored
	/// option from it.
	/// </summary>
	protected override void Start() {
		base.Start();
		_globalSettings = GlobalSettings.instance;
		InitSettings();
		for (int i = 0; i < _audioSliders.Length; i++) {
			_audioSliders[i].SetSliderValue(_volumes[i]);
		}
	}

	/// <summary>
	/// Slider rows show a single stick prompt, while the credits, keyboard and back rows show
	/// accept plus select.
	/// </summary>
	private void ShowSliderPrompts() => _buttonPrompt.Show(_promptText, new ButtonPrompt(PromptType.LStick, Singleton<Localizer>.instance.GetTranslatedKey("LBL_EDIT_OR_SELECT", FontType.KOMTITA, ref _promptText)));

	private void ShowKeyboardPrompts() => _buttonPrompt.Show(_promptText, new ButtonPrompt(PromptType.Accept, Singleton<Localizer>.instance.GetTranslatedKey("LBL_VIEW_KEYBOARD", FontType.KOMTITA, ref _promptText)), new ButtonPrompt(PromptType.LStick, Singleton<Localizer>.instance.GetTranslatedKey("LBL_SELECT", FontType.KOMTITA, ref _promptText)));

	private void ShowCreditsPrompts() => _buttonPrompt.Show(_promptText, new ButtonPrompt(PromptType.Accept, Singleton<Localizer>.instance.GetTranslatedKey("LBL_VIEW_CREDITS", FontType.KOMTITA, ref _promptText)), new ButtonPrompt(PromptType.LStick, Singleton<Localizer>.instance.GetTranslatedKey("LBL_SELECT", FontType.KOMTITA, ref _promptText)));

	private void ShowConfirmPrompt() => _buttonPrompt.Show(_promptText, new ButtonPrompt(PromptType.Accept, Singleton<Localizer>.instance.GetTranslatedKey("LBL_CONFIRM", FontType.KOMTITA, ref _promptText)), new ButtonPrompt(PromptType.LStick, Singleton<Localizer>.instance.GetTranslatedKey("LBL_SELECT", FontType.KOMTITA, ref _promptText)));

	/// <summary>
	/// Opens the screen named "Keyboard" and moves the player's selection to that screen's start
	/// selectable.
	/// </summary>
	public void OnPressKeyboard(int _player) {
		string screenName = "Keyboard";
		_screenManager.GotoScreen(screenName, -1f);
		_inputSystem.SetPlayerSelectable(_player, _screenManager.GetNextScreen(screenName).StartSelectable, true);
	}
}
public class UI_ScreenStart : UI_MenuScreen {
	[SerializeField]
	private ButtonPromptText _buttonPrompt;

	[SerializeField]
	private TextMeshProUGUI _startText;

	[BoxGroup("Title FX")]
	[SerializeField]
	private GameObject _titleFX;

	[BoxGroup("Title FX")]
	[SerializeField]
	private GameObject _titleFX_JP;

	[BoxGroup("PC / Non-PC")]
	[SerializeField]
	private GameObject _pcOnly;

	[BoxGroup("PC / Non-PC")]
	[SerializeField]
	private GameObject _nonPCOnly;

	[BoxGroup("PC / Non-PC")]
	[SerializeField]
	private UI_InputSelectable _pcStart;

	private int _musicTimer;

	private bool _pcQuitSelected;

	private bool _japaneseBuild;

	private bool _avoidDoubleCall;

	[SerializeField]
	[FMODUnity.EventRef]
	private string _MenuMusicEventFMOD = "event:/Music/menu01";

	public bool SkipResetMusic {
		get;
		set;
	}

	/// <summary>
	/// Input is ignored while the screen transition is fading or while the intro screen is current.
	/// </summary>
	private bool _CanDoInput => !_inputSystem.ScreenManager.Transitioner.Fading && !(_inputSystem.ScreenManager.CurrentScreen is UI_ScreenIntro);

	private void Awake() {
	}

	public void OnPressStart(int _player) {
		_screenManager.GotoScreen(_nextScreen, -1f);
		_inputSystem.SetPlayerSelectable(_player, _screenManager.GetNextScreen(_nextScreen).StartSelectable, true);
		_inputSystem.PlayOneShot(_inputSystem.SFXConfirm, true);
	}

	private void OnMusicEnded() {
		(_screenManager.GetNextScreen("Intro") as UI_ScreenIntro).SkipAllMovies = true;
		_screenManager.GotoScreen("Intro", -1f);
	}

	protected override void OnPlayerMovedDoubleCheck(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove) {
		if (_CanDoInput) {
			base.OnPlayerMovedDoubleCheck(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);
		}
	}

	/// <summary>
	/// Accept quits the application when the quit entry is hovered, and otherwise behaves like
	/// pressing start.
	/// </summary>
	protected override void OnPlayerSelected(int _player, UI_InputSelectable _selectable, ref bool _makeSound) {
		if (_CanDoInput) {
			if (_pcQuitSelected) {
				_inputSystem.PlayOneShot(_inputSystem.SFXReturn, true);
				Application.Quit();
			} else {
				OnPressStart(_player);
			}
		}
	}

	protected void OnPlayerHitStart(int _player, ref bool _makeSound) {
		if (_CanDoInput) {
			OnPressStart(_player);
		}
	}

	protected override void OnPlayerXPress(int _player, UI_InputSelectable _selectable, ref bool _makeSound) {
	}

	/// <summary>
	/// Counts consecutive frames with no music playing and resets the count on any frame where
	/// music plays. After 25 such frames it goes to the intro with all movies skipped.
	/// </summary>
	protected void Update() {
		if (!MusicManager.instance.IsPlaying) {
			_musicTimer++;
			print(_musicTimer);
			if (_musicTimer >= 25) {
				OnMusicEnded();
			}
		} else {
			_musicTimer = 0;
		}
	}

	/// <summary>
	/// Resets the screen state. It formats the localized start label with the platform's start
	/// button key and switches to menu music unless the current song name contains "vocals",
	/// ignoring case. It then shows PC objects, hides non-PC ones, and puts player 0 on the start
	/// selectable.
	/// </summary>
	public override void Reset() {
		_musicTimer = 0;
		ShowTitleVfx();
		_startText.spriteAsset = _buttonPrompt.GetPlatformSpriteAsset();
		if (LoadRequiredAssets.HasLoaded()) {
			_startText.text = string.Format(Singleton<Localizer>.instance.GetTranslatedKey("LBL_PRESS_TO_START", FontType.KOMTXTB, ref _startText), _buttonPrompt.GetPromptKey(PromptType.Start));
		}
		if (!MusicManager.instance.SongName.ToLower().Contains("vocals")) {
			print("Switch music?");
			MusicManager.instance.SwitchLevelMusic(_MenuMusicEventFMOD, 0.25f);
		}
		_pcQuitSelected = false;
		_pcOnly.SetActive(true);
		_nonPCOnly.SetActive(false);
		_inputSystem.SetPlayerSelectable(0, _startSelectable, true);
	}

	/// <summary>
	/// Pointer hover sets which entry accept acts on: start here, and quit in HoverQuit.
	/// </summary>
	public void HoverStart() => _pcQuitSelected = false;

	public void HoverQuit() => _pcQuitSelected = true;

	protected override void OnEnable() {
		base.OnEnable();
		_inputSystem.OnPlayerHitStart += OnPlayerHitStart;
	}

	protected override void OnDisable() {
		base.OnDisable();
		_inputSystem.OnPlayerHitStart -= OnPlayerHitStart;
		DisableTitleVfx();
	}

	/// <summary>
	/// Shows the Japanese title effect when the build flag is set, and the default effect
	/// otherwise.
	/// </summary>
	private void ShowTitleVfx() {
		if (_japaneseBuild) {
			_titleFX_JP.SetActive(true);
		} else {
			_titleFX.SetActive(true);
		}
	}

	/// <summary>
	/// Null checks let this run from OnDisable even after the effect objects are gone.
	/// </summary>
	private void DisableTitleVfx() {
		if (_japaneseBuild && (bool)_titleFX_JP) {
			_titleFX_JP.SetActive(false);
		} else if ((bool)_titleFX) {
			_titleFX.SetActive(false);
		}
	}
}
public class UI_Watermark : Singleton<UI_Watermark> {
	[SerializeField]
	private bool _confidentiality;

	[SerializeField]
	private Text _text;

	private DateTime _dateTime;

	private string _revisionNumber;

	private string FilePath => Path.Combine(Application.streamingAssetsPath, "RevisionInfo.txt");

	private void Awake() {
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Editor button: fills the text from the revision file, and hides the watermark object when
	/// the file is missing or unreadable.
	/// </summary>
	[Button]
	private void ReadRevisionInfo() {
		if (ReadFile()) {
			SetText();
		} else {
			base.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Expects a date on the first line and a revision on the second. DateTime.Parse throws on an
	/// empty file or an unparsable first line. A missing second line leaves _revisionNumber null.
	/// </summary>
	private bool ReadFile() {
		if (!File.Exists(FilePath)) {
			return false;
		}
		FileStream stream = File.Open(FilePath, FileMode.Open, FileAccess.Read);
		if (!stream.CanRead) {
			return false;
		}
		StreamReader streamReader = new StreamReader(stream);
		string dateLine = streamReader.ReadLine();
		_revisionNumber = streamReader.ReadLine();
		streamReader.Close();
		_dateTime = DateTime.Parse(dateLine);
		return true;
	}

	/// <summary>
	/// Confidential builds show the revision and an evaluation notice. Other builds show the date
	/// as month/day/year with 12-hour time and AM/PM, followed by the build number.
	/// </summary>
	private void SetText() {
		if (_confidentiality) {
			_text.text = $"Confidential Build - [{_revisionNumber}]\nFor evaluation purposes only";
		} else {
			_text.text = $"{_dateTime:MM/dd/yyyy hh:mm tt}\nBuild Number: {_revisionNumber}";
		}
	}

	/// <summary>
	/// Editor button that writes the two-line layout ReadFile reads: the current time, then a
	/// revision line.
	/// </summary>
	[Button]
	private void OutputRevisionText() {
		FileStream stream = File.Open(FilePath, FileMode.OpenOrCreate, FileAccess.Write);
		StreamWriter streamWriter = new StreamWriter(stream);
		streamWriter.WriteLine(DateTime.Now);
		streamWriter.WriteLine("1234567");
		streamWriter.Close();
	}

	/// <summary>
	/// Keeps the text's enabled state in step with the GameplayTweaks flag, writing only when the
	/// state differs.
	/// </summary>
	private void Update() {
		if (_text.enabled && Singleton<GameplayTweaks>.instance.DisableWatermark) {
			_text.enabled = false;
		} else if (!_text.enabled && !Singleton<GameplayTweaks>.instance.DisableWatermark) {
			_text.enabled = true;
		}
	}
}
public class TEMPItemAdder : MonoBehaviour {
	public PlayerInventory PlayerInv;

	public Data_InventoryItem Item;

	/// <summary>
	/// Adds the item only when the inventory reports room for it.
	/// </summary>
	public void AddItem() {
		if (PlayerInv.CheckCanAddItem(Item)) {
			PlayerInv.AddItem(Item, true);
		}
	}
}
/// <summary>
/// Base for selectable display entries, exposing the selectable, background and unlock graphic to
/// subclasses and callers. OnHover and OnUnhover are empty virtual hooks for subclasses.
/// </summary>
public class UI_BaseDisplayItem : MonoBehaviour {
	[Header("Base Display Item")]
	[SerializeField]
	protected UI_InputSelectable _inputSelectable;

	[SerializeField]
	protected Image _backgroundImage;

	[SerializeField]
	protected Graphic _unlockGraphic;

	protected bool _unlocked;

	public UI_InputSelectable InputSelectable => _inputSelectable;

	public Image BackgroundImage => _backgroundImage;

	public Graphic UnlockGraphic => _unlockGraphic;

	public bool Unlocked => _unlocked;

	public virtual void OnHover() {
	}

	public virtual void OnUnhover() {
	}

	public void ToggleUnlockGraphic(bool _enabled) {
		_unlockGraphic.enabled = _enabled;
	}

	public void SetBackgroundImage(Sprite _newBackground) {
		_backgroundImage.sprite = _newBackground;
	}
}
