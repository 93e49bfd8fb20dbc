/*
 * On/off rumble setting that also localizes its own label. Each time the object is enabled,
 * LocalizeStaticTexts writes the LBL_RUMBLE translation into the label. Init and
 * ChangeRumbleOption set the state; when rumble is on the on text turns white and the off text
 * black, and the reverse when it is off.
 */
using UnityEngine;
using TMPro;
using NaughtyAttributes;

public class UI_SettingsRumble : UI_SettingsSelector, ILocalizeable
{
    [BoxGroup("FF On/Off References")]
    [SerializeField] private TextMeshProUGUI _onText;
    [BoxGroup("FF On/Off References")]
    [SerializeField] private TextMeshProUGUI _offText;
    [SerializeField] private LocalizationStaticLiveText _rumbleText;

    private bool _rumbleOn;

    public bool RumbleOn { get { return _rumbleOn; } }

    public System.Action OnSettingChanged;

    public GameObject GameObject { get { return gameObject; } }

    public void LocalizeStaticTexts()
    {
        string _rumbleKey = "LBL_RUMBLE";
        _rumbleText.TextField.text = Singleton<Localizer>.instance.GetTranslatedKey(_rumbleKey, _rumbleText.Font, ref _rumbleText.TextField);
    }

    public void Init(bool _ffOn)
    {
        _rumbleOn = _ffOn;
        ToggleSubtitleOptions();
    }

    public bool ChangeRumbleOption(Vector2 _dir)
    {
        bool _prevSetting = _rumbleOn;
        int _value = 0;
        if (_dir == Vector2.left)
            _value = -1;
        else if (_dir == Vector2.right)
            _value = 1;
        // Left turns rumble on and right turns it off; other directions, including diagonals,
        // leave it unchanged, and OnSettingChanged fires only after a real flip.
        if ((_value == -1 && !_rumbleOn) || (_value == 1 && _rumbleOn))
            _rumbleOn = !_rumbleOn;
        ToggleSubtitleOptions();

        bool _didChange = (_prevSetting != _rumbleOn);
        if (_didChange)
        {
            OnSettingChanged();
        }
        return _didChange;
    }

    protected void ToggleSubtitleOptions()
    {
        _onText.color = _rumbleOn ? Color.white : Color.black;
        _offText.color = _rumbleOn ? Color.black : Color.white;
    }
    protected void OnEnable()
    {
        LocalizeStaticTexts();
    }
}
