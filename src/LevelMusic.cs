/*
 * Chooses between a default and an alternate FMOD music event for a level and passes it to
 * MusicManager. The alternate is used once EventManager reports that RCGEvent_ToUseOtherSFX has
 * fired at least once. Unless IsDelayed is set, Awake starts a coroutine that waits for RCGAudio
 * initialization and for MusicManager before switching. With IsDelayed set, a caller must invoke
 * PlayMusic. If StopOnSceneUnLoad is set, OnDestroy stops the level music, but only while both
 * audio singletons exist.
 */
using System.Collections;
using UnityEngine;

public class LevelMusic : MonoBehaviour
{
    [SerializeField]
    [FMODUnity.EventRef]
    private string m_levelMusicEventSFX = string.Empty;

    [SerializeField]
    [FMODUnity.EventRef]
    private string m_levelMusicEventSFX_WithRCGEventCalled = string.Empty;
    
    public bool IsDelayed;

    public bool StopOnSceneUnLoad;
    
    public RCG_Event RCGEvent_ToUseOtherSFX;

    float _switchDelayTimer;

    public void PlayMusic()
    {
        int EventTimesFired = EventManager.instance.GetEventTimesFired(RCGEvent_ToUseOtherSFX);
        if(EventTimesFired > 0)
        {
            MusicManager.instance.SwitchLevelMusic(m_levelMusicEventSFX_WithRCGEventCalled, 0.0f);
        }
        else
        {
            MusicManager.instance.SwitchLevelMusic(m_levelMusicEventSFX, 0.0f);
        }
    }

    private void Awake()
    {
        if (IsDelayed)
            return;

        StartCoroutine(LoadLevelMusic());
    }

    private void OnDestroy()
    {
        StopOnExit();
    }

    private IEnumerator LoadLevelMusic()
    {
        // Polls once per frame, so it does not matter which of the two singletons comes up first.
        while (RCGAudio.instance == null || !RCGAudio.instance.initialized)
        {
            yield return null;
        }

        while (MusicManager.instance == null)
        {
            yield return null;
        }

        string szMusicToPlay = string.Empty;
        int timesFired = EventManager.instance.GetEventTimesFired(RCGEvent_ToUseOtherSFX);
        if (timesFired > 0)
        {
            szMusicToPlay = m_levelMusicEventSFX_WithRCGEventCalled;
        }
        else
        {
            szMusicToPlay = m_levelMusicEventSFX;
        }

        // An empty chosen path stops the music instead of switching to a blank event.
        if (!string.IsNullOrEmpty(szMusicToPlay))
        {
            MusicManager.instance.SwitchLevelMusic(szMusicToPlay);
        }
        else
        {
            MusicManager.instance.StopLevelMusic();
        }
    }

    private void StopOnExit()
    {
        if (!StopOnSceneUnLoad)
            return;

        if (RCGAudio.instance == null || !RCGAudio.instance.initialized)
            return;

        if (MusicManager.instance == null)
            return;

        MusicManager.instance.StopLevelMusic();
    }
}
