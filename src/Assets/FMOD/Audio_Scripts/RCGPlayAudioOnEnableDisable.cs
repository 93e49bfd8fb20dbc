/*
 * Plays an FMOD event when this component is enabled or disabled, depending on the inspector play
 * mode, and pauses that event while Unity's time scale is zero. OnEnable starts a coroutine that
 * waits until the FMOD runtime has initialized. If the coroutine had to wait, it starts the
 * enable-mode sound itself, because the check in OnEnable ran before the flag was set. OnDisable
 * either plays a one-shot sound or fades out the held instance, and OnDestroy can optionally stop
 * it and clear its handle.
 */
using UnityEngine;
using System.Collections;
using FMOD.Studio;
using FMODUnity;

public class RCGPlayAudioOnEnableDisable : MonoBehaviour
{
    public enum PlayMode
    {
        OnDisableOneTime,
        OnEnableOneTime,
        NoAutoPlay,
        OnEnableUntilDisable
    }

    public PlayMode _PlayMode;
    public bool _StopOnDestroy;

    [EventRef]
    [SerializeField]
    protected string _soundToPlay;
    FMOD.Studio.EventInstance _eventInstance;

    bool _initialized = false;

    IEnumerator InitializeOnManagerLoaded()
    {
        bool waited = false;
        while (!FMODUnity.RuntimeManager.IsInitialized)
        {
            waited = true;
            yield return null;
        }
        _initialized = true;

        // Without a wait, StartCoroutine runs to completion synchronously and sets _initialized
        // before OnEnable checks it, so OnEnable starts the sound; this guard keeps it from being
        // started twice.
        if (waited &&
            (_PlayMode == PlayMode.OnEnableOneTime ||
             _PlayMode == PlayMode.OnEnableUntilDisable))
        {
            _eventInstance = RCGAudio.instance.CreateEventInstance(_soundToPlay);
            _eventInstance.start();
        }
    }

    void OnEnable()
    {
        StartCoroutine(InitializeOnManagerLoaded());

        if (_initialized)
        {
            if (_PlayMode == PlayMode.OnEnableOneTime ||
                _PlayMode == PlayMode.OnEnableUntilDisable)
            {
                _eventInstance = RCGAudio.instance.CreateEventInstance(_soundToPlay);
                _eventInstance.start();
            }
        }
    }

    void OnDisable()
    {
        if (_initialized)
        {
            // A disable-mode sound gets a fresh instance and is not stopped here, so it plays past
            // the disable.
            if (_PlayMode == PlayMode.OnDisableOneTime)
            {
                _eventInstance = RCGAudio.instance.CreateEventInstance(_soundToPlay);
                _eventInstance.start();
            }
            else if (_PlayMode == PlayMode.OnEnableUntilDisable &&
                     _eventInstance.hasHandle())
            {
                _eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }
    }

    void Update()
    {
        // Only the latest instance is paused or resumed here, and the paused state is read first
        // so that setPaused is called only on a change.
        if(Time.timeScale == 0)
        {
            bool isPased = false;
            _eventInstance.getPaused(out isPased);

            if(!isPased)
            {
                _eventInstance.setPaused(true);
            }
        }
        else
        {
            bool isPased = false;
            _eventInstance.getPaused(out isPased);

            if (isPased)
            {
                _eventInstance.setPaused(false);
            }
        }
    }

    void OnDestroy()
    {
        if (_StopOnDestroy &&
            _eventInstance.hasHandle())
        {
            _eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _eventInstance.clearHandle();
        }
    }
}
