/*
 * Runs a guitar-rhythm boss encounter: it plays FMOD song, crowd and band events and spawns
 * guitar-button prefabs onto six string paths in timed rows. PlaySong picks one of three song
 * setups by phase, resets the row cursor and starts the song event. Update then advances timers
 * each frame, calls SpawnRow whenever the row interval elapses, and pauses or resumes the song
 * event as GameState moves between Paused and Regular. Row layouts come from a JSON file read by
 * the LoadSongs inspector button, which reverses each song's rows before storing them.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;

namespace VALLARIA
{
    public class NOIZE_GuitarStringManager : MonoBehaviour
    {
        /// <summary>
        /// Set by whichever manager was enabled most recently; OnDisable does not clear it.
        /// </summary>
        public static NOIZE_GuitarStringManager Instance;

        [BoxGroup("Song Loading")]
        [SerializeField] private string _pathToSongs = "Assets/StreamingAssets/NOIZE_Songs/NOIZE_Songs";

        [BoxGroup("Songs")]
        [SerializeField] protected NOIZE_GuitarSong _song0;
        [BoxGroup("Songs")]
        [SerializeField] protected NOIZE_GuitarSong _song1;
        [BoxGroup("Songs")]
        [SerializeField] protected NOIZE_GuitarSong _song2;
        [BoxGroup("Songs")]
        [EventRef]
        [SerializeField] protected string _bandIdleLoop = string.Empty;

        [BoxGroup("References")]
        [SerializeField] protected Transform _buttonSpawnParent;
        [BoxGroup("References")]
        [SerializeField] protected NOIZE_GuitarStringPath[] _stringPaths;
        [BoxGroup("References")]
        [SerializeField] protected NOIZE_Speaker[] _speakers;
        
        [BoxGroup("Prefabs")]
        [SerializeField] protected GameObject[] _guitarButtons;
        
        [BoxGroup("Crowd")]
        [SerializeField] protected float _crowdLoudVolume = 1;
        [BoxGroup("Crowd")]
        [SerializeField] protected float _crowdQuietVolume = 0.2f;
        [BoxGroup("Crowd")]
        [EventRef]
        [SerializeField] protected string _crowdIdleLoop = string.Empty;
        [BoxGroup("Crowd")]
        [EventRef]
        [SerializeField] protected string _crowdCheer = string.Empty;
        [BoxGroup("Crowd")]
        [EventRef]
        [SerializeField] protected string _crowdBoo = string.Empty;

        [SerializeField] protected float _speakerSpawnDelay = 0.1f;

        /// <summary>
        /// Seconds Update stays in its after-resume branch, holding the "noizeboss" parameter at
        /// .75, before switching it to .25. With 2, that is about 120 frames at 60 fps.
        /// </summary>
        [SerializeField] protected float _riffResumeSongTime;

        private NOIZE_GuitarSong _currentSong;
        /// <summary>
        /// Counts up to SongLength, and row spawning ends when it gets there.
        /// </summary>
        private float _songTimer;
        private float _timeBetweenButtonsTimer;
        private float _riffResumeSongTimer;
        private int _currentButtonRow;
        private bool _playingSong;
        /// <summary>
        /// Set on every Regular frame, so entering Paused plays the pause riff and pauses the song
        /// only once per pause.
        /// </summary>
        private bool _justPlaying;
        private bool _drumsOnly;
        /// <summary>
        /// When true, PlaySong keeps the row cursor and timers and plays FightingLoop, and Update
        /// skips the pause riff.
        /// </summary>
        private bool _instrumental;

        /// <summary>
        /// Clamped so a negative Inspector value reads as 0; for example, -0.5 gives 0.
        /// </summary>
        public float crowdLoudVolume => Mathf.Max(_crowdLoudVolume, 0);
        public float crowdQuietVolume => Mathf.Max(_crowdQuietVolume, 0);

        private FMOD.Studio.EventInstance _crowdCheerHandle;
        private FMOD.Studio.EventInstance _crowdBooHandle;
        private FMOD.Studio.EventInstance _currentPlayingSong;
        private FMOD.Studio.EventInstance _currentCrowdIdle;
        private FMOD.Studio.EventInstance _currentBandIdle;

        /// <summary>
        /// Reuses the instance created in Start, or creates one if StopCrowdIdle cleared it, then
        /// sets its parameter and starts it.
        /// </summary>
        public void PlayCrowdIdle(float volume = 1)
        {
            if (!string.IsNullOrEmpty(_crowdIdleLoop))
            {
                if (!_currentCrowdIdle.hasHandle())
                {
                    _currentCrowdIdle = RCGAudio.instance.CreateEventInstance(_crowdIdleLoop);
                }
                _currentCrowdIdle.setParameterValue("noizecrowdidle", volume);
                _currentCrowdIdle.start();
            }
        }

        /// <summary>
        /// Clearing the handle after the fade makes the next PlayCrowdIdle create a fresh instance.
        /// </summary>
        public void StopCrowdIdle()
        {
            if (_currentCrowdIdle.hasHandle())
            {
                _currentCrowdIdle.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _currentCrowdIdle.clearHandle();
            }
        }

        /// <summary>
        /// Does nothing when no crowd idle instance is held.
        /// </summary>
        public void SetCrowdIdleVolume(float volume)
        {
            if (_currentCrowdIdle.hasHandle())
            {
                _currentCrowdIdle.setParameterValue("noizecrowdidle", volume);
            }
        }

        /// <summary>
        /// Depends on Start having created the handle, and restarts that same instance on each
        /// call.
        /// </summary>
        public void PlayCrowdCheer()
        {
            if (_crowdCheerHandle.hasHandle())
            {
                _crowdCheerHandle.start();
            }
        }

        public void PlayBandIdle(float volume = 1)
        {
            if (_currentBandIdle.hasHandle())
            {
                _currentBandIdle.start();
            }
        }

        /// <summary>
        /// Stops at once with no fade, unlike the crowd idle loop.
        /// </summary>
        public void StopBandIdle()
        {
            if (_currentBandIdle.hasHandle())
            {
                _currentBandIdle.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                _currentBandIdle.clearHandle();
            }
        }

        public void PlayCrowdBoo()
        {
            if (_crowdBooHandle.hasHandle())
            {
                _crowdBooHandle.start();
            }
        }

        /// <summary>
        /// A phase outside 0 to 2 leaves _currentSong as it was.
        /// </summary>
        public void PlaySong(int _phase, bool _instrumental = false)
        {
            switch (_phase)
            {
                case 0:
                    _currentSong = _song0;
                    break;
                case 1:
                    _currentSong = _song1;
                    break;
                case 2:
                    _currentSong = _song2;
                    break;
            }

            this._instrumental = _instrumental;
            _playingSong = true;
            // An instrumental call keeps the row position, so the next non-instrumental call
            // starts the layout over.
            if (!_instrumental)
            {
                _currentButtonRow = 0;
                _songTimer = 0;
                _timeBetweenButtonsTimer = 0;
            }

            // Level music is stopped before the boss song event is created and started.
            MusicManager.instance.StopLevelMusic();
            _currentPlayingSong = RCGAudio.instance.CreateEventInstance(_instrumental ? _currentSong.FightingLoop : _currentSong.SongToPlay);
            _currentPlayingSong.start();
            // Starts at .25, the same value Update's normal-play branch keeps.
            _currentPlayingSong.setParameterValue("noizeboss", .25f);
        }

        /// <summary>
        /// Sets the parameter to .75. _drumsOnly stops Update's second branch from putting it back
        /// to .25 until the riff window in the third branch clears the flag.
        /// </summary>
        public void SetDrumsOnly()
        {
            _currentPlayingSong.setParameterValue("noizeboss", .75f);
            _drumsOnly = true;
            print("DRUMS ONLY MODE PLZ");
        }


        /// <summary>
        /// Clears the playing and drums-only flags, fades the song event out and releases it.
        /// _instrumental and the row cursor stay as they are.
        /// </summary>
        public void StopSong()
        {
            _playingSong = false;
            _drumsOnly = false;
            _currentPlayingSong.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _currentPlayingSong.release();
        }

        /// <summary>
        /// Plays the current song's pause riff if one is set. Passing false resets the resume
        /// timer, so Update spends another _riffResumeSongTime seconds in its third branch.
        /// </summary>
        public void PlayRiff(bool _pause)
        {
            if (_currentSong != null && !string.IsNullOrEmpty(_currentSong.OnPauseRiff))
            {
                RCGAudio.instance.PlayOneShot(_currentSong.OnPauseRiff, Vector3.zero);
            }

            if (!_pause)
            {
                _riffResumeSongTimer = 0;
            }
        }

        /// <summary>
        /// Spawns one button per "x" in the current row, then advances the row cursor.
        /// </summary>
        private void SpawnRow()
        {
            // An empty layout switches to _song0. If that is empty too, the next check returns
            // right away because 0 >= 0.
            if (_currentSong.ButtonLayout.Length == 0)
            {
                _currentSong = _song0;
            }
            // Past the last row nothing spawns and the cursor stays put, so later calls do nothing
            // until PlaySong resets it.
            if (_currentButtonRow >= _currentSong.ButtonLayout.Length)
            {
                return;
            }

            var row = _currentSong.ButtonLayout[_currentButtonRow];

            string stringValueResult = string.Empty;
            for (int iDX = 0; iDX < 6; iDX++)
            {
                // Reads the fields String1 to String6 by name through reflection, so iDX 0 reads
                // String1.
                stringValueResult = row.GetType().GetField("String" + (iDX + 1)).GetValue(row) as string;

                // "o" marks an empty slot. Any value other than "o" or "x" also spawns nothing.
                if (stringValueResult.Equals("o"))
                {
                    continue;
                }
                else if (stringValueResult.Equals("x"))
                {
                    var buttonPrefab = iDX >= 0 && iDX < _guitarButtons.Length ? _guitarButtons[iDX] : null;

                    if (buttonPrefab != null)
                    {
                        // Created far off-screen under _buttonSpawnParent. SetPath gets the string
                        // path to use.
                        var newButton = Instantiate(buttonPrefab,
                                                    new Vector3(999, 999, 999),
                                                    Quaternion.identity,
                                                    _buttonSpawnParent);
                        var comp = newButton.GetComponent<NOIZE_GuitarButton>();
                        // Each button receives this manager, the path for its string and the
                        // song's button speed.
                        comp.SetPath(this, _stringPaths[iDX], _currentSong.SpeedOfButtons);
                    }
                }
            }

            // The cursor advances even when the row spawned no buttons.
            _currentButtonRow++;
        }

        public void SpawnSpeakers()
        {
            StartCoroutine(CoSpawnSpeakers());
        }

        public void DespawnSpeakers()
        {
            StartCoroutine(CoDespawnSpeakers());
        }

        /// <summary>
        /// Waits out the delay even for null entries, so gaps in the array still take time.
        /// </summary>
        private IEnumerator CoSpawnSpeakers()
        {
            for (int i = _speakers.Length - 1; i >= 0; i--)
            {
                if (_speakers[i])
                {
                    _speakers[i].Spawn();
                }
                yield return new WaitForSeconds(_speakerSpawnDelay);
            }
        }
        
        /// <summary>
        /// Only speakers that are present and active are despawned, while the delay is still paid
        /// for every index.
        /// </summary>
        private IEnumerator CoDespawnSpeakers()
        {
            for (int i = _speakers.Length - 1; i >= 0; i--)
            {
                if (_speakers[i] && _speakers[i].isActive)
                {
                    _speakers[i].Despawn();
                }
                yield return new WaitForSeconds(_speakerSpawnDelay);
            }

            yield return null;
        }

        // Bad knockoff guitar hero mechanic
        private void Update()
        {
            if (_playingSong)
            {
                _songTimer += Time.deltaTime;

                // Ends row spawning only; the FMOD song event keeps playing until StopSong.
                if (_songTimer >= _currentSong.SongLength)
                {
                    _playingSong = false;
                    return;
                }

                _timeBetweenButtonsTimer += Time.deltaTime;
                // With TimeBetweenButtonRows at 0.5, the first row spawns half a second in.
                // Resetting to 0 discards any overshoot past the interval.
                if (_timeBetweenButtonsTimer >= _currentSong.TimeBetweenButtonRows)
                {
                    _timeBetweenButtonsTimer = 0;

                    SpawnRow();
                }

                // Pause handling runs after spawning, so a row can still spawn on the frame the
                // game pauses.
                if (GameState.CurrentState == GameStates.Paused)
                {
                    // Runs once per pause: plays the riff, lowers crowd volume to .75, sets the
                    // parameter to .75 and pauses the song if it is playing.
                    if (_justPlaying && !_instrumental)
                    {
                        _justPlaying = false;
                        RCGAudio.instance.PlayOneShot(_currentSong.OnPauseRiff, Vector3.zero);

                        _currentCrowdIdle.setVolume(.75f);
                        _currentPlayingSong.setParameterValue("noizeboss", .75f);
                        bool _isPaused = false;
                        _currentPlayingSong.getPaused(ref _isPaused);
                        if (!_isPaused)
                        {
                            _currentPlayingSong.setPaused(true);
                        }
                    }
                }
                else if (GameState.CurrentState == GameStates.Regular &&
                         _riffResumeSongTimer >= _riffResumeSongTime && !_drumsOnly)
                {
                    // Normal play: the riff window has passed and drums-only is off. The crowd
                    // goes back to full volume, the parameter to .25, and the song is unpaused.
                    _justPlaying = true;
                    _currentCrowdIdle.setVolume(1f);
                    _currentPlayingSong.setParameterValue("noizeboss", .25f);
                    bool _isPaused = false;
                    _currentPlayingSong.getPaused(ref _isPaused);
                    if (_isPaused)
                    {
                        _currentPlayingSong.setPaused(false);
                    }
                }
                else if (GameState.CurrentState == GameStates.Regular && _riffResumeSongTimer < _riffResumeSongTime)
                {
                    // Riff window: the song resumes with the parameter at .75 while the resume
                    // timer counts toward _riffResumeSongTime.
                    _justPlaying = true;
                    _currentCrowdIdle.setVolume(1f);
                    _currentPlayingSong.setParameterValue("noizeboss", .75f);
                    bool _isPaused = false;
                    _currentPlayingSong.getPaused(ref _isPaused);
                    if (_isPaused)
                    {
                        _currentPlayingSong.setPaused(false);
                    }

                    _riffResumeSongTimer += Time.deltaTime;
                    if (_riffResumeSongTimer >= _riffResumeSongTime)
                    {
                        // When the window ends, drums-only is cleared, so the next Regular frame
                        // takes the normal-play branch.
                        _drumsOnly = false;
                    }
                }
            }
        }

        // Start is called before the first frame update
        private void Start()
        {
            // Creates the boo, cheer and crowd idle instances that PlayCrowdBoo, PlayCrowdCheer
            // and PlayCrowdIdle reuse.
            _crowdBooHandle = RCGAudio.instance.CreateEventInstance(_crowdBoo);
            _crowdCheerHandle = RCGAudio.instance.CreateEventInstance(_crowdCheer);
            _currentCrowdIdle = RCGAudio.instance.CreateEventInstance(_crowdIdleLoop);
        }

        private void OnEnable()
        {
            Instance = this;
        }

        /// <summary>
        /// Boo and cheer stop at once and the loops fade out. Active speakers are despawned
        /// directly, without the coroutine's delay.
        /// </summary>
        private void OnDisable()
        {
            _crowdBooHandle.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _crowdCheerHandle.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _currentBandIdle.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _currentCrowdIdle.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _currentPlayingSong.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            
            for (int i = _speakers.Length - 1; i >= 0; i--)
            {
                if (_speakers[i] && _speakers[i].isActive)
                {
                    _speakers[i].Despawn();
                }
            }
        }

        /// <summary>
        /// Does the same stops and speaker despawns as OnDisable.
        /// </summary>
        private void OnDestroy()
        {
            _crowdBooHandle.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _crowdCheerHandle.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _currentBandIdle.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _currentCrowdIdle.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _currentPlayingSong.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            
            for (int i = _speakers.Length - 1; i >= 0; i--)
            {
                if (_speakers[i] && _speakers[i].isActive)
                {
                    _speakers[i].Despawn();
                }
            }
        }

        /// <summary>
        /// Setup for one song phase: its button rows, timing, and FMOD event paths.
        /// </summary>
        [Serializable]
        protected class NOIZE_GuitarSong
        {
            /// <summary>
            /// Consumed from index 0 upward by SpawnRow, one row per TimeBetweenButtonRows seconds.
            /// </summary>
            public NOIZE_GuitarHeroSongLine[] ButtonLayout;
            /// <summary>
            /// Seconds of Update time after which rows stop spawning.
            /// </summary>
            public float SongLength;
            public float TimeBetweenButtonRows;
            /// <summary>
            /// Passed to each spawned button's SetPath.
            /// </summary>
            public float SpeedOfButtons;
            [EventRef]
            public string SongToPlay;
            [EventRef]
            public string FightingLoop;
            [EventRef]
            public string OnPauseRiff;
        }

        /// <summary>
        /// Inspector button that replaces the three songs' ButtonLayout arrays with rows read from
        /// the JSON file; the other song fields are left as they are.
        /// </summary>
        [Button("Load Songs")]
        void LoadSongs()
        {
            var song0 = Path.Combine(Application.streamingAssetsPath, _pathToSongs);

            if (File.Exists(song0))
            {
                string dataAsJson = File.ReadAllText(song0);
                NOIZE_GuitarHeroSongs loadedData = JsonUtility.FromJson<NOIZE_GuitarHeroSongs>(dataAsJson);

                // Reversing puts the file's last row first, so SpawnRow's first row is the file's
                // bottom row.
                loadedData.ReverseTheGuys();

                for (int iDX = 0; iDX < 3; iDX++)
                {
                    // Reads the fields Song0 to Song2 by name through reflection, so iDX picks the
                    // matching array.
                    var song = loadedData.GetType().GetField("Song" + iDX).GetValue(loadedData) as NOIZE_GuitarHeroSongLine[];
                    
                    switch (iDX)
                    {
                        case 0:
                            _song0.ButtonLayout = song;
                            break;
                        case 1:
                            _song1.ButtonLayout = song;
                            break;
                        case 2:
                            _song2.ButtonLayout = song;
                            break;
                    }
                }
                
            }
            else
            {
                // Logs the full combined path when no file is found, and leaves the songs
                // unchanged.
                Debug.LogError(song0 + " not found! Please double chekc the file path");
            }
        }

        /// <summary>
        /// Matches the JSON file's shape: keys Song0, Song1 and Song2 each hold an array of rows.
        /// </summary>
        [Serializable]
        public class NOIZE_GuitarHeroSongs
        {
            public NOIZE_GuitarHeroSongLine[] Song0;
            public NOIZE_GuitarHeroSongLine[] Song1;
            public NOIZE_GuitarHeroSongLine[] Song2;

            /// <summary>
            /// Reverses each array in place.
            /// </summary>
            public void ReverseTheGuys()
            {
                Array.Reverse(Song0);
                Array.Reverse(Song1);
                Array.Reverse(Song2);
            }
        }

        /// <summary>
        /// One row of the chart. SpawnRow reads String1 to String6 as "o" or "x", and FullRow is
        /// not read here.
        /// </summary>
        [Serializable]
        public class NOIZE_GuitarHeroSongLine
        {
            public string FullRow;
            public string String1;
            public string String2;
            public string String3;
            public string String4;
            public string String5;
            public string String6;
        }
    }
}
