/*
 * Holds the game's option values (single or co-op play, difficulty, languages, subtitles, volumes,
 * text speed, friendly fire, rumble) and each player slot's character, and publishes them through
 * the static instance. Setters store a value, write it to PersistentData and, for volumes,
 * friendly fire and rumble, push it to the systems that use it. On enable, CoWaitForPlayerInfo
 * waits for required assets and MusicManager, loads saved data, copies it back through
 * SyncWithPersistentData and relocalizes. It then waits for PlayerManager to hook player spawns.
 * When one player is active, OnPlayerSpawned gives the other slot the partner of the active
 * character.
 */
using System.Collections;
using UnityEngine;
using VALLARIA;
using System;

public class GlobalSettings : MonoBehaviour, IAssetable
{
    /// <summary>
    /// Which player slots are in use. SetSinglePlayer sets it and OnPlayerSpawned reads it; any
    /// value other than PlayerBoth makes that method fill the other slot with a partner character.
    /// </summary>
    public enum eActivePlayer
    {
        PlayerOneOnly = 0,
        PlayerTwoOnly,
        PlayerBoth,
        MAX_VALUE
    }

    [SerializeField]
    bool _singlePlayer;
    /// <summary>
    /// Not serialized, so every run starts with PlayerOneOnly until SetSinglePlayer changes it.
    /// </summary>
    eActivePlayer _activePlayer = eActivePlayer.PlayerOneOnly;
    [SerializeField]
    GameDifficulties _gameDifficulty;
    [SerializeField]
    LocalizationLanguages _voLanguage;
    [SerializeField]
    LocalizationLanguages _subtitleLanguage;
    [SerializeField]
    bool _showSubtitles;
    [SerializeField]
    VolumeOption _volumes;
    [SerializeField]
    UI_SettingsTextSpeed.TextSpeedValues _textSpeed = UI_SettingsTextSpeed.TextSpeedValues.Medium;
    [SerializeField]
    bool _friendlyFire = false;
    [SerializeField]
    bool _rumbleOn;

    /// <summary>
    /// Read-only in the inspector. At runtime it changes through SetPlayerCharacter and
    /// OnPlayerSpawned, and slot 1 also changes through the pairing in OnEnable.
    /// </summary>
    [NaughtyAttributes.ReadOnly]
    [SerializeField]
    protected PlayerCharacters _player0Character;
    [NaughtyAttributes.ReadOnly]
    [SerializeField]
    protected PlayerCharacters _player1Character = PlayerCharacters.Kyoko;

    [SerializeField]
    protected LayerMask _groundLayers;

    public System.Action OnSettingsChanged;

    /// <summary>
    /// Each component assigns itself here on its own first enable; nothing clears it on disable.
    /// </summary>
    public static GlobalSettings instance = null;

    public bool SinglePlayer { get { return _singlePlayer; } }
    public eActivePlayer ActivePlayer { get { return _activePlayer; } }
    public GameDifficulties GameDifficulty { get { return _gameDifficulty; } }
    public LocalizationLanguages VOLanguage { get { return _voLanguage; } }
    public LocalizationLanguages SubtitleLanguage { get { return _subtitleLanguage; } }
    public bool ShowSubtitles { get { return _showSubtitles; } }
    public VolumeOption Volumes { get { return _volumes; } }
    public bool FriendlyFire { get { return _friendlyFire; } }
    public UI_SettingsTextSpeed.TextSpeedValues TextSpeed { get { return _textSpeed; } }
    public bool RumbleOn { get { return _rumbleOn; } }
    public PlayerCharacters Player0Character { get { return _player0Character; } }
    public PlayerCharacters Player1Character { get { return _player1Character; } }

    public LayerMask groundLayers { get { return _groundLayers; } }

