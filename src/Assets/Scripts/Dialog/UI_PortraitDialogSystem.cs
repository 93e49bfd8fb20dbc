using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Rewired;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using NaughtyAttributes;
using FMOD.Studio;

public class UI_PortraitDialogSystem : MonoBehaviour
{
    public Data_DialogScript CurrentScript;
    public bool IsPlaying;

    public enum PortraitStates
    {
        IntroPortrait,
        TypingText,
        WaitForInput,
        ExitPortrait
    }

    [BoxGroup("Screen Darken")]
    [SerializeField] private Image _backgroundFadeImage;
    [BoxGroup("Screen Darken")]
    [SerializeField] private Color _targetFadeColor;
    [BoxGroup("Screen Darken")]
    [SerializeField] private float _fadeTime;

    //REFERENCES
    [BoxGroup("References")]
    [SerializeField] private Image _portraitLeftBody;
    [BoxGroup("References")]
    [SerializeField] private Image _portraitLeftHead;
    [BoxGroup("References")]
    [SerializeField] private Image _portraitRightBody;
    [BoxGroup("References")]
    [SerializeField] private Image _portraitRightHead;
    [BoxGroup("References")]
    [SerializeField] private TextMeshProUGUI _characterName;
    [BoxGroup("References")]
    [SerializeField] private TextMeshProUGUI _dialogText;
    [BoxGroup("References")]
    [SerializeField] private DOTweenAnimation _textAnimManager;

    //ANIMATION
    [BoxGroup("Animation")]
    [SerializeField] private float _transitionInTime;
    [BoxGroup("Animation")]
    [SerializeField] private float _transitionOutTime;
    [BoxGroup("Animation")]
    [SerializeField] private AnimationCurve _transitionCurve;
    [BoxGroup("Animation")]
    [SerializeField] private Vector3 _startPositionLeft;
    [BoxGroup("Animation")]
    [SerializeField] private Vector3 _endPositionLeft;
    [BoxGroup("Animation")]
    [SerializeField] private Vector3 _startPositionRight;
    [BoxGroup("Animation")]
    [SerializeField] private Vector3 _endPositionRight;
    [SerializeField] private GameObject _skipCanvas;

    //STATES
    private PortraitStates _currentState;
    private float _transitionInTimer;
    private float _transitionOutTimer;
    private float _textDrawTimer;

    private float _fadeTimer;

    private RectTransform _portraitLeftRect;
    private RectTransform _portraitRightRect;
    private UI_DialogSystem _dialogSystem;
    private DialogLine _currentLine;
    private PlayerInput _playerInput_0;
    private PlayerInput _playerInput_1;
    private EventInstance _currentDialogAudioSource;
    private float _currentDialogAudioLength;
    private PlayerManager _playerManager;

    //VARS
    private int _currentLineIndex;
    private float _textDrawTime;

    private bool _playingCinematic;
    private bool _fullSkip;
    private bool _clearAtFinish = true;

    //ACTIONS
    public Action OnPortraitsStarted;
    public Action OnPortraitsEnded;
    public Action<DialogLine> OnNewDialogLineStart;

    private bool _voWasPlaying; 

    //----------------
    #region Public

    ///<summary> Completes the current line's text, or stops its audio and exits the portrait </summary>
    public void Skip()
    {
        if (_currentState == PortraitStates.IntroPortrait || _currentState == PortraitStates.TypingText)
        {
            _transitionInTimer = _transitionInTime;
            _textDrawTimer = _textDrawTime;

            _textAnimManager.duration = 0f;
            _textAnimManager.tween.Complete();

            _currentState = PortraitStates.WaitForInput;
        }
        else if (_currentState == PortraitStates.WaitForInput)
        {
            _textAnimManager.duration = 0f;
            _textAnimManager.tween.Rewind(true);
            _textAnimManager.tween.Kill();

            _dialogText.text = string.Empty;

            _currentState = PortraitStates.ExitPortrait;
            _currentDialogAudioSource.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _currentDialogAudioSource.release();
            _voWasPlaying = false; 
        }
    }

    public void PlayPortraits(bool bFreezeTime = true)
    {
        PlayPortraits(bFreezeTime, true);
    }

