/*
 * Settings row for an on/off rumble choice. It shows one of two objects for the current state and,
 * each time it is enabled, localizes both its normal and selected labels from LBL_RUMBLE.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using TMPro;

public class UI_MainSettingsRumble : UI_MainSettingsSelector, ILocalizeable
{
    [BoxGroup("Subtitle On/Off References"), SerializeField]
    private GameObject _rumbleObjOn = null;
    [BoxGroup("Subtitle On/Off References"), SerializeField]
    private GameObject _rumbleObjOff = null;
    [SerializeField]
    private LocalizationStaticLiveText _rumbleText = new LocalizationStaticLiveText();
    [SerializeField]
    private LocalizationStaticLiveText _rumbleTextSelected = new LocalizationStaticLiveText();

    private bool _rumbleOn = true;
    public bool RumbleOn { get { return _rumbleOn; } }

    public System.Action OnSettingChanged;
    public GameObject GameObject
    {
        get { return gameObject; }
    }

    public void LocalizeStaticTexts()
    {
        string topLevelKey = "LBL_RUMBLE";
        _rumbleText.TextField.text = Localizer.instance.GetTranslatedKey(topLevelKey, _rumbleText.Font, ref _rumbleText.TextField);
        _rumbleTextSelected.TextField.text = Localizer.instance.GetTranslatedKey(topLevelKey, _rumbleTextSelected.Font, ref _rumbleTextSelected.TextField);
    }

    /// <summary>
    /// Takes the starting rumble state from the argument and shows the matching object.
    /// </summary>
    public void Init(bool _subtitlesOn)
    {
        _rumbleOn = _subtitlesOn;
        ToggleSubtitleOptions();
    }

    /// <summary>
    /// Left turns rumble on and right turns it off: left acts only when rumble is off, and right
    /// only when it is on, so repeating a direction does nothing. OnSettingChanged fires only on an
    /// actual change, and the return value reports the same.
    /// </summary>
    public bool ChangeRumbleOption(Vector2 _dir)
    {
        bool lastRumbleOn = _rumbleOn;

        int dir = 0;
        if (_dir == Vector2.left)
        {
            dir = -1;
        }
        else if (_dir == Vector2.right)
        {
            dir = 1;
        }

        if ((dir == -1 && _rumbleOn == false) ||
            (dir == 1 && _rumbleOn == true))
        {
            _rumbleOn = !_rumbleOn;
        }

        ToggleSubtitleOptions();

        bool changed = (lastRumbleOn != _rumbleOn);
        if (changed)
        {
            OnSettingChanged();
        }

        return changed;
    }

    protected void ToggleSubtitleOptions()
    {
        _rumbleObjOn.SetActive(_rumbleOn);
        _rumbleObjOff.SetActive(!_rumbleOn);
    }

    protected void OnEnable()
    {
        LocalizeStaticTexts();
    }
}
