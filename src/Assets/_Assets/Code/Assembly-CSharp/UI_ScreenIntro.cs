/*
 * Runs the intro sequence: a series of legal screens, then a list of cinematics, then a fade to
 * the next menu screen. Progress is kept in two indices, one per list, and OnItemChange is the
 * single step that picks what comes next from them. Legal screens advance through a loop of
 * animator triggers and black-fader callbacks: a delayed coroutine shows a screen and fades the
 * black cover out, the fade-out callback waits and fades it back in, and the fade-in callback
 * calls OnItemChange again. Videos chain through the player's completion event, and the Start
 * button can cut either stage short.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VALLARIA;

public class UI_ScreenIntro : UI_MenuScreen
{
    /// <summary>
    /// Static, so the language detection in CoWaitForStuff runs once per run of the program, not
    /// once per enable or per instance.
    /// </summary>
    private static bool AlreadyDoneDidThat = false;
    private const string MovieAudioBank = "movies"; 

    /// <summary>
    /// When set, the next OnItemChange jumps past every legal screen to the last clip, then clears
    /// itself; e.g. with 3 clips the index becomes 2, so only the third plays.
    /// </summary>
    public bool SkipAllMovies = false;

    [System.Serializable]
    public struct LegalScreenInformation
    {
        public RectTransform LegalScreenRoot;
        public float WaitToFadeOut;
    }

    [NaughtyAttributes.BoxGroup("Video Player References")]
    [SerializeField]
    protected CinematicManager.Cinematic[] _allVideoClips;
    [NaughtyAttributes.BoxGroup("Video Player References")]
    [SerializeField]
    protected Image _startFrame;
    [NaughtyAttributes.BoxGroup("Video Player References")]
    [SerializeField]
    protected quaveLia.MoviePlayer _videoPlayer;
    [NaughtyAttributes.BoxGroup("Video Player References")]
    [SerializeField]
    protected Camera _videoPlayerCamera;
    [NaughtyAttributes.BoxGroup("Video Player References")]
    [SerializeField]
    protected GameObject _SkipCanvas;
    [NaughtyAttributes.BoxGroup("Video Player References")]
    [SerializeField]
    protected bool _videoPlayerSkip;

    [NaughtyAttributes.BoxGroup("Legal Screen References")]
    [SerializeField]
    protected LegalScreenInformation[] _allLegalScreenRoots;
    [Range(0.000f, 1.0f)]
    [NaughtyAttributes.BoxGroup("Legal Screen References")]
    [SerializeField]
    protected float _legalWaitToShowNext = 0.033333334f;
    [NaughtyAttributes.BoxGroup("Legal Screen References")]
    [SerializeField]
    protected Image _fadeToBlackCover;
    [NaughtyAttributes.BoxGroup("Legal Screen References")]
    [SerializeField]
    protected Animator _legalScreenAnimator;

    [SerializeField]
    private TMPro.TextMeshProUGUI _legalText;

    [SerializeField]
    private string _legalTextIfEnglishBuild;

    [SerializeField]
    private string _legalTextIfAsianBuild;

    [SerializeField]
    private TMPro.TMP_FontAsset _legalTextFontTypeIfAsianBuild;

    /// <summary>
    /// Index of the next legal screen; ShowNextLegalScreen increments it after activating one, so
    /// while a screen is up this holds that screen's index plus one.
    /// </summary>
    protected int m_CurrentLegalScreenIndex = 0;

    protected int m_CurrentVideoIndex = 0;

    [NaughtyAttributes.BoxGroup("Music References")]
    [SerializeField]
    [FMODUnity.EventRef]
    protected string _IntroMusicEventFMOD = "event:/Music/intro_finalvocals";

    [NaughtyAttributes.BoxGroup("Other References")]
    [Range(0.001f, 5f)]
    [SerializeField]
    protected float _StartScreenFadeTime = 1.00f;
    [NaughtyAttributes.BoxGroup("Other References")]
    [SerializeField]
    protected bool _AllowOnePressStartSkip = false;
    [SerializeField]
    private UI_ScreenFileSelect _fileSelect;


    protected bool AreAllLegalScreensPlayed
    {
        get { return m_CurrentLegalScreenIndex >= _allLegalScreenRoots.Length; }
    }
    protected bool AreAllVideosPlayed
    {
        // _videoPlayerSkip makes the video stage count as finished, so OnItemChange goes from the
        // last legal screen straight to TransitionToNextScreen.
        get { return m_CurrentVideoIndex >= _allVideoClips.Length || _videoPlayerSkip; }
    }

    protected bool IsBlackCoverInvisible
    {
        // Alpha must be exactly zero, i.e. the cover has fully faded out and a legal screen is
        // fully visible.
        get { return (_fadeToBlackCover.GetComponent<Image>().color.a == 0); }
    }

	public void OnFadeInBlackBG()
	{
        // Animator triggers stay set until consumed, so the opposite trigger is reset to keep a
        // stale Fade_Out from firing after this fade-in.
        _legalScreenAnimator.SetTrigger("Fade_In");
        _legalScreenAnimator.ResetTrigger("Fade_Out");
    }

    public void OnItemChange()
    {
        // No-argument form of OnItemChange(bool), passing false so the next screen's music is not
        // marked as skipped.
        OnItemChange(false);
    }

	public void OnItemChange(bool _skipResetMusic = false)
    {
        if (SkipAllMovies)
        {
            m_CurrentLegalScreenIndex = _allLegalScreenRoots.Length;
            m_CurrentVideoIndex = _allVideoClips.Length - 1;
            SkipAllMovies = false;
        }

        // Each call does one step, legal screens first, then videos, then leaving; the fader and
        // movie callbacks call back in for the next step.
        if (!AreAllLegalScreensPlayed)
        {
            ShowNextLegalScreenDelay();
        }
        else if (!AreAllVideosPlayed)
        {
            _videoPlayerCamera.enabled = true;
            ShowNextVideo();
        }
        else
        {
            MusicManager.instance.SwitchLevelMusic(_IntroMusicEventFMOD, 0);

            TransitionToNextScreen(_skipResetMusic);
        }
    }

    public void OnPressSkip()
    {
        // A fully clear cover means a legal screen is showing, so skipping jumps to its fade-in,
        // which ends in OnItemChange; otherwise presses only act after the legal stage, so presses
        // mid-fade do nothing.
        if (IsBlackCoverInvisible)
        {
            SkipCurrentLegalScreen();
        }

        else if (AreAllLegalScreensPlayed)
        {
            SkipCurrentVideo();
        }
    }

    protected void SkipCurrentLegalScreen()
    {
        // Cancels the pending timed fade so it cannot fire a second Fade_In; the string name
        // matches the one used to start it.
        this.StopCoroutine("ShowBlackFader");

        _legalScreenAnimator.ResetTrigger("Fade_Out");
        _legalScreenAnimator.SetTrigger("Fade_In");
    }

    protected void SkipCurrentVideo()
    {
        _videoPlayer.Stop();
        // Passing true means that, if this was the last clip, the transition marks the next
        // screen's music as skipped; with clips left it just plays the next one.
        OnItemChange(true);
    }

    protected void ShowBlackFaderOnDelay()
    {
        this.StartCoroutine("ShowBlackFader");
    }

    protected IEnumerator ShowBlackFader()
    {
        // Index minus one because ShowNextLegalScreen already incremented it, so this reads the
        // hold time of the screen now showing.
        yield return new WaitForSeconds(_allLegalScreenRoots[m_CurrentLegalScreenIndex - 1].WaitToFadeOut);

        _legalScreenAnimator.ResetTrigger("Fade_Out");
        _legalScreenAnimator.SetTrigger("Fade_In");
    }

    protected void ShowNextLegalScreenDelay()
    {
        // Restarting instead of stacking keeps a single pending switch, so repeated calls cannot
        // advance the index twice.
        this.StopCoroutine("ShowNextLegalScreen");
        this.StartCoroutine("ShowNextLegalScreen");
    }

    protected IEnumerator ShowNextLegalScreen()
    {
        yield return new WaitForSeconds(_legalWaitToShowNext);

        for (int i = 0; i < _allLegalScreenRoots.Length; ++i)
        {
            // Activates only the current screen, e.g. index 1 of 3 shows screen 1 and hides
            // screens 0 and 2.
            _allLegalScreenRoots[i].LegalScreenRoot.gameObject.SetActive((i == m_CurrentLegalScreenIndex));
        }

        // Fading the cover out reveals the screen; its completion callback starts the hold timer
        // in ShowBlackFader.
        _legalScreenAnimator.SetTrigger("Fade_Out");
        _legalScreenAnimator.ResetTrigger("Fade_In");

        m_CurrentLegalScreenIndex++;
    }

    protected void ShowNextVideo()
    {
        // Also the movie-completed handler: it stops the current clip first, and once the list is
        // exhausted that same callback leaves the screen.
        _videoPlayer.Stop();

        if (AreAllVideosPlayed)
        {
            TransitionToNextScreen(false);
            return;
        }

        _startFrame.sprite = _allVideoClips[m_CurrentVideoIndex].ClipStartFrame;
        _startFrame.color = Color.white;

        _videoPlayer.Play(CinematicManager.GetCinematicPath(_allVideoClips[m_CurrentVideoIndex]), _videoPlayerCamera, string.Empty);

        // Movie volume follows the music volume setting, and level music fades out over one second
        // so it does not play over the clip.
        _videoPlayer.SetVolume(PersistentData.Instance.MusicVolume);

        MusicManager.instance.StopLevelMusic(1f);



        m_CurrentVideoIndex++;

        // Checked after incrementing, so it is true while the last clip starts: the skip prompt
        // and intro music appear 0.1 s into the final clip.
        if (AreAllVideosPlayed)
        {
            StartCoroutine(CoPlayIntroMusic());
        }
    }

    private IEnumerator CoPlayXboxOneDelayedMovieSound(string fmodEvent)
    {
        yield return new WaitForSeconds(0.11f);
        _videoPlayer.SetVolume(0);
        if (!string.IsNullOrEmpty(fmodEvent))
        {
            MusicManager.instance.SwitchLevelMusic(fmodEvent, 0f);
        }

    }
    private IEnumerator CoPlayIntroMusic()
    {
        
        yield return new WaitForSeconds(0.1f);
        _SkipCanvas.SetActive(true);
        MusicManager.instance.SwitchLevelMusic(_IntroMusicEventFMOD, 0);
        
        
    }

    public void TransitionToNextScreen(bool _forceSkipped)
    {
        _videoPlayer.Stop();
        if (_forceSkipped)
        {
            (_screenManager.GetNextScreen(_nextScreen) as UI_ScreenStart).SkipResetMusic = true;
        }

        // Both indices are parked at their ends: legal screens count as done and the video index
        // points at the last clip, so if the screen is enabled again OnItemChange plays only that
        // clip.
        m_CurrentLegalScreenIndex = _allLegalScreenRoots.Length;

        _screenManager.GotoScreenNoRecord(_nextScreen, _StartScreenFadeTime);
        _SkipCanvas.SetActive(false);
        _videoPlayerCamera.enabled = false;
        m_CurrentVideoIndex = _allVideoClips.Length - 1;

        // Unity's null check: relocalizes only when a Localizer exists and has not been destroyed.
        if (Localizer.instance)
        {
            Localizer.instance.OnRelocalize();
        }
    }

    protected void Awake()
    {
        m_CurrentLegalScreenIndex = 0;
        m_CurrentVideoIndex = 0;
        _SkipCanvas.SetActive(false);
        for (int i = 0; i < _allLegalScreenRoots.Length; ++i)
        {
            _allLegalScreenRoots[i].LegalScreenRoot.gameObject.SetActive(false);
        }

        _videoPlayerCamera.enabled = false;

        // These handlers drive the whole sequence; OnDestroy removes the same ones so the static
        // fader events stop calling a destroyed screen.
        _videoPlayer.OnMovieCompleted += ShowNextVideo;

        BlackFaderCallbackEvents.OnFadeOutComplete += ShowBlackFaderOnDelay;
        BlackFaderCallbackEvents.OnFadeInComplete += OnItemChange;

        _legalScreenAnimator.ResetTrigger("Fade_Out");
        _legalScreenAnimator.ResetTrigger("Fade_In");
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        OnItemChange(false);

        StartCoroutine(CoWaitForStuff());
    }

    private IEnumerator CoWaitForStuff()
    {
        if (AlreadyDoneDidThat)
        {
            yield break;
        }
        // Polls every 0.025 s in real time, unaffected by time scale, until settings and localizer
        // exist and settings have finished initialising.
        while (GlobalSettings.instance == null || Localizer.instance == null || !GlobalSettings.instance.FinishInit)
        {
            yield return new WaitForSecondsRealtime(0.025f);
        }
        
        Debug.Log(@"CurrentLanguage: " + GlobalSettings.instance.SubtitleLanguage.ToString());
        LocalizationLanguages OGSubtitleLanguage = GlobalSettings.instance.SubtitleLanguage;
        LocalizationLanguages[] allLanguages = GlobalSettings.instance.GetSupportedLanguageArray();
        bool systemLanguageSupported = false;
        // Matches the OS language to a supported language by enum name; on a match the legal text
        // is localized in that language and it becomes the subtitle language.
        for (int i = 0; i < GlobalSettings.instance.GetSupportedLanguageArray().Length; i++)
        {
            if (Application.systemLanguage.ToString() == allLanguages[i].ToString())
            {
                systemLanguageSupported = true;
                _legalText.text = Localizer.instance.GetTranslatedKeyForcedLanguage("LBL_LEGAL_DISCLAIMER", FontType.KOMTITA, GlobalSettings.instance.GetSupportedLanguageArray()[i], ref _legalText);
                GlobalSettings.instance.SetSubtitleLanguage(GlobalSettings.instance.GetSupportedLanguageArray()[i]);
            }
        }
        // No match: the legal text uses the default language and the subtitle language stays
        // unchanged.
        if (!systemLanguageSupported)
        {
            _legalText.text = Localizer.instance.GetTranslatedKeyForcedLanguage("LBL_LEGAL_DISCLAIMER", FontType.KOMTITA, GlobalSettings.instance.GetDefaultLanguage(), ref _legalText);
        }
        // On later runs the saved subtitle language is restored; on the first run, with the flag
        // false, the detected language is kept and the flag is set.
        if (PersistentData.Instance.UseInGameLanguage == true)
        {
            GlobalSettings.instance.SetSubtitleLanguage(OGSubtitleLanguage);
        }
        else
        {
            PersistentData.Instance.UseInGameLanguage = true;
        }

        // Set only after the wait completes, so a run stopped mid-wait leaves detection to the
        // next enable.
        AlreadyDoneDidThat = true;
    }

    protected override void Start()
    {
        base.Start();

        RCGAudio.instance.LoadAudioBank(MovieAudioBank, false);

        MusicManager.instance.StopLevelMusic(0f);

        GlobalSettings.instance.SetToDefaults();
        _fileSelect.SetCurrentFileSlot(0, true);
    }

    protected void Update()
    {
        if ((GlobalInput.instance.ButtonDown(GlobalInput.Buttons.Start, GlobalInput.ControllerId.One)))
        {
            // Start does nothing once both stages are done or when one-press skipping is off.
            if (AreAllVideosPlayed && AreAllLegalScreensPlayed) return;
            if (!_AllowOnePressStartSkip) return;
            OnPressSkip();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        _videoPlayer.OnMovieCompleted -= ShowNextVideo;

        BlackFaderCallbackEvents.OnFadeOutComplete -= ShowBlackFaderOnDelay;
        BlackFaderCallbackEvents.OnFadeInComplete -= OnItemChange;
    }
}