    /// <summary>
    /// Language lists per platform, editable and reorderable in the inspector. Order matters
    /// because GetDefaultLanguage takes entry 0 of the list in use.
    /// </summary>
    [Space]
    [Header("Supported Languages")]
    [NaughtyAttributes.ReorderableList]
    [SerializeField]
    private LocalizationLanguages[] _languageArray_STEAM = new LocalizationLanguages[] { LocalizationLanguages.English, LocalizationLanguages.French, LocalizationLanguages.Italian,
                                                                                      LocalizationLanguages.German, LocalizationLanguages.Spanish, LocalizationLanguages.Russian,
                                                                                      LocalizationLanguages.Japanese, LocalizationLanguages.Korean, LocalizationLanguages.ChineseSimplified,
                                                                                      LocalizationLanguages.ChineseTraditional };

    [NaughtyAttributes.ReorderableList]
    [SerializeField]
    private LocalizationLanguages[] _languageArray_XBOXONE_US = new LocalizationLanguages[] { LocalizationLanguages.English, LocalizationLanguages.French, LocalizationLanguages.Italian,
                                                                                      LocalizationLanguages.German, LocalizationLanguages.Spanish, LocalizationLanguages.Russian,
                                                                                      LocalizationLanguages.Japanese, LocalizationLanguages.Korean, LocalizationLanguages.ChineseSimplified,
                                                                                       LocalizationLanguages.ChineseTraditional };

    [NaughtyAttributes.ReorderableList]
    [SerializeField]
    private LocalizationLanguages[] _languageArray_XBOXONE_INCLUDE_JP = new LocalizationLanguages[] { LocalizationLanguages.English, LocalizationLanguages.French, LocalizationLanguages.Italian,
                                                                                      LocalizationLanguages.German, LocalizationLanguages.Spanish, LocalizationLanguages.Russian,
                                                                                      LocalizationLanguages.Japanese };


    [NaughtyAttributes.ReorderableList]
    [SerializeField]
    private LocalizationLanguages[] _languageArray_XBOXONE_NO_ASIAN = new LocalizationLanguages[] { LocalizationLanguages.English, LocalizationLanguages.French, LocalizationLanguages.Italian,
                                                                                      LocalizationLanguages.German, LocalizationLanguages.Spanish, LocalizationLanguages.Russian };

    [NaughtyAttributes.ReorderableList]
    [SerializeField]
    private LocalizationLanguages[] _languageArray_SWITCH_NA = new LocalizationLanguages[] { LocalizationLanguages.English, LocalizationLanguages.French, LocalizationLanguages.Italian,
                                                                                      LocalizationLanguages.German, LocalizationLanguages.Spanish, LocalizationLanguages.Japanese,
                                                                                      LocalizationLanguages.Russian};


    [NaughtyAttributes.ReorderableList]
    [SerializeField]
    private LocalizationLanguages[] _languageArray_SWITCH_EU = new LocalizationLanguages[] { LocalizationLanguages.English, LocalizationLanguages.French, LocalizationLanguages.Italian,
                                                                                      LocalizationLanguages.German, LocalizationLanguages.Spanish, LocalizationLanguages.Japanese,
                                                                                       LocalizationLanguages.Russian };

    [NaughtyAttributes.ReorderableList]
    [SerializeField]
    private LocalizationLanguages[] _languageArray_PS4_NA = new LocalizationLanguages[] { LocalizationLanguages.English, LocalizationLanguages.French, LocalizationLanguages.Italian,
                                                                                      LocalizationLanguages.German, LocalizationLanguages.Spanish, LocalizationLanguages.Japanese,
                                                                                      LocalizationLanguages.Russian };

    [NaughtyAttributes.ReorderableList]
    [SerializeField]
    private LocalizationLanguages[] _languageArray_PS4_EU = new LocalizationLanguages[] { LocalizationLanguages.English, LocalizationLanguages.French, LocalizationLanguages.Italian,
                                                                                      LocalizationLanguages.German, LocalizationLanguages.Spanish, LocalizationLanguages.Japanese,
                                                                                       LocalizationLanguages.Russian };