    public void PlayPortraits(bool bFreezeTime, bool bClearAtEnd)
    {
        _clearAtFinish = bClearAtEnd;
        IsPlaying = true;
        if (bFreezeTime)
        {
            Time.timeScale = 0;
        }
        FindPlayer();
        GameState.CurrentState = GameStates.Paused;
        PlayerInputs_SetInPortrait(true);

        _dialogSystem.StompALLMessages();
        _dialogSystem.ToggleUpdatingDialog(false);
        _dialogSystem.ResetNarrationTextDisplay();
        _currentLineIndex = 0;
        SetCurrentLineValues();
        _transitionInTimer = 0;
        _transitionOutTimer = 0;
        _textDrawTimer = 0;
        _currentState = PortraitStates.IntroPortrait;
        _playingCinematic = true;
        _skipCanvas.SetActive(true);
        if (!_currentLine.PortraitSong.Contains("null"))
        {
            MusicManager.instance.SwitchLevelMusic(_currentLine.PortraitSongPath + _currentLine.PortraitSong, 0f);
        }

        if (OnPortraitsStarted != null)
        {
            OnPortraitsStarted.Invoke();
        }
    }

    //Ends the whole portrait sequence on the next update
    public void FullSkip()
    {
        _fullSkip = true;
    }

    public void NextPortrait()
    {
        _currentState = PortraitStates.ExitPortrait;
    }

    #endregion
    //------------------
    #region Private

    private void SetCurrentLineValues()
    {
        _currentLine = CurrentScript.DialogLines[_currentLineIndex];
        bool showSubtitles = GlobalSettings.instance.ShowSubtitles;

        _characterName.text =  showSubtitles ? _currentLine.Character + ":" : string.Empty;
        if (_currentLine.Character.ToLower() == "kenji") _characterName.text = showSubtitles ? "???:" : string.Empty;
        if (_currentLine.Character.Contains("&"))
        {
            if (_currentLine.Character.Contains("Hasebe")) _characterName.text = showSubtitles ? "H & M:" : string.Empty;
            else _characterName.text = showSubtitles ? "M & K:" : string.Empty;
        }
        _characterName.color = _dialogSystem.GetTickerCharacterColor(_currentLine.Character);

        _textAnimManager.duration = _textDrawTime;
        var textMesh = _textAnimManager.GetComponent<TextMeshProUGUI>();
        _textAnimManager.endValueString = showSubtitles ?
            Singleton<Localizer>.instance.GetTranslatedKey(_currentLine.Dialog, FontType.KOMTXTB, ref textMesh) : string.Empty;

        //Translation
        TextMeshProUGUI textTmp = _textAnimManager.GetComponent<TextMeshProUGUI>();
        TMP_FontAsset font = textTmp.font;
        Material mat = textTmp.material;
        Singleton<Localizer>.instance.GetFontAssetMaterial(FontType.KOMTXTB, ref font, ref mat);
        textTmp.font = font;
        textTmp.material = mat;

        bool isPlayerPortrait = _currentLine.IsPlayer();
        if (isPlayerPortrait)
        {
            _portraitLeftHead.sprite = _currentLine.Sprite_CharacterHead;
            _portraitLeftHead.SetNativeSize();

            _portraitLeftBody.sprite = _currentLine.Sprite_CharacterBody;
            _portraitLeftBody.SetNativeSize();
        }
        else
        {
            _portraitRightHead.sprite = _currentLine.Sprite_CharacterHead;
            _portraitRightHead.SetNativeSize();

            _portraitRightBody.sprite = _currentLine.Sprite_CharacterBody;
            _portraitRightBody.SetNativeSize();
        }

        if (OnNewDialogLineStart != null)
        {
            OnNewDialogLineStart.Invoke(_currentLine);
        }
    }

    private void ResetPortraits()
    {
        _portraitLeftRect.anchoredPosition = _startPositionLeft;
        _portraitRightRect.anchoredPosition = _startPositionRight;
    }

    private void FindPlayer()
    {
        if (_playerManager == null)
            return;

        if (_playerManager.PlayerOne != null)
        {
            _playerInput_0 = _playerManager.PlayerOne.GetComponent<PlayerInput>();
        }
        if (_playerManager.PlayerTwo != null)
        {
            _playerInput_1 = _playerManager.PlayerTwo.GetComponent<PlayerInput>();
        }
    }

    private IEnumerator CoDelayedFindPlayer()
    {
        yield return new WaitForSeconds(0.25f);
        FindPlayer();
    }

    #endregion
    //-------------------------

