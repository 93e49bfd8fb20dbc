/*
 * Owns the single FMOD music instance that persists across scenes and handles moving from one
 * track to the next. SwitchLevelMusic stops the current instance and keeps it as the previous one,
 * then creates a new one from the path. It either starts the new instance at once or, when a delay
 * is given and the old track is still audible, sets isFading so that Update counts the delay down
 * before releasing the old instance and starting the new one. The first MusicManager becomes a
 * persistent singleton and loads the music bank once RCGAudio has initialized. Volume goes through
 * RCGAudio's music bus.
 */
using System.Collections;
using UnityEngine;

public class MusicManager : MonoBehaviour, IAssetable
{
    private FMOD.Studio.EventInstance m_currentMusicEvent;
    private FMOD.Studio.EventInstance m_previousMusicEvent;
    private string m_currentStringEvent;

    public static MusicManager instance { get; private set; }

    private float m_transitionDelay;
    private float m_transitionTimer;
    private const string kMusicBank = "music";

    public bool isFading { get; private set; }

    public bool IsPlaying
    {
        get
        {
            FMOD.Studio.PLAYBACK_STATE pState;
            m_currentMusicEvent.getPlaybackState(out pState);
            return pState == FMOD.Studio.PLAYBACK_STATE.PLAYING;
        }
    }

    public string SongName
    {
        get
        {
            // Returns the last '/'-separated segment of the path last passed to SwitchLevelMusic;
            // for "event:/Music/Level1" it returns "Level1".
            string[] wordSplit = m_currentStringEvent.Split('/'); 
            return wordSplit[wordSplit.Length - 1];
        }
    }

    public void Mute(bool _mute)
    {
        // The pre-mute volume is captured only when the marker is -1, so repeated Mute(true) calls
        // keep the original level; Mute(false) restores that level and resets the marker.
        if(_preMuteVolume == -1f)
        {
            _preMuteVolume = GlobalSettings.instance.Volumes.Music;
        }

        _muted = _mute;
        SetVolume(_mute ? 0f : _preMuteVolume);

        if (!_mute)
        {
            _preMuteVolume = -1f;
        }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

    private void Start()
    {
        StartCoroutine(LoadMusicBank());
    }

    private void OnDestroy()
    {
        m_currentMusicEvent.release();
        m_previousMusicEvent.release();
    }

    bool _muted = false;
    private float _preMuteVolume = -1f;
    private void Update()
    {
        // Zero volume is reapplied every frame while muted, so any other SetVolume call, such as
        // OnUnpause, is overridden by the next frame.
        if (_muted)
        {
            SetVolume(0.0f);
        }

        if (!isFading)
        {
            return;
        }

        // Example: with a delay of 2 at about 60 frames per second, roughly 120 frames of
        // deltaTime accumulate before the old instance is released and the new one started.
        if (m_transitionTimer >= m_transitionDelay)
        {
            isFading = false;
            m_previousMusicEvent.release();

            if(!m_currentStringEvent.Contains("null"))
            {
                m_currentMusicEvent.start();
            }
        }
        else
        {
            m_transitionTimer += Time.deltaTime;
        }
    }

    private IEnumerator LoadMusicBank()
    {
        while (RCGAudio.instance == null || !RCGAudio.instance.initialized)
        {
            yield return null;
        }

        RCGAudio.instance.LoadAudioBank(kMusicBank);
    }

    public FMOD.Studio.EventInstance GetCurrentMusicEvent()
    {
        return m_currentMusicEvent;
    }

    public void SwitchLevelMusic(string musicEventPath, float delay = 0)
    {
        m_currentStringEvent = musicEventPath; 


        // No current song yet (an empty handle): nothing to compare, play the new one.
        m_currentMusicEvent.getDescription(out FMOD.Studio.EventDescription eDesc);
        if ( eDesc.getPath(out string path) != FMOD.RESULT.OK)
        {
            Debug.Log("Music fail" + musicEventPath);
        }

        m_currentMusicEvent.getPlaybackState(out var state);
        // Asking for the track that is already playing does nothing, so it is not restarted; a
        // stopped or paused instance of the same path is replaced.
        if (musicEventPath == path && state == FMOD.Studio.PLAYBACK_STATE.PLAYING)
        {
            return;
        }

        if (delay <= 0.0f)
        {
            // stop immediately 
            m_currentMusicEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        else
        {
            // let released fade out naturally 
            m_currentMusicEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        // The old handle is kept so it can be released now or after the fade delay.
        m_previousMusicEvent = m_currentMusicEvent;

        if(!m_currentStringEvent.Contains("null"))
        {
            m_currentMusicEvent = RCGAudio.instance.CreateEventInstance(musicEventPath);
        }

        if (delay <= 0.0f)
        {
            m_previousMusicEvent.release();
            if(!m_currentStringEvent.Contains("null"))
            {
                m_currentMusicEvent.start();
            }
        }
        else
        {
            m_previousMusicEvent.getPlaybackState(out var result);

            // Only an instance that is still playing or fading out needs the timed handover; a
            // stopped one is released and the new one started at once.
            if (result == FMOD.Studio.PLAYBACK_STATE.PLAYING ||
                result == FMOD.Studio.PLAYBACK_STATE.STOPPING)
            {
                isFading = true;
                this.m_transitionDelay = delay;
                this.m_transitionTimer = 0.0f;
            }
            else // stopped 
            {
                m_previousMusicEvent.release();
                if(!m_currentStringEvent.Contains("null"))
                {
                    m_currentMusicEvent.start();
                }
            }
        }
    }

    /// <summary>
    /// Stops but does not release the instance and keeps the stored path, so PlayLastMusic can
    /// rebuild the same track later.
    /// </summary>
    public void StopLevelMusic(float delay = 0.0f)
    {
        if (delay <= 0.0f)
        {
            // stop immediately 
            m_currentMusicEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        else
        {
            // let released fade out naturally 
            m_currentMusicEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    public void PlayLastMusic(float delay = 0.0f)
    {
        SwitchLevelMusic(m_currentStringEvent, delay);
    }

    public void SetVolume(float value)
    {
        RCGAudio.instance.SetMusicBusVolume(value);
    }

    public float GetVolume()
    {
        float value = 1.0f;
        float finalValue = 1.0f;
        m_currentMusicEvent.getVolume(out value, out finalValue);
        return value;
    }
    
    #region Global Loudness Feature Functions
    public void OnPause()
    {
        // While paused, the music bus drops to 30 percent of the configured music volume; for
        // example, 0.8 becomes 0.24.
        SetVolume(GlobalSettings.instance.Volumes.Music * 0.3f);
    }

    public void OnUnpause()
    {
        SetVolume(GlobalSettings.instance.Volumes.Music);
    }
    #endregion

    public int GetTimelinePosition()
    {
        m_currentMusicEvent.getTimelinePosition(out int position);
        return position;
    }

    public int GetLength()
    {
        m_currentMusicEvent.getDescription(out FMOD.Studio.EventDescription Desc);
        int length = 1;
        Desc.getLength(out length);
        return length;
    }

    /// <summary>
    /// Forgets the stored path and releases the current instance handle.
    /// </summary>
    public void ClearCurrentEvent()
    {
        m_currentStringEvent = string.Empty;
        m_currentMusicEvent.release();
    }
}
