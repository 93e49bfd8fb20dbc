/*
 * Turns each player's PlayerInput state into menu events, once per press, and tracks which
 * UI_InputSelectable each player currently has selected. Screens subscribe to these events.
 * Handlers get ref parameters: through them they can replace the player's selection, ask for the
 * matching sound by setting _makeSound, or flag an internal move. OnEnable sizes the per-player
 * latch arrays. CoInitSelectables fills the selections one frame later from the screen manager's
 * current screen. Update then runs a fixed sequence of checks for each player. A held direction
 * auto-repeats through CheckInputDelay. A sound name that was just played is suppressed until
 * _minSoundDelay has passed.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using System.Collections.Generic;
using FMODUnity;

public class UI_InputSystem : MonoBehaviour {

    #region delegate/events
    /// <summary>
    /// Handlers may write a new selectable into the array slot passed by ref, set _makeSound, or
    /// set _internalMove to keep the move direction alive even when no move happened.
    /// </summary>
    public delegate void PlayerMovementEvent( int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove );
    public delegate void PlayerMoveReleaseEvent( int _player, ref bool _makeSound );
    public delegate void PlayerSelectionEvent( int _player, UI_InputSelectable _selectable, ref bool _makeSound );
    public delegate void PlayerXPressEvent( int _player, UI_InputSelectable _selectable, ref bool _makeSound );
    public delegate void PlayerHitStartEvent( int _player, ref bool _makeSound );
    public delegate void PlayerHitTriggerEvent( int _player, ref bool _makeSound );

    /// <summary>
    /// Used as a dry run: any selectable it writes is put back afterwards, and it only decides
    /// whether OnPlayerMoved is raised.
    /// </summary>
    public event PlayerMovementEvent OnPlayerMovedDoubleCheck;
    public event PlayerMovementEvent OnPlayerMoved;
    public event PlayerMoveReleaseEvent OnPlayerHorizontalReleased;
    public event PlayerMoveReleaseEvent OnPlayerVerticalReleased;
    public event PlayerSelectionEvent OnPlayerSelected;
    public event PlayerXPressEvent OnPlayerXPress;
    public event PlayerSelectionEvent OnPlayerDeselect;
    public event PlayerHitStartEvent OnPlayerHitStart;
    public event PlayerHitTriggerEvent OnPlayerHitTriggerLeft;
    public event PlayerHitTriggerEvent OnPlayerHitTriggerRight;
    #endregion

    #region e comp.
    // Control the delay for of in between each of the 2 inputs
    [System.Serializable]
    class InputSoundDelayContainer {
        public string SoundName;
        public float SoundTime;
    }

    #endregion

    #region f/p

    [BoxGroup( "Player Data" )]
    [ReorderableList]
    [SerializeField]
    private PlayerInput[] _playerInputs = null;


    /// <summary>
    /// Unscaled seconds a direction must be held before auto-repeat begins.
    /// </summary>
    [BoxGroup( "Scroll Delay" )]
    [SerializeField]
    private float _scrollDelayTime;
    /// <summary>
    /// Base interval between repeats. The actual interval is _tickDelayCurve(tickCount /
    /// _tickCountMax) * this, so the curve can speed up or slow down a long hold. Example: base
    /// 0.2, max 10, curve 0.5 at 1 gives 0.1 s per tick after ten ticks.
    /// </summary>
    [BoxGroup( "Scroll Delay" )]
    [SerializeField]
    private float _tickDelayTime;
    [BoxGroup( "Scroll Delay" )]
    [SerializeField]
    private float _tickCountMax;
    [BoxGroup( "Scroll Delay" )]
    [SerializeField]
    private AnimationCurve _tickDelayCurve;

    [BoxGroup( "Sound Delay" )]
    [SerializeField]
    private float _minSoundDelay;


    [BoxGroup( "References" )]
    [SerializeField]
    private UI_ScreenManager _screenManager;


    [BoxGroup( "SFX" )]
    [EventRef]
    [SerializeField]
    private string _sfxNavigate;
    [BoxGroup( "SFX" )]
    [EventRef]
    [SerializeField]
    private string _sfxConfirm;
    [BoxGroup( "SFX" )]
    [EventRef]
    [SerializeField]
    private string _sfxReturn;
    [BoxGroup( "SFX" )]
    [EventRef]
    [SerializeField]
    private string _sfxCannot;

    /// <summary>
    /// All per-player arrays are recreated in OnEnable with one entry per PlayerInput. When this
    /// flag is true, triggers, moves, select and X press are skipped for that player, but return
    /// and start still run.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private bool[] _lockedPlayerInputs;
    /// <summary>
    /// Latch that allows only one move per press. It clears when both recorded axes are zero, or
    /// when a repeat tick fires.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private bool[] _justMoved;
    /// <summary>
    /// Direction seen last frame; a change from it is what triggers a move. The repeat tick zeroes
    /// it to force the next move.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private int[] _horizontalMovements;
    [SerializeField]
    [ReadOnly]
    private int[] _verticalMovements;

    /// <summary>
    /// Latch shared by CheckSelected and CheckPlayerXPress, released in Update once both the stored
    /// and live UI_Jump are false.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private bool[] _justSelected;
    [SerializeField]
    [ReadOnly]
    private bool[] _selections;

    /// <summary>
    /// Return latch and last UI_Special value, used the same way as the select pair.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private bool[] _justReturned;
    [SerializeField]
    [ReadOnly]
    private bool[] _returns;
    /// <summary>
    /// Allocated by CoInitSelectables; slots for players beyond the screen's PlayerCount stay null.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private UI_InputSelectable[] _currentSelectables = null;

    /// <summary>
    /// Start latch, and the start state seen last frame.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private bool[] _justHitSelect = null;
    [SerializeField]
    [ReadOnly]
    private bool[] _justHitSelections = null;

    /// <summary>
    /// Trigger latches and last-seen UI_Swap and UI_Block states, paired the same way as the start
    /// fields.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private bool[] _justHitTriggerRight;
    [SerializeField]
    [ReadOnly]
    private bool[] _justHitTriggersRight = null;

    [SerializeField]
    [ReadOnly]
    private bool[] _justHitTriggerLeft = null;
    [SerializeField]
    [ReadOnly]
    private bool[] _justHitTriggersLeft = null;

    /// <summary>
    /// These two are single values, not per player, so every player's loop iteration reads and
    /// writes the same direction.
    /// </summary>
    private Vector2 _currentMoveDirection = Vector2.zero;
    private Vector2 _previousDelayedDirection = Vector2.zero;
    /// <summary>
    /// Set when a select, X press, return, start or trigger handler runs. The next CheckInputDelay
    /// then resets all repeat state and clears it, and fading also clears it.
    /// </summary>
    private bool _justInputted = default( bool );
    private bool _canReceiveInput = true;
    /// <summary>
    /// Written by handlers through ref and consumed by the next PlayOneShot, which always clears
    /// it.
    /// </summary>
    private bool _makeSound = default( bool );
    private bool _internalMove = default( bool );
    /// <summary>
    /// Repeat timers, each with two entries and indexed by player.
    /// </summary>
    private float[] _scrollDelayTimers = new float[2];
    private float[] _tickDelayTimers = new float[2];
    private float[] _tickCount = new float[2];
    private List<InputSoundDelayContainer> _soundDelayList = new List<InputSoundDelayContainer>();
    #endregion

    #region properties
    public UI_ScreenManager ScreenManager {
        get {
            return _screenManager;
        }
    }
    public bool CanReceiveInput {
        get {
            return _canReceiveInput;
        }
    }

    public string SFXNavigate {
        get {
            return _sfxNavigate;
        }
    }

    public string SFXConfirm {
        get {
            return _sfxConfirm;
        }
    }

    public string SFXReturn {
        get {
            return _sfxReturn;
        }
    }

    public string SFXCannot {
        get {
            return _sfxCannot;
        }
    }
    #endregion

    #region p funcs



    // Use this for initialization
    void OnEnable() {
        // Recreating every array on each enable also clears all latches and locks.
        _lockedPlayerInputs = new bool[_playerInputs.Length];
        _justMoved = new bool[_playerInputs.Length];
        _horizontalMovements = new int[_playerInputs.Length];
        _verticalMovements = new int[_playerInputs.Length];
        _justSelected = new bool[_playerInputs.Length];
        _selections = new bool[_playerInputs.Length];
        _justReturned = new bool[_playerInputs.Length];
        _returns = new bool[_playerInputs.Length];
        _justHitSelect = new bool[_playerInputs.Length];
        _justHitSelections = new bool[_playerInputs.Length];
        _justHitTriggerLeft = new bool[_playerInputs.Length];
        _justHitTriggersLeft = new bool[_playerInputs.Length];
        _justHitTriggerRight = new bool[_playerInputs.Length];
        _justHitTriggersRight = new bool[_playerInputs.Length];

        StartCoroutine( CoInitSelectables() );
    }

    /// <summary>
    /// Clears the select, return and start latches of player 0 only, then resets every non-null
    /// PlayerInput.
    /// </summary>
    public void ResetPlayerInputs() {
        _justReturned[0] = false;
        _justSelected[0] = false;
        _justHitSelect[0] = false;
        _returns[0] = false;
        _selections[0] = false;
        _justHitSelections[0] = false;

        if ( _playerInputs != null ) {
            for ( int i = 0; i < _playerInputs.Length; ++i ) {
                if ( _playerInputs[i] != null ) {
                    _playerInputs[i].ResetDebugMenuInput();
                }
            }
        }
    }


    /// <summary>
    /// Plays only when _makeSound is set, either by a handler or by _forceMakeSound. If the name is
    /// still in _soundDelayList nothing plays, but _makeSound is cleared anyway. Example: a confirm
    /// sound requested again within _minSoundDelay is dropped.
    /// </summary>
    public void PlayOneShot( string _oneShot, bool _forceMakeSound = false ) {
        if ( _forceMakeSound ) {
            _makeSound = _forceMakeSound;
        }

        if ( _makeSound ) {

            InputSoundDelayContainer _soundContainer = new InputSoundDelayContainer();
            _soundContainer.SoundName = _oneShot;
            _soundContainer.SoundTime = 0;
            bool _new = true;
            for ( int i = 0; i < _soundDelayList.Count; ++i ) {
                if ( _soundDelayList[i].SoundName.Equals( _oneShot ) ) {
                    _new = false;
                }
            }
            if ( _new ) {
                RCGAudio.instance.PlayOneShot( _oneShot, Vector3.zero );
                _soundDelayList.Add( _soundContainer );
            }

            _makeSound = false;
        }
    }

    #region public funcs

    /// <summary>
    /// The flag takes effect at once, halting Update, while the PlayerInput components are switched
    /// 0.25 s later.
    /// </summary>
    public void ToggleCanReceiveInput( bool _input ) {
        _canReceiveInput = _input;
        StartCoroutine( CoTogglePlayerInput( _input ) );
    }

    // Used for switching back and fourth between inputs that would affect the same stick, for example map world and level select
    public bool IsPlayerLocked( int _player ) {
        return _lockedPlayerInputs[_player];
    }

    public void LockPlayerInput( int _player ) {
        _lockedPlayerInputs[_player] = true;
    }

    /// <summary>
    /// If the array is empty, which happens when no PlayerInputs were configured, it is replaced
    /// with two entries before writing.
    /// </summary>
    public void UnlockPlayerInput( int _player ) {
        if ( _lockedPlayerInputs.Length == 0 ) {
            _lockedPlayerInputs = new bool[2];
        }

        _lockedPlayerInputs[_player] = false;
    }

    /// <summary>
    /// Passing true locks every player and passing false unlocks every player.
    /// </summary>
    public void ToggleAllPlayerInput( bool _locked ) {
        for ( int i = 0; i < _lockedPlayerInputs.Length; i++ ) {
            _lockedPlayerInputs[i] = _locked;
        }
    }

    /// <summary>
    /// Sets every slot without calling HandleSelectableHover, unlike SetPlayerSelectable.
    /// </summary>
    public void ReassignStartSelectable( UI_InputSelectable _selectable ) {
        for ( int i = 0; i < _currentSelectables.Length; ++i ) {
            _currentSelectables[i] = _selectable;
        }
    }

    /// <summary>
    /// On single-input screens any player maps to 0. On multi-input screens, players past
    /// PlayerCount are ignored: with PlayerCount 1, _player 1 returns early. _forceBoth writes
    /// every slot and sends a hover for each.
    /// </summary>
    public void SetPlayerSelectable( int _player, UI_InputSelectable _selectable, bool _forceBoth = false ) {
        if ( _currentSelectables.Length == 0 ) {
            return;
        }

        if ( _screenManager.CurrentScreen.AllowMultipleInputs ) {
            if ( _player > _screenManager.CurrentScreen.PlayerCount - 1 ) {
                return;
            }
        }
        else {
            _player = 0;
        }

        if ( _forceBoth ) {
            for ( int i = 0; i < _currentSelectables.Length; ++i ) {
                _currentSelectables[i] = _selectable;
                HandleSelectableHover( i );
            }
        }
        else {
            _currentSelectables[_player] = _selectable;
            HandleSelectableHover( _player );
        }
    }

    /// <summary>
    /// Entry i is i when player i currently has _selectable, otherwise -1. Example: only player 1
    /// on it gives [-1, 1].
    /// </summary>
    public int[] CheckStartSelection( UI_InputSelectable _selectable ) {
        int[] indicies = new int[_playerInputs.Length];
        for ( int i = 0; i < _currentSelectables.Length; ++i ) {
            indicies[i] = -1;
            if ( _currentSelectables[i] == _selectable ) {
                indicies[i] = i;
            }
        }

        return indicies;
    }
    #endregion

    /// <summary>
    /// Manage delay that is present when disableing a screen and then adding a button press the same frame,
    /// allowing for the next screen to trigger correctly
    /// </summary>
    /// <returns></returns>
    IEnumerator CoTogglePlayerInput( bool _enabled ) {
        // Realtime wait, so a Time.timeScale of 0 does not stall it.
        yield return new WaitForSecondsRealtime( 0.25f );

        for ( int i = 0; i < _playerInputs.Length; ++i ) {
            _playerInputs[i].enabled = _enabled;
        }
    }

    private void HandleSelectableHover( int _i ) {
        _screenManager.CurrentScreen.HandleSelectableHover( _i, _currentSelectables[_i] );
    }

    /// <summary>
    /// Waits one frame before reading the current screen. Slots for players beyond PlayerCount are
    /// skipped, and hover is sent only for non-null start selectables.
    /// </summary>
    IEnumerator CoInitSelectables() {
        yield return null;

        _currentSelectables = new UI_InputSelectable[_playerInputs.Length];

        for ( int i = 0; i < _playerInputs.Length; i++ ) {
            if ( i > _screenManager.CurrentScreen.PlayerCount - 1 ) {
                continue;
            }

            UI_InputSelectable _startSelectable = _screenManager.CurrentScreen.StartSelectable;

            _currentSelectables[i] = _startSelectable;
            if ( _currentSelectables[i] != null ) {
                HandleSelectableHover( i );
            }
        }
    }

    /// <summary>
    /// Skipped while the tutorial slide-in is open, and on diagonals. A move fires when the
    /// horizontal direction differs from last frame's and no move is latched. Returning to 0 does
    /// not fire, because the latch is still set on that frame.
    /// </summary>
    private void CheckHorizontalMove( int i ) {
        if ( UI_TutorialSlideIn.Instance != null && UI_TutorialSlideIn.Instance.Open ) {
            return;
        }

        if ( _playerInputs[i].UI_VerticalDir != 0 && _playerInputs[i].UI_HorizontalDir != 0 ) {
            return;
        }
        if ( _horizontalMovements[i] != _playerInputs[i].UI_HorizontalDir && !_justMoved[i] ) {
            _justMoved[i] = true;

            bool _move = true;

            if ( OnPlayerMovedDoubleCheck != null ) {
                UI_InputSelectable _previousSelectable = _currentSelectables[i];
                // The handler writes straight into the array slot. If it leaves the same item or
                // null, the real move is cancelled, and the slot is restored either way.
                OnPlayerMovedDoubleCheck( i, Vector2.right * _playerInputs[i].UI_HorizontalDir, ref _currentSelectables[i], ref _makeSound, ref _internalMove );

                if ( _currentSelectables[i] == _previousSelectable || _currentSelectables[i] == null ) {
                    _move = false;
                }

                _currentSelectables[i] = _previousSelectable;
            }

            if ( _move ) {
                if ( OnPlayerMoved != null ) {
                    UI_InputSelectable _previousSelectable = _currentSelectables[i];
                    // A null result keeps the old item, and hover is re-sent even when the
                    // selection did not change.
                    OnPlayerMoved( i, Vector2.right * _playerInputs[i].UI_HorizontalDir, ref _currentSelectables[i], ref _makeSound, ref _internalMove );
                    if ( _currentSelectables[i] == null ) {
                        _currentSelectables[i] = _previousSelectable;
                    }

                    _currentMoveDirection = Vector2.right * _playerInputs[i].UI_HorizontalDir;

                    HandleSelectableHover( i );
                }
            }
            else {
                // Zeroing the direction makes CheckInputDelay see a change and reset repeat
                // timing, unless a handler flagged an internal move.
                if ( _internalMove == false ) {
                    _currentMoveDirection = Vector2.zero;
                }
            }
        }
        // Recorded on every call, so the next frame compares against this frame's input.
        _horizontalMovements[i] = _playerInputs[i].UI_HorizontalDir;

        if ( OnPlayerHorizontalReleased != null ) {
            if ( _playerInputs[i].UI_HorizontalRelease ) {
                OnPlayerHorizontalReleased( i, ref _makeSound );
            }
        }

        // Called every frame; it makes no sound unless a handler set _makeSound.
        PlayOneShot( _sfxNavigate );
    }

    /// <summary>
    /// Mirrors CheckHorizontalMove on the vertical axis with Vector2.up. Because
    /// CheckHorizontalMove runs first in the same frame and may set the latch, a horizontal move
    /// blocks a vertical one.
    /// </summary>
    private void CheckVerticalMove( int i ) {
        if ( UI_TutorialSlideIn.Instance != null && UI_TutorialSlideIn.Instance.Open ) {
            return;
        }

        if ( _playerInputs[i].UI_VerticalDir != 0 && _playerInputs[i].UI_HorizontalDir != 0 ) {
            return;
        }

        if ( _verticalMovements[i] != _playerInputs[i].UI_VerticalDir && !_justMoved[i] ) {
            _justMoved[i] = true;

            bool _move = true;

            if ( OnPlayerMovedDoubleCheck != null ) {
                UI_InputSelectable _previousSelectable = _currentSelectables[i];
                OnPlayerMovedDoubleCheck( i, Vector2.up * _playerInputs[i].UI_VerticalDir, ref _currentSelectables[i], ref _makeSound, ref _internalMove );

                if ( _currentSelectables[i] == _previousSelectable || _currentSelectables[i] == null ) {
                    _move = false;
                }

                _currentSelectables[i] = _previousSelectable;
            }

            if ( _move ) {
                if ( OnPlayerMoved != null ) {
                    UI_InputSelectable _previousSelectable = _currentSelectables[i];
                    OnPlayerMoved( i, Vector2.up * _playerInputs[i].UI_VerticalDir, ref _currentSelectables[i], ref _makeSound, ref _internalMove );

                    if ( _currentSelectables[i] == null ) {
                        _currentSelectables[i] = _previousSelectable;
                    }

                    _currentMoveDirection = Vector2.up * _playerInputs[i].UI_VerticalDir;

                    HandleSelectableHover( i );
                }
            }
            else {
                if ( _internalMove == false ) {
                    _currentMoveDirection = Vector2.zero;
                }
            }
        }
        _verticalMovements[i] = _playerInputs[i].UI_VerticalDir;

        if ( OnPlayerVerticalReleased != null ) {
            if ( _playerInputs[i].UI_VerticalRelease ) {
                OnPlayerVerticalReleased( i, ref _makeSound );
            }
        }
        PlayOneShot( _sfxNavigate );
    }

    private void CheckInputDelay( int i ) {
        // Diagonal input, or a just-handled button press, clears all repeat state and the move
        // latch, so the held direction fires again as a fresh press.
        if ( _verticalMovements[i] != 0 && _horizontalMovements[i] != 0 || _justInputted ) {
            _currentMoveDirection = Vector2.zero;
            _tickCount[i] = 0;
            _scrollDelayTimers[i] = 0;
            _tickDelayTimers[i] = 0;
            _tickCount[i] = 0;
            _justMoved[i] = false;
            _verticalMovements[i] = 0;
            _horizontalMovements[i] = 0;
            _justInputted = false;
            return;
        }


        // Repeat timing only advances while some direction is recorded and the move direction is
        // unchanged since the previous call.
        if ( ( _verticalMovements[i] != 0 || _horizontalMovements[i] != 0 ) && _currentMoveDirection == _previousDelayedDirection ) {
            _scrollDelayTimers[i] += Time.unscaledDeltaTime;
            if ( _scrollDelayTimers[i] >= _scrollDelayTime ) {

                _tickDelayTimers[i] += Time.unscaledDeltaTime;
                // When a tick fires, the latch and the recorded axes are cleared, so the next
                // frame's move checks see a change and raise another move.
                if ( _tickDelayTimers[i] >= _tickDelayCurve.Evaluate( _tickCount[i] / _tickCountMax ) * _tickDelayTime ) {
                    _tickCount[i]++;
                    _justMoved[i] = false;

                    _verticalMovements[i] = 0;
                    _horizontalMovements[i] = 0;
                    _tickDelayTimers[i] = 0;
                }
            }
        }
        else {
            _scrollDelayTimers[i] = 0;
            // Priming the tick timer to the full interval makes the first repeat fire as soon as
            // the scroll delay passes, provided the curve at 0 is 1 or less.
            _tickDelayTimers[i] = _tickDelayTime;
            _tickCount[i] = 0;
        }

        _previousDelayedDirection = _currentMoveDirection;
    }


    /// <summary>
    /// Fires on a UI_Jump change while unlatched, and passes PlayerID rather than the index.
    /// _justInputted is set only when a subscriber exists.
    /// </summary>
    void CheckSelected( int i ) {
        if ( _selections[i] != _playerInputs[i].UI_Jump && !_justSelected[i] ) {
            _justSelected[i] = true;
            if ( OnPlayerSelected != null ) {
                OnPlayerSelected( _playerInputs[i].PlayerID, _currentSelectables[i], ref _makeSound );
                _justInputted = true;
            }
        }

        _selections[i] = _playerInputs[i].UI_Jump;

        PlayOneShot( _sfxConfirm );
    }

    /// <summary>
    /// Runs after CheckSelected and shares its latch, so if select and X fire in the same frame,
    /// only select is raised.
    /// </summary>
    void CheckPlayerXPress( int i ) {
        if ( _selections[i] != _playerInputs[i].UI_Quick && !_justSelected[i] ) {
            _justSelected[i] = true;
            if ( OnPlayerXPress != null ) {
                OnPlayerXPress( _playerInputs[i].PlayerID, _currentSelectables[i], ref _makeSound );
                _justInputted = true;
            }
        }

        _selections[i] = _playerInputs[i].UI_Jump;

        PlayOneShot( _sfxConfirm );
    }
    /// <summary>
    /// Resets each PlayerInput like ResetPlayerInputs, but leaves the latches alone.
    /// </summary>
    public void ResetPlayerInput_NoWait() {
        if ( _playerInputs != null ) {
            for ( int i = 0; i < _playerInputs.Length; ++i ) {
                if ( _playerInputs[i] != null ) {
                    _playerInputs[i].ResetDebugMenuInput();
                }
            }
        }
    }

    /// <summary>
    /// Raised only when the player has a selectable. Update calls this before the lock check, so
    /// locked players can still go back.
    /// </summary>
    void CheckReturned( int i ) {
        if ( _returns[i] != _playerInputs[i].UI_Special && !_justReturned[i] ) {
            _justReturned[i] = true;
            if ( _currentSelectables[i] != null ) {
                if ( OnPlayerDeselect != null ) {
                    OnPlayerDeselect( i, _currentSelectables[i], ref _makeSound );
                    _justInputted = true;
                }
            }
        }

        _returns[i] = _playerInputs[i].UI_Special;

        PlayOneShot( _sfxReturn );
    }

    /// <summary>
    /// Raised on a UI_StartInput change while unlatched; locked players reach it too.
    /// </summary>
    void CheckStart( int i ) {
        if ( _justHitSelections[i] != _playerInputs[i].UI_StartInput && !_justHitSelect[i] ) {
            _justHitSelect[i] = true;
            if ( OnPlayerHitStart != null ) {
                OnPlayerHitStart( i, ref _makeSound );
                _justInputted = true;
            }
        }

        _justHitSelections[i] = _playerInputs[i].UI_StartInput;

        PlayOneShot( _sfxConfirm );
    }

    /// <summary>
    /// Left fires on UI_Swap. Right fires on UI_Block only while UI_Swap is not held, so pressing
    /// both raises left alone.
    /// </summary>
    void CheckTriggers( int i ) {
        if ( _justHitTriggersLeft[i] != _playerInputs[i].UI_Swap && !_justHitTriggerLeft[i] ) {
            _justHitTriggerLeft[i] = true;
            if ( OnPlayerHitTriggerLeft != null ) {
                OnPlayerHitTriggerLeft( i, ref _makeSound );
                _justInputted = true;
            }
        }

        _justHitTriggersLeft[i] = _playerInputs[i].UI_Swap;

        if ( _justHitTriggersRight[i] != _playerInputs[i].UI_Block && !_justHitTriggerRight[i] && _playerInputs[i].UI_Swap == false ) {
            _justHitTriggerRight[i] = true;
            if ( OnPlayerHitTriggerRight != null ) {
                OnPlayerHitTriggerRight( i, ref _makeSound );
                _justInputted = true;
            }
        }

        _justHitTriggersRight[i] = _playerInputs[i].UI_Block;

        PlayOneShot( _sfxNavigate );
    }

    void HandleSoundDelays() {
        for ( int i = 0; i < _soundDelayList.Count; ++i ) {
            _soundDelayList[i].SoundTime += Time.unscaledDeltaTime;
            // RemoveAt shifts later entries down, so i-- keeps the next entry from being skipped.
            // Example: with a delay of 0.1, an entry lasts about six frames at 60 fps.
            if ( _soundDelayList[i].SoundTime >= _minSoundDelay ) {
                _soundDelayList.RemoveAt( i );
                i--;
            }
        }
    }

    void Update() {

        // The delay that happends when we disable and enable certain parts
        if ( !_canReceiveInput ) {
            return;
        }

        // During a screen fade, no checks run; only _justInputted is cleared.
        if ( _screenManager.Transitioner.Fading == false ) {
            if ( _currentSelectables.Length > 0 ) {
                for ( int i = 0; i < _playerInputs.Length; i++ ) {

                    // Skip players beyond the current screen's player count
                    if ( i > _screenManager.CurrentScreen.PlayerCount - 1 ) {
                        continue;
                    }

                    CheckReturned( i );

                    // A delay for calculations before the inputs are blocked
                    if ( !_lockedPlayerInputs[i] ) {
                        // make sure we make these controls diabled when we are in map, scuuuufffff :(
                        CheckTriggers( i );

                        // On a map screen with no selection, only triggers and start are
                        // processed. The trigger latches are released here because the continue
                        // skips the release code at the end of the loop.
                        if ( _currentSelectables[i] == null && _screenManager.CurrentScreen.ScreenName.Contains( "Map" ) ) {
                            if ( !_justHitTriggersLeft[i] && !_playerInputs[i].UI_Swap ) {
                                _justHitTriggerLeft[i] = false;
                            }

                            if ( !_justHitTriggersRight[i] && !_playerInputs[i].UI_Block ) {
                                _justHitTriggerRight[i] = false;
                            }

                            CheckStart( i );


                            continue;
                        }

                        // The screen manager is asked to reset the selection, and the move and
                        // select checks still run this frame.
                        if ( _currentSelectables[i] == null ) {
                            _screenManager.ResetCurrentSelectable();
                        }

                        CheckHorizontalMove( i );
                        CheckVerticalMove( i );
                        CheckInputDelay( i );
                        CheckSelected( i );
                        CheckPlayerXPress( i );
                    }

                    CheckStart( i );

                    // Each latch is released only when both its stored state and the live input
                    // are off, so a press must be let go before it can fire again.
                    if ( _horizontalMovements[i] == 0 && _verticalMovements[i] == 0 ) {
                        _justMoved[i] = false;
                    }

                    if ( !_selections[i] && !_playerInputs[i].UI_Jump ) {
                        _justSelected[i] = false;
                    }

                    if ( !_returns[i] && !_playerInputs[i].UI_Special ) {
                        _justReturned[i] = false;
                    }

                    if ( !_justHitSelections[i] && !_playerInputs[i].UI_StartInput ) {
                        _justHitSelect[i] = false;
                    }

                    if ( !_justHitTriggersLeft[i] && !_playerInputs[i].UI_Swap ) {
                        _justHitTriggerLeft[i] = false;
                    }

                    if ( !_justHitTriggersRight[i] && !_playerInputs[i].UI_Block ) {
                        _justHitTriggerRight[i] = false;
                    }
                }
            }
        }
        else {
            _justInputted = false;
        }

        // Also runs after a fade frame, so sound suppression keeps expiring during transitions.
        HandleSoundDelays();
    }
    #endregion
}