    //State Machine Fun
    private void Update()
    {
        //This checks to see if the audio started, and is no longer playing
        FMOD.Studio.PLAYBACK_STATE state = FMOD.Studio.PLAYBACK_STATE.STOPPED;
        _currentDialogAudioSource.getPlaybackState(out state);
        if(state == FMOD.Studio.PLAYBACK_STATE.PLAYING)
        {
            _voWasPlaying = true;
        }
        if(state == FMOD.Studio.PLAYBACK_STATE.STOPPING || (state == FMOD.Studio.PLAYBACK_STATE.STOPPED && _voWasPlaying))
        {
            if (_textDrawTimer >= _textDrawTime && _currentState != PortraitStates.IntroPortrait)
            {
                Skip();
                return;
            }
        }

        _fadeTimer = Mathf.Clamp(_fadeTimer, 0f, _fadeTime);
        if (_playingCinematic)
        {
            _fadeTimer += Time.unscaledDeltaTime;
            float fadeLerp = _fadeTimer / _fadeTime;
            _backgroundFadeImage.color = Color.Lerp(Color.clear, _targetFadeColor, fadeLerp);
            _backgroundFadeImage.enabled = true;

            if (_fullSkip)
            {
                _fullSkip = false;
                _currentState = PortraitStates.ExitPortrait;
                _currentDialogAudioSource.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                _currentDialogAudioSource.release();
                _voWasPlaying = false;
                _textAnimManager.tween.Complete();
                _textAnimManager.endValueString = string.Empty;
                _textAnimManager.tween.Rewind(true);
                _textAnimManager.tween.Kill();
                _dialogText.text = string.Empty;
                Time.timeScale = 1.0f;
                GameState.CurrentState = GameStates.Playing;
                PlayerInputs_SetInPortrait(false);
                _dialogSystem.ToggleUpdatingDialog(true);
                _characterName.text = string.Empty;
                _playingCinematic = false;
                _transitionOutTimer = 0.0f;
                if (!(CurrentScript.DialogLines[0].PortraitSong.Contains("null")))
                {
                    GameObject.Find("LevelMusic").GetComponent<LevelMusic>().PlayMusic();
                }

                if (OnPortraitsEnded != null)
                {
                    OnPortraitsEnded.Invoke();
                }
                _skipCanvas.SetActive(false);
                IsPlaying = false;
                return;
            }

            if (_currentState == PortraitStates.IntroPortrait)
            {
                if (_transitionInTimer == 0 && _currentLine.VOLine.Equals(string.Empty) == false)
                {
                    _currentDialogAudioSource = RCGAudio.instance.CreateEventInstance(_currentLine.VOLine);
                    float drawTimeMultiplier = 0.2f;
                    if (GlobalSettings.instance.TextSpeed == UI_SettingsTextSpeed.TextSpeedValues.Fast)
                        drawTimeMultiplier = 0.3f;
                    else if (GlobalSettings.instance.TextSpeed == UI_SettingsTextSpeed.TextSpeedValues.Slow)
                        drawTimeMultiplier = 0.1f;
                    _textDrawTime = RCGAudio.instance.GetAudioLength(_currentLine.VOLine);
                    _textAnimManager.duration = _textDrawTime - _textDrawTime * drawTimeMultiplier;
                    _currentDialogAudioSource.start();
                }

                //In
                _transitionInTimer = Mathf.Min(_transitionInTimer + Time.unscaledDeltaTime, _transitionInTime);
                float lerp = _transitionInTimer / _transitionInTime;

                bool isPlayerPortrait = _currentLine.IsPlayer();
                RectTransform rect = isPlayerPortrait ? _portraitLeftRect : _portraitRightRect;
                Vector3 pos = rect.anchoredPosition;
                Vector3 start = isPlayerPortrait ? _startPositionLeft : _startPositionRight;
                Vector3 end = isPlayerPortrait ? _endPositionLeft : _endPositionRight;
                pos = Vector3.Lerp(start, end, _transitionCurve.Evaluate(lerp));
                rect.anchoredPosition = pos;

                if (_transitionInTimer >= _transitionInTime)
                {
                    _currentState = PortraitStates.TypingText;
                    _textAnimManager.autoPlay = true;
                    _textAnimManager.tween.Rewind(true);
                    _textAnimManager.tween.Kill();
                    _textAnimManager.CreateTween();
                    _textAnimManager.tween.Play();
                }
            }

            if (_currentState == PortraitStates.TypingText)
            {
                _textDrawTimer = Mathf.Min(_textDrawTimer + Time.unscaledDeltaTime, _textDrawTime);

                if (!(_textDrawTimer >= _textDrawTime) && PlayerInputs_GetPortraitJump())
                {
                    //YES. WE DISABLED THE SKIP ABILITY RIGHT NOW WHILE THE DIALOG IS TYPING OUT
                }
                else if (_textDrawTimer >= _textDrawTime)
                {
                    _currentState = PortraitStates.WaitForInput;
                }
            }

            if (_currentState == PortraitStates.WaitForInput && PlayerInputs_GetPortraitJump())
            {
                Skip();
            }

            if (_currentState == PortraitStates.ExitPortrait)
            {
                _currentDialogAudioSource.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                _currentDialogAudioSource.release();
                _transitionOutTimer = Mathf.Min(_transitionOutTimer + Time.unscaledDeltaTime, _transitionOutTime);
                float lerp = _transitionOutTimer / _transitionOutTime;

                bool isPlayerPortrait = _currentLine.IsPlayer();
                RectTransform rect = isPlayerPortrait ? _portraitLeftRect : _portraitRightRect;
                Vector3 pos = rect.anchoredPosition;
                Vector3 start = isPlayerPortrait ? _startPositionLeft : _startPositionRight;
                Vector3 end = isPlayerPortrait ? _endPositionLeft : _endPositionRight;
                pos = Vector3.Lerp(end, start, _transitionCurve.Evaluate(lerp));


                rect.anchoredPosition = pos;

                if (lerp >= 1.0f)
                {
                    if(_currentLineIndex < CurrentScript.DialogLines.Count - 1)
                    {
                        _currentLineIndex += 1;
                        SetCurrentLineValues();
                        _transitionInTimer = 0;
                        _transitionOutTimer = 0;
                        _textDrawTimer = 0;
                        _currentState = PortraitStates.IntroPortrait;
                    }
                    else
                    {
                        Time.timeScale = 1.0f;
                        GameState.CurrentState = GameStates.Playing;
                        PlayerInputs_SetInPortrait(false);
                        _dialogSystem.ToggleUpdatingDialog(true);
                        _characterName.text = string.Empty;
                        _playingCinematic = false;
                        if (!(CurrentScript.DialogLines[0].PortraitSong.Contains("null")))
                        {
                            GameObject.Find("LevelMusic").GetComponent<LevelMusic>().PlayMusic();
                        }

                        if (OnPortraitsEnded != null)
                        {
                            OnPortraitsEnded.Invoke();
                        }
                        _skipCanvas.SetActive(false);
                        IsPlaying = false;
                    }
                }
            }
        }
        else
        {
            _fadeTimer -= Time.unscaledDeltaTime;
            float fadeLerp = _fadeTimer / _fadeTime;
            _backgroundFadeImage.color = Color.Lerp(Color.clear, _targetFadeColor, fadeLerp);

            if(fadeLerp <= 0f)
            {
                _backgroundFadeImage.enabled = false;
            }

            _transitionOutTimer = Mathf.Min(_transitionOutTimer + Time.unscaledDeltaTime, _transitionOutTime);

            for (int i = 0; i < 2; i++)
            {
                float lerp = _transitionOutTimer / _transitionOutTime;

                bool isPlayerPortrait = i==0;
                RectTransform rect = isPlayerPortrait ? _portraitLeftRect : _portraitRightRect;
                Vector3 pos = rect.anchoredPosition;
                Vector3 start = isPlayerPortrait ? _startPositionLeft : _startPositionRight;
                Vector3 end = isPlayerPortrait ? _endPositionLeft : _endPositionRight;
                pos = Vector3.Lerp(end, start, _transitionCurve.Evaluate(lerp));

                if(rect.anchoredPosition != (Vector2)start)
                {
                    rect.anchoredPosition = pos;
                }
            }
        }
    }

