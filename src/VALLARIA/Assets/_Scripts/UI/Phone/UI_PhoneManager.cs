/*
 * Coordinates both players' phone displays as a pause menu. Opening sets Time.timeScale to 0,
 * picks each phone's frame from the player's character, and opens the phones of players who are
 * present and alive, while Update fades a darkening overlay on unscaled time. Closing plays the
 * close animations and sets _currentlyAnimatingPhone. The game resumes only when a display's
 * OnCloseAnimationFinish reaches OnPhoneCloseAnimationFinish_Callback, which raises
 * OnPhoneCloseFinish with the last closed phone's index. The manager also hands the extended map
 * between phones and runs the paused map-indicator view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using FMODUnity;
using System;

[RequireComponent(typeof(Animator))]
public class UI_PhoneManager : MonoBehaviour
{
    public static UI_PhoneManager instance;

    public Action<int> OnPhoneCloseFinish;

    /// <summary>
    /// Holds the screen to open on the next OpenPhones; -1 means none. OpenClosePhone uses it on
    /// the first phone it opens, then resets it to -1. With both phones opening and a value of 3,
    /// phone 0 goes to screen 3 and phone 1 to its default. As a static int it starts at 0, which
    /// counts as a screen.
    /// </summary>
    public static int LastNotificationScreen;
    [SerializeField]
    private UI_PhoneDisplayManager[] _phones;
    [SerializeField]
    private Image _darkenBackgroundImage;
    [SerializeField]
    private Color _targetFadeColor;
    [SerializeField]
    private float _fadeBackgroundTime;

    [SerializeField]
    private Sprite[] _phoneFrames;

    [BoxGroup("SFX")]
    [SerializeField][EventRef]
    private string _rotateAudioEvent;
    [BoxGroup("SFX")]
    [SerializeField][EventRef]
    private string _pauseAudioEvent;
    [BoxGroup("SFX")]
    [SerializeField][EventRef]
    private string _unpauseAudioEvent;
    
    private bool _fadingBackground;
    private float _fadeBackgroundTimer;
    private bool _open;
    private bool _leftMapOpened;
    private bool _currentlyAnimatingPhone;

    public bool Open
    {
        get { return _open; }
    }

    public bool CurrentlyAnimatingPhone
    {
        get { return _currentlyAnimatingPhone; }
    }

    public bool CanOpenPhones
    {
        get;
        set;
    }

    public void FadeBackgroundToClear()
    {
        _fadingBackground = false;
    }

    public void ToggleSkipNextTutorial(bool _skipIt)
    {
        for (int i = 0; i < _phones.Length; i++)
        {
            _phones[i].ScreenManager.SkipTutorial = _skipIt;
        }
    }

    public void ShowMapIndicators(int _player)
    {
        // Pauses before the display's coroutine starts, which is why that coroutine waits on real
        // time.
        Time.timeScale = 0;
        // Frame i belongs to character value i. With Player0Character equal to
        // (PlayerCharacters)2, phone 0 gets _phoneFrames[2] and extended-map slot 2. Only the
        // phone of _player is updated here.
        for (int i = 0; i < _phoneFrames.Length; i++)
        {
            if (_player == 0)
            {
                if (GlobalSettings.instance.Player0Character == (PlayerCharacters)i)
                {
                    _phones[_player].SetPhoneFrame(_phoneFrames[i], i);
                }
            }
            else if (_player == 1)
            {
                if (GlobalSettings.instance.Player1Character == (PlayerCharacters)i)
                {
                    _phones[_player].SetPhoneFrame(_phoneFrames[i], i);
                }
            }
        }
        Singleton<Localizer>.instance.OnRelocalize();
        _phones[_player].OpenMapShowIndicators();
    }

    public void CloseMapIndicators()
    {
        Time.timeScale = 1;
        GameState.CurrentState = GameStates.Playing;
        UI_MapIndicator.Instance.CloseIndicator();
    }

    public void OpenExtendedMap(bool _left) //Left means the LEFT SIDE opens its' map, and not the right's phone. Makes sense.
    {
        // Remembered so that CoWaitToOpenOtherPhone knows which phone to bring back.
        _leftMapOpened = _left;
        if (_left)
        {
            _phones[0].OpenMap();
            _phones[1].CloseVisually();
        }
        else
        {
            _phones[1].OpenMap();
            _phones[0].CloseVisually();
        }
        RCGAudio.instance.PlayOneShot(_rotateAudioEvent, default(Vector3));
    }

    public void CloseExtendedMap()
    {
        // A phone's map is closed only for a player who exists, is alive and has stamina above 0.
        if (PlayerManager.Instance.Players[0] != null && !PlayerManager.Instance.Players[0].IsDead && PlayerManager.Instance.Players[0].Stamina > 0)
        {
            _phones[0].CloseMap();
        }
        if (PlayerManager.Instance.Players[1] != null && !PlayerManager.Instance.Players[1].IsDead && PlayerManager.Instance.Players[1].Stamina > 0)
        {
            _phones[1].CloseMap();
        }
        StartCoroutine(CoWaitToOpenOtherPhone());
        RCGAudio.instance.PlayOneShot(_rotateAudioEvent, default(Vector3));
    }

    /// <summary>
    /// After 0.25 s of real time, brings back the phone that was hidden while the other map was
    /// open. This is skipped in single player, or when that player is missing, dead or out of
    /// stamina.
    /// </summary>
    private IEnumerator CoWaitToOpenOtherPhone()
    {
        yield return new WaitForSecondsRealtime(.25f);
        if (GlobalSettings.instance.SinglePlayer)
            yield break;

        if (_leftMapOpened)
        {
            if (PlayerManager.Instance.Players[1] != null && !PlayerManager.Instance.Players[1].IsDead
                && PlayerManager.Instance.Players[1].Stamina > 0)
            {
                _phones[1].OpenVisually();
            }
        }
        else
        {
            if (PlayerManager.Instance.Players[0] != null && !PlayerManager.Instance.Players[0].IsDead
                && PlayerManager.Instance.Players[0].Stamina > 0)
            {
                _phones[0].OpenVisually();
            }
        }
    }

    public void OpenPhones()
    {
        if (!_open)
        {
            _open = true;
            Singleton<Localizer>.instance.OnRelocalize();

            //Clear the debug menu inputs so each player can't move around until one presses "close"
            for (int i = 0; i < PlayerManager.Instance.Players.Length; i++)
            {
                var player = PlayerManager.Instance.Players[i];
                if (player != null)
                {
                    // Players whose CombatInput is not a PlayerInput have nothing to reset.
                    var playerInput = player.CombatInput as PlayerInput;

                    if (playerInput != null)
                    {
                        playerInput.ResetDebugMenuInput();
                    }
                }
            }

            TogglePhones(_open);
            // Setting this after TogglePhones lets Update raise the overlay from clear to
            // _targetFadeColor over _fadeBackgroundTime seconds.
            _fadingBackground = true;
        }
        else
        {
            print("Phone is already open.");
        }
    }

    public void ClosePhones()
    {
        if (_open)
        {
            _open = false;
            TogglePhones(_open);
            // Update now counts the overlay back down to clear, still on unscaled time.
            _fadingBackground = false;
        }
        else
        {
            print("Phone is already closed");
        }
    }

    /// <summary>
    /// The parameter shadows the _open field. Opening pauses at once. Closing leaves the game
    /// paused and only marks _currentlyAnimatingPhone, so the unpause waits for the close
    /// animation's callback.
    /// </summary>
    protected void TogglePhones(bool _open)
    {
        if (_open)
        {
            Time.timeScale = 0.0f;
            RCGAudio.instance.PlayOneShot(_pauseAudioEvent, default(Vector3));
        }
        else
        {
            _currentlyAnimatingPhone = true;
            RCGAudio.instance.PlayOneShot(_unpauseAudioEvent, default(Vector3));
        }

        // Unlike ShowMapIndicators, this sets the frame on both phones whether or not they open.
        for (int i = 0; i < _phoneFrames.Length; i++)
        {
            if (GlobalSettings.instance.Player0Character == (PlayerCharacters)i)
            {
                _phones[0].SetPhoneFrame(_phoneFrames[i], i);
            }
            if (GlobalSettings.instance.Player1Character == (PlayerCharacters)i)
            {
                _phones[1].SetPhoneFrame(_phoneFrames[i], i);
            }
        }

        for (int i = 0; i < _phones.Length; i++)
        {
            // In single player the inactive side's phone is skipped. In any mode, so is the phone
            // of a missing, dying or dead player.
            if(GlobalSettings.instance.SinglePlayer)
            {
                if(GlobalSettings.instance.ActivePlayer == GlobalSettings.eActivePlayer.PlayerOneOnly && i == 1)
                {
                    continue;
                }
                else if(GlobalSettings.instance.ActivePlayer == GlobalSettings.eActivePlayer.PlayerTwoOnly && i == 0)
                {
                    continue;
                }
            }
            if(PlayerManager.Instance.Players[i] == null || PlayerManager.Instance.Players[i].PlayerDeath.IsDying() ||
                PlayerManager.Instance.Players[i].IsDead)
            {
                continue;
            }
            OpenClosePhone(i, _open);
        }
    }

    public void OpenClosePhone(int _playerID, bool _open)
    {
        if (_open)
        {            
            _phones[_playerID].ResetInputs();//No matter what, make sure to clear out input from a previous menu.
            if(LastNotificationScreen != -1)
            {
                _phones[_playerID].Open(LastNotificationScreen);
            }
            else
            {
                _phones[_playerID].Open();
            }
            LastNotificationScreen = -1;
        }
        else
        {
            // When both phones close in one TogglePhones pass, phone 1 closes last, so
            // OnPhoneCloseFinish reports 1.
            _LastPhoneCloseID = _playerID;
            _phones[_playerID].Close();
        }
    }

    private int _LastPhoneCloseID = -1;
    public void OnPhoneCloseAnimationFinish_Callback()
    {
        // Both displays are wired to this callback, but the flag lets only the first report after
        // ClosePhones restore time, music and game state. Reports while the flag is false do
        // nothing.
        if (_currentlyAnimatingPhone)
        {
            GameState.CurrentState = GameStates.Playing;
            _currentlyAnimatingPhone = false;
            Time.timeScale = 1;
            MusicManager.instance.OnUnpause();
            FirePhoneClose_IncludingID();
        }
    }

    void FirePhoneClose_IncludingID()
    {
        if (OnPhoneCloseFinish != null)
        {
            OnPhoneCloseFinish(_LastPhoneCloseID);
        }
    }

    protected void Update()
    {
        // Unscaled time keeps the fade moving while timeScale is 0. With _fadeBackgroundTime at
        // 0.4, 0.2 s after opening _t is 0.5 and the overlay is halfway from clear to
        // _targetFadeColor.
        _fadeBackgroundTimer += _fadingBackground ? Time.unscaledDeltaTime : -Time.unscaledDeltaTime;
        _fadeBackgroundTimer = Mathf.Clamp(_fadeBackgroundTimer, 0, _fadeBackgroundTime);

        float _t = _fadeBackgroundTimer / _fadeBackgroundTime;

        _darkenBackgroundImage.color = Color.Lerp(Color.clear, _targetFadeColor, _t);
        // The image is disabled once fully clear, so it is not drawn.
        _darkenBackgroundImage.enabled = _darkenBackgroundImage.color != Color.clear;
    }
    
    protected void OnEnable()
    {
        // Each enable re-registers this object as the static instance and resets the open and
        // animating flags.
        instance = this;
        CanOpenPhones = true;
        _open = false;
        _currentlyAnimatingPhone = false;
    }

    protected void Start()
    {
        for (int i = 0; i < _phones.Length; i++)
        {
            _phones[i].OnCloseAnimationFinish += OnPhoneCloseAnimationFinish_Callback;
        }
    }

    protected void OnDestroy()
    {
        for (int i = 0; i < _phones.Length; i++)
        {
            if (_phones != null)
            {
                _phones[i].OnCloseAnimationFinish -= OnPhoneCloseAnimationFinish_Callback;
            }
        }
        // Clears all OnPhoneCloseFinish subscribers along with the display subscriptions removed
        // above.
        OnPhoneCloseFinish = null;
    }
}