    [NaughtyAttributes.ReorderableList]
    [SerializeField]
    private LocalizationLanguages[] _languageArray_PS4_JP = new LocalizationLanguages[] { LocalizationLanguages.Japanese, LocalizationLanguages.English, LocalizationLanguages.French, LocalizationLanguages.Italian,
                                                                                      LocalizationLanguages.German, LocalizationLanguages.Spanish};

    [NaughtyAttributes.ReorderableList]
    [SerializeField]
    private LocalizationLanguages[] _languageArray_PS4_ASIA = new LocalizationLanguages[] { LocalizationLanguages.English, LocalizationLanguages.Japanese, LocalizationLanguages.Korean,
                                                        LocalizationLanguages.ChineseSimplified, LocalizationLanguages.ChineseTraditional };


    [NaughtyAttributes.ReorderableList]
    [SerializeField]
    private LocalizationLanguages[] _languageArray_SWITCH_JP = new LocalizationLanguages[] { LocalizationLanguages.Japanese, LocalizationLanguages.English, LocalizationLanguages.French, LocalizationLanguages.Italian,
                                                                                      LocalizationLanguages.German, LocalizationLanguages.Spanish};

    [NaughtyAttributes.ReorderableList]
    [SerializeField]
    private LocalizationLanguages[] _languageArray_SWITCH_ASIA = new LocalizationLanguages[] { LocalizationLanguages.English, LocalizationLanguages.Japanese, LocalizationLanguages.Korean,
                                                        LocalizationLanguages.ChineseSimplified, LocalizationLanguages.ChineseTraditional };


    /// <summary>
    /// Set true at the end of CoWaitForPlayerInfo, after saved settings are applied and the
    /// player-spawn hook is installed.
    /// </summary>
    public bool FinishInit { get; set; }

    /// <summary>
    /// Limits the instance assignment and character pairing in OnEnable to the first enable. The
    /// startup coroutine and the asset-load subscription still run on every enable.
    /// </summary>
    bool _firstEnable = true;

    /// <summary>
    /// Returns the Steam list. IsLanguageSupported and GetDefaultLanguage both go through this
    /// method, so changing the list it returns changes both.
    /// </summary>
    public LocalizationLanguages[] GetSupportedLanguageArray()
    {
        return _languageArray_STEAM;
    }
    
    /// <summary>
    /// Linear search that stops at the first match; an empty list gives false.
    /// </summary>
    public bool IsLanguageSupported(LocalizationLanguages _language)
    {
        LocalizationLanguages[] supported = GetSupportedLanguageArray();
        bool valid = false;

        for (int i = 0; i < supported.Length; ++i)
        {
            if (supported[i] == _language)
            {
                valid = true;
                break;
            }
        }

        return valid;
    }

    /// <summary>
    /// Entry 0 of the supported list, which is English with the initial Steam values. It throws
    /// IndexOutOfRangeException if the list is emptied in the inspector.
    /// </summary>
    public LocalizationLanguages GetDefaultLanguage()
    {
        return GetSupportedLanguageArray()[0];
    }

    /// <summary>
    /// Only indexes 0 and 1 do anything; any other index is ignored without error.
    /// </summary>
    public void SetPlayerCharacter(int _player, PlayerCharacters _character)
    {
        switch (_player)
        {
            case 0:
                _player0Character = _character;
                break;
            case 1:
                _player1Character = _character;
                break;
        }
    }

    /// <summary>
    /// In single-player mode the active slot depends on whether PlayerManager currently has a
    /// PlayerTwo. If it does, only player two is marked active; otherwise only player one is. Co-op
    /// marks both. Passing true needs PlayerManager.Instance to exist.
    /// </summary>
    public void SetSinglePlayer(bool _singlePlayer)
    {
        this._singlePlayer = _singlePlayer;

        if (_singlePlayer == true)
        {
            if (PlayerManager.Instance.PlayerTwo != null)
            {
                _activePlayer = eActivePlayer.PlayerTwoOnly;
            }
            else
            {
                _activePlayer = eActivePlayer.PlayerOneOnly;
            }
        }
        else
        {
            _activePlayer = eActivePlayer.PlayerBoth;
        }
    }

