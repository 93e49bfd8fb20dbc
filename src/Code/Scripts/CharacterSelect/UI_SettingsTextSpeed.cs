using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using NaughtyAttributes;
using FMODUnity;
using Rewired;
using UnityEngine.SceneManagement;
using Rewired.Platforms.WindowsUWP;

public class UI_SettingsTextSpeed : UI_SettingsSlider
{
    #region Types

    public enum TextSpeedValues
    {
        Slow = 1,
        Medium = 2,
        Fast = 3
    }

    #endregion //Types

    #region Variables

    public Action OnSettingChanged;

    private TextSpeedValues _textSpeed = TextSpeedValues.Medium;

    #endregion //Variables

    #region Properties

    public TextSpeedValues TextSpeed { get { return _textSpeed; } }

    #endregion //Properties
    #region Functions

    public void Init(TextSpeedValues _speed)
    {
        _textSpeed = _speed;
        _slider.value = (int)_speed;
    }

    public override void SetSliderValue(float _value)
    {
        _slider.value = _value;

        if (!string.IsNullOrEmpty(_sampleAudioEvent))
        {
            CreateSampleAudioEventIfNeeded();
            _sampleAudio.setVolume(1f);
        }

        _textSpeed = (TextSpeedValues)(int)_value;

        OnSettingChanged();
    }

    protected void Awake()
    {
        _slider.minValue = (int)TextSpeedValues.Slow;
        _slider.maxValue = (int)TextSpeedValues.Fast;
    }

    #endregion //Functions
}
