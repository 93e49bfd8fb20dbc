/*
 * Settings row backed by a UI Slider that can play an FMOD sample event to preview the current
 * value. The event instance is created lazily on first need and placed at the origin, and its
 * volume follows the slider value. It is released on disable, so the next use creates a new
 * instance.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using FMOD.Studio;
using NaughtyAttributes;

public class UI_SettingsSlider : UI_SettingsSelector
{
    [SerializeField] protected Slider _slider;

    [BoxGroup("Sample SFX")]
    [FMODUnity.EventRef]
    [SerializeField] protected string _sampleAudioEvent;
    protected bool _hasSampleAudio = false;
    protected FMOD.Studio.EventInstance _sampleAudio;

    public virtual void SetSliderValue(float _value)
    {
        _slider.value = _value;
        if (!string.IsNullOrEmpty(_sampleAudioEvent))
        {
            CreateSampleAudioEventIfNeeded();
            _sampleAudio.setVolume(_value);
        }
    }

    public void SoundTest()
    {
        if (!string.IsNullOrEmpty(_sampleAudioEvent))
        {
            CreateSampleAudioEventIfNeeded();
            PLAYBACK_STATE _playbackState;
            _sampleAudio.getPlaybackState(out _playbackState);
            // Starts only when not already playing, so repeated slider nudges don't restart the
            // sample.
            if (_playbackState != FMOD.Studio.PLAYBACK_STATE.PLAYING)
            {
                _sampleAudio.start();
            }
        }
    }

    protected void CreateSampleAudioEventIfNeeded()
    {
        if (!_hasSampleAudio)
        {
            _sampleAudio = RuntimeManager.CreateInstance(RuntimeManager.PathToGUID(_sampleAudioEvent));
            _sampleAudio.set3DAttributes(RuntimeUtils.To3DAttributes(Vector3.zero));
            // The flag, not the instance, tracks creation; clearing it in OnDisable makes the next
            // call create a new instance.
            _hasSampleAudio = true;
        }
    }

    protected void OnDisable()
    {
        if (_hasSampleAudio)
        {
            _sampleAudio.release();
            _hasSampleAudio = false;
        }
    }
}