    /// <summary>
    /// Inspector button that resets fields only. It writes nothing to PersistentData and does not
    /// push volumes or rumble to their systems. A later SyncWithPersistentData therefore overwrites
    /// every value here except single-player mode and the two characters. Friendly fire resets to
    /// true, although the field initializer is false.
    /// </summary>
    [NaughtyAttributes.Button("Reset Defaults")]
    public void SetToDefaults()
    {
        _singlePlayer = true;
        _player0Character = PlayerCharacters.Kyoko;
        _player1Character = PlayerCharacters.Kyoko;
        _gameDifficulty = GameDifficulties.Normal;
        _friendlyFire = true;
        _voLanguage = LocalizationLanguages.English;
        _subtitleLanguage = LocalizationLanguages.English;
        _textSpeed = UI_SettingsTextSpeed.TextSpeedValues.Medium;
        _showSubtitles = true;
        _rumbleOn = true;
        _volumes.Music = 1.0f;
        _volumes.Sfx = 1.0f;
        _volumes.Vo = 1.0f;
    }

    /// <summary>
    /// These setters keep the field and PersistentData in step. The saved value is what
    /// SyncWithPersistentData restores after the next PersistentData.LoadAll.
    /// </summary>
    public void SetGameDifficulty(GameDifficulties _newDifficulty)
    {
        this._gameDifficulty = _newDifficulty;
        PersistentData.Instance.Difficulty = _newDifficulty;
    }

    public void SetVOLanguage(LocalizationLanguages _newLanguage)
    {
        this._voLanguage = _newLanguage;
        PersistentData.Instance.VOLangauge = _newLanguage;
    }

    public void SetSubtitleLanguage(LocalizationLanguages _newLanguage)
    {
        this._subtitleLanguage = _newLanguage;
        PersistentData.Instance.SubtitleLanguage = _newLanguage;
    }

    public void SetShowSubtitles(bool _show)
    {
        this._showSubtitles = _show;
        PersistentData.Instance.ShowSubtitles = _show;
    }

    /// <summary>
    /// Picks an entry from StandaloneDisplay.GetSupportedResolutions by index and applies it;
    /// nothing is stored or saved. A null or empty list leaves the display unchanged, and an
    /// out-of-range index falls back to entry 0. For example, with 4 resolutions, index 4 or -1
    /// applies res[0].
    /// </summary>
    public void SetScreenResolution(int _newRes, bool _fullScreen)
    {
        Resolution[] res = StandaloneDisplay.GetSupportedResolutions();
        if(res == null || res.Length <= 0)
        {
            return;
        }

        if (_newRes < 0 || _newRes >= res.Length)
        {
            _newRes = 0;
        }

        StandaloneDisplay.SetResolution(res[_newRes].width, res[_newRes].height, _fullScreen);
    }

    /// <summary>
    /// Values pass unclamped to the stored options, to PersistentData and to the music, SFX and VO
    /// buses. The Music, Sfx, Vo order here matches GetVolumesAsArray.
    /// </summary>
    public void SetVolumes(float _newMusicVolume, float _newSFXVolume, float _newVOVolume)
    {
        _volumes.Music = _newMusicVolume;
        _volumes.Sfx = _newSFXVolume;
        _volumes.Vo = _newVOVolume;

        PersistentData.Instance.MusicVolume = _newMusicVolume;
        PersistentData.Instance.SoundVolume = _newSFXVolume;
        PersistentData.Instance.VoiceVolume = _newVOVolume;

        MusicManager.instance.SetVolume(_newMusicVolume);
        RCGAudio.instance.SetSfxBusVolume(_newSFXVolume);
        RCGAudio.instance.SetVOBusVolume(_newVOVolume);
    }