    // Called after a new scene is loaded
    private void OnSceneLoaded(Scene _scene, LoadSceneMode _mode)
    {
        // Find players after the scene has loaded
        if (_playerInput_0 == null || _playerInput_1 == null)
        {
            if (gameObject.activeSelf)
            {
                StartCoroutine(CoDelayedFindPlayer());
            }
        }

    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Awake()
    {
        _backgroundFadeImage = GameObject.Find("BackgroundDarken_Portraits").GetComponent<Image>();
        _playerManager = PlayerManager.Instance;
        _dialogSystem = GetComponent<UI_DialogSystem>();
        _portraitLeftRect = _portraitLeftHead.rectTransform.parent.GetComponent<RectTransform>();
        _portraitRightRect = _portraitRightHead.rectTransform.parent.GetComponent<RectTransform>();
        ResetPortraits();
    }

    #region Controls
    private void PlayerInputs_SetInPortrait(bool inPortrait)
    {
        if (_playerInput_0 != null)
        {
            _playerInput_0.InPortrait = inPortrait;
        }
        if (_playerInput_1 != null)
        {
            _playerInput_1.InPortrait = inPortrait;
        }
    }

    private bool PlayerInputs_GetPortraitStart()
    {
        if (_playerInput_0 != null && _playerInput_0.PortraitStart)
            return true;

        if (_playerInput_1 != null && _playerInput_1.PortraitStart)
            return true;

        return false;
    }

    private bool PlayerInputs_GetPortraitJump()
    {
        if (_playerInput_0 != null && _playerInput_0.PortraitJump)
            return true;

        if (_playerInput_1 != null && _playerInput_1.PortraitJump)
            return true;

        return false;
    }
    #endregion
}
