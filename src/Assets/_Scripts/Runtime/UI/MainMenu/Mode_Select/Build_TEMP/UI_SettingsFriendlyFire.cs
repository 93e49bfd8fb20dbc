/*
 * Shows an on/off friendly fire setting as two texts, the active one white and the other black.
 * ChangeFriendlyFireOption turns the setting on with left and off with right, ignores any other
 * direction, and invokes OnSettingChanged only when the value actually flips.
 */
using UnityEngine;
using TMPro;
using NaughtyAttributes;

public class UI_SettingsFriendlyFire : UI_SettingsSelector
{
    [BoxGroup("FF On/Off References")]
    [SerializeField] private TextMeshProUGUI _onText;
    [BoxGroup("FF On/Off References")]
    [SerializeField] private TextMeshProUGUI _offText;

    private bool _friendlyFire;

    public bool FriendlyFire { get { return _friendlyFire; } }

    public System.Action OnSettingChanged;

    public void Init(bool _ffOn)
    {
        _friendlyFire = _ffOn;
        ToggleSubtitleOptions();
    }

    public bool ChangeFriendlyFireOption(Vector2 _dir)
    {
        bool _prevSetting = _friendlyFire;
        int _value = 0;
        // Directions are compared exactly, so only the unit left and right vectors count.
        if (_dir == Vector2.left)
            _value = -1;
        else if (_dir == Vector2.right)
            _value = 1;
        // Left while off switches on and right while on switches off; a press toward the current
        // state does nothing.
        if ((_value == -1 && !_friendlyFire) || (_value == 1 && _friendlyFire))
            _friendlyFire = !_friendlyFire;
        ToggleSubtitleOptions();

        bool _didChange = (_prevSetting != _friendlyFire);
        if (_didChange)
        {
            OnSettingChanged();
        }
        return _didChange;
    }

    protected void ToggleSubtitleOptions()
    {
        _onText.color = _friendlyFire ? Color.white : Color.black;
        _offText.color = _friendlyFire ? Color.black : Color.white;
    }
}