    /// <summary>
    /// The combat manager is updated only when GetInstance(false) returns one. When none is
    /// returned, only the stored and saved values change.
    /// </summary>
    public void SetFriendlyFire(bool _on)
    {
        this._friendlyFire = _on;
        PersistentData.Instance.FriendlyFire = _on;

        CombatEnitityMainManager cemm = CombatEnitityMainManager.GetInstance(false);
        if (cemm)
        {
            cemm.SetFriendlyFire(_friendlyFire);
        }
    }

    public void SetTextSpeed(UI_SettingsTextSpeed.TextSpeedValues _newSpeed)
    {
        this._textSpeed = _newSpeed;
        PersistentData.Instance.TextSpeed = _newSpeed;
    }

    /// <summary>
    /// Also sets the global Rumble.Enabled flag at once; SyncWithPersistentData restores the same
    /// flag at startup.
    /// </summary>
    public void SetRumble(bool _on)
    {
        this._rumbleOn = _on;
        PersistentData.Instance.ControllerRumble = _on;
        Rumble.Enabled = _on;
    }

    /// <summary>
    /// Builds a fresh array on each call, ordered [Music, Sfx, Vo]. For example, volumes of 1, 0.5
    /// and 0.8 give {1, 0.5, 0.8}.
    /// </summary>
    public float[] GetVolumesAsArray()
    {
        float[] volumes = new float[3];
        volumes[0] = _volumes.Music;
        volumes[1] = _volumes.Sfx;
        volumes[2] = _volumes.Vo;
        return volumes;
    }

    /// <summary>
    /// Any index other than 0, including negative ones, returns player 1's character.
    /// </summary>
    public PlayerCharacters GetPlayerCharacter(int _player)
    {
        if (_player == 0)
        {
            return Player0Character;
        }
        else
        {
            return Player1Character;
        }
    }

    /// <summary>
    /// Pairs Misako with Kyoko and Kunio with Riki, in both directions, and gives Misako for any
    /// other character. The switch in OnEnable uses the same pairs but leaves slot 1 unchanged for
    /// other characters.
    /// </summary>
    public PlayerCharacters GetSinglePlayerPartner(PlayerCharacters _startPlayer)
    {
        switch (_startPlayer)
        {
            case PlayerCharacters.Misako:
                return PlayerCharacters.Kyoko;
            case PlayerCharacters.Kyoko:
                return PlayerCharacters.Misako;
            case PlayerCharacters.Kunio:
                return PlayerCharacters.Riki;
            case PlayerCharacters.Riki:
                return PlayerCharacters.Kunio;
            default:
                return PlayerCharacters.Misako;
        }
    }

    /// <summary>
    /// Handler for LoadRequiredAssets.OnAllAssetsLoaded. It keeps this object across scene loads,
    /// then unsubscribes itself, so it runs once for each subscription made in OnEnable.
    /// </summary>
    protected void Init(GameObject[] _assets)
    {
        DontDestroyOnLoad(this);
        LoadRequiredAssets.OnAllAssetsLoaded -= Init;
    }

    /// <summary>
    /// Runs on each spawn event and once directly after the hook is installed. When one player is
    /// active, the other slot gets the partner of the active slot's character. For example,
    /// PlayerOneOnly with player 0 as Kyoko sets slot 1 to Misako. PlayerTwoOnly with player 1 as
    /// Riki sets slot 0 to Kunio.
    /// </summary>
    protected void OnPlayerSpawned(Player[] _spawnedPlayers)
    {
        if (_activePlayer != eActivePlayer.PlayerBoth)
        {
            int playerIndex = _activePlayer == eActivePlayer.PlayerTwoOnly ? 0 : 1;
            PlayerCharacters useCharacter = _activePlayer == eActivePlayer.PlayerTwoOnly ? _player1Character : _player0Character;
            useCharacter = GetSinglePlayerPartner(useCharacter);
            SetPlayerCharacter(playerIndex, useCharacter);
        }
    }

