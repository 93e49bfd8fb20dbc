/*
 * Text speed setting on a slider limited to 1 through 3, whose value is truncated to an int and
 * cast to TextSpeedValues; for example, 2.7 would become 2.
 */
using System;
using UnityEngine;

public class UI_MainSettingsTextSpeed : UI_MainSettingsSlider
{
    public Action OnSettingChanged;

    private UI_SettingsTextSpeed.TextSpeedValues _textSpeed = UI_SettingsTextSpeed.TextSpeedValues.Medium;
    public UI_SettingsTextSpeed.TextSpeedValues TextSpeed { get { return _textSpeed; } }

    public void Init(UI_SettingsTextSpeed.TextSpeedValues _speed)
    {
        _textSpeed = _speed;
        // Sets the slider directly and raises no OnSettingChanged.
        _slider.value = (int)_speed;
    }

    public override void SetSliderValue(float _value)
    {
        _slider.value = _value;

        if (!string.IsNullOrEmpty(_sampleAudioEvent))
        {
            CreateSampleAudioEventIfNeeded();
            // Sample volume is held at full instead of following the slider value.
            _sampleAudio.setVolume(1f);
        }
        //always update speed
        _textSpeed = (UI_SettingsTextSpeed.TextSpeedValues)(int)_value;
        // Unlike the other selectors, this fires on every set, even when the speed is unchanged.
        OnSettingChanged();
    }

    protected void Awake()
    {
        _slider.minValue = 1;
        _slider.maxValue = 3;
    }
}