    /// <summary>
    /// The first wait includes MusicManager because SyncWithPersistentData calls
    /// MusicManager.instance directly.
    /// </summary>
    IEnumerator CoWaitForPlayerInfo()
    {
        // Wait for assets to load
        while (!LoadRequiredAssets.HasLoaded() || MusicManager.instance == null)
        {
            yield return null;
        }

        // Loading must come first, because the sync only copies the fields PersistentData holds.
        PersistentData.Instance.LoadAll();
        SyncWithPersistentData();

        // Relocalization runs after the saved VO and subtitle languages have been copied in.
        Localizer.instance.FindAllLocalizeables();
        Localizer.instance.OnRelocalize();

        while (PlayerManager.Instance == null)
        {
            yield return null;
        }

        // The hook catches later spawns. The direct call applies the partner rule to players that
        // spawned before the hook existed.
        PlayerManager.Instance.OnPlayersSpawned += OnPlayerSpawned;
        OnPlayerSpawned(PlayerManager.Instance.Players);

        FinishInit = true;
    }

    /// <summary>
    /// The coroutine starts on every enable, so re-enabling reruns the full load-and-sync sequence.
    /// OnDisable removes the spawn hook, so each pass installs it only once.
    /// </summary>
    protected void OnEnable()
    {
        StartCoroutine(CoWaitForPlayerInfo());

        if (_firstEnable)
        {
            instance = this;

            _firstEnable = false;
            // In single-player mode slot 1 starts as the partner of slot 0's character. Characters
            // outside the four pairs leave slot 1 at its serialized value.
            if (_singlePlayer == true)
            {
                switch (_player0Character)
                {
                    case PlayerCharacters.Misako:
                        _player1Character = PlayerCharacters.Kyoko;
                        break;
                    case PlayerCharacters.Kyoko:
                        _player1Character = PlayerCharacters.Misako;
                        break;
                    case PlayerCharacters.Kunio:
                        _player1Character = PlayerCharacters.Riki;
                        break;
                    case PlayerCharacters.Riki:
                        _player1Character = PlayerCharacters.Kunio;
                        break;
                }
            }
        }

        // Added again on each enable; Init removes it once it fires.
        LoadRequiredAssets.OnAllAssetsLoaded += Init;
    }

    /// <summary>
    /// Needs PlayerManager.Instance to exist when the component is disabled.
    /// </summary>
    protected void OnDisable()
    {
        PlayerManager.Instance.OnPlayersSpawned -= OnPlayerSpawned;
    }

    /// <summary>
    /// Copies every saved option except single-player mode and the characters into the fields. It
    /// then pushes volumes and rumble to MusicManager, RCGAudio and Rumble, which must already
    /// exist. Languages and subtitle settings are only stored here.
    /// </summary>
    public void SyncWithPersistentData()
    {
        _gameDifficulty = PersistentData.Instance.Difficulty;
        _friendlyFire = PersistentData.Instance.FriendlyFire;
        _voLanguage = PersistentData.Instance.VOLangauge;
        _subtitleLanguage = PersistentData.Instance.SubtitleLanguage;
        _showSubtitles = PersistentData.Instance.ShowSubtitles;
        _volumes.Music = PersistentData.Instance.MusicVolume;
        _volumes.Sfx = PersistentData.Instance.SoundVolume;
        _volumes.Vo = PersistentData.Instance.VoiceVolume;
        _textSpeed = PersistentData.Instance.TextSpeed;
        _rumbleOn = PersistentData.Instance.ControllerRumble;

        MusicManager.instance.SetVolume(_volumes.Music);
        RCGAudio.instance.SetSfxBusVolume(_volumes.Sfx);
        RCGAudio.instance.SetVOBusVolume(_volumes.Vo);

        Rumble.Enabled = _rumbleOn;
    }
}
