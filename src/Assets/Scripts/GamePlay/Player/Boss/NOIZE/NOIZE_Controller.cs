/*
 * Runs a boss fight as a timed state machine. A phase holds ordered sequences of states. Each
 * frame, Update advances the current state's timer and either moves the boss along that state's
 * curves or fires its attack callback. When a state completes, HandleExitState picks the next
 * state and HandleEntryState runs its entry effects, such as choosing dash targets, setting
 * facing, and changing song and crowd audio. The stamina fraction selects one of three phases, and
 * falling to zero stamina switches to the death state with a real-time slow-motion ramp. Hit
 * reactions interrupt the current state, which is stored and later resumed with its timer where it
 * stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;

namespace VALLARIA
{
public class NOIZE_Controller : MonoBehaviour
{
    /// <summary>
    /// HandleEntryState switches on these values to run per-state entry effects, and values with no
    /// case there get none. HandleState checks for HitReaction, and HandleExitState checks for
    /// Tired and AxeSpin.
    /// </summary>
    public enum NOIZEEntityStates
    {
        PreBattle,
        Stage,
        StageSong,
        ExitStage,
        ExitDrop,
        ExitAttack,
        ExitStun,

        Dash,
        DashAttack,
        AxeSpin,
        AxeCatch,
        Slash,
        Riff,
        Idle,
        StageEnter,
        Portal,
        Taunt,
        Tired,
        PortalAttack,
        Dead,
        JumpStart,
        AxeCatchWait,
        JumpLand,
        HitReaction,
        Count,
    }

    public enum NOIZEEntityEntryConditional
    {
        Nothing,
        NearPlayer
    }

    [SerializeField] private RCG_Event _onDeathEvent = null;

    [BoxGroup("States")]
    [SerializeField] private NOIZE_State _hurtState;
    [BoxGroup("States")] 
    [SerializeField] private NOIZE_State _jumpState;
    [BoxGroup("States")]
    [SerializeField] private NOIZE_State _stageEnterState;
    [BoxGroup("States")]
    [SerializeField] private NOIZE_State _stageLandState;
    [BoxGroup("States")]
    [SerializeField] private NOIZE_State _deathState;


    [SerializeField] private NOIZE_StatePhases _phaseOne;
    [SerializeField] private NOIZE_StatePhases _phaseTwo;
    [SerializeField] private NOIZE_StatePhases _phaseThree;

    /// <summary>
    /// The state being ticked. It is taken from
    /// _currentPhase.Sequence[_sequenceCounter].States[_stateCounter], except when it is one of the
    /// standalone states (hurt, stage enter, stage land, death or a hit reaction).
    /// </summary>
    [SerializeField] private NOIZE_State _currentState;
    [SerializeField] private NOIZE_StatePhases _currentPhase;

    [BoxGroup("Positions")]
    [SerializeField] private NOIZE_DashPoint[] _dashPositions;

    [BoxGroup("References")]
    [SerializeField] private NOIZE_SlashTriggerVolume _slashAttackRangeTrigger;
    [BoxGroup("References")]
    [SerializeField] private NOIZE_ShockwaveController _shockwaveController;
    [BoxGroup("References")]
    [SerializeField] private NOIZE_GuitarStringManager _songManager;

    [BoxGroup("Prefabs")]
    [SerializeField] private float _riffOrbSpawnDelay = 0.05f;
    [BoxGroup("Prefabs")]
    [SerializeField] private GameObject _riffOrb;
    [BoxGroup("Prefabs")]
    [SerializeField] private GameObject _spinningAxe;
    [BoxGroup("Prefabs")]
    [SerializeField] private Vector3 _spinningAxeSpawnOffset;
    [BoxGroup("Prefabs")]
    [SerializeField] private GameObject _portalIndicator;
    [BoxGroup("Prefabs")]
    [SerializeField] private GameObject _portalShockwaveAttack;


    [BoxGroup("SFX")]
    [SerializeField, FMODUnity.EventRef] protected string _jumpOffStage = string.Empty;
    [BoxGroup("SFX")]
    [SerializeField, FMODUnity.EventRef] protected string _landHard = string.Empty;
    [BoxGroup("SFX")]
    [SerializeField, FMODUnity.EventRef] private string _riffPhaseTwoSFX = string.Empty;
    [BoxGroup("SFX")]
    [SerializeField, FMODUnity.EventRef] private string _riffPhaseThreeSFX = string.Empty;

    [BoxGroup("Death Slow-Mo")]
    [SerializeField] private float _slowMoTime;
    [BoxGroup("Death Slow-Mo")]
    [SerializeField] private AnimationCurve _slowMoCurve;
    [BoxGroup("Death Slow-Mo")]
    [SerializeField] private GameObject _slowMoParticles;

    [Header("DEBUG SERIALIZED FIELDS")]
    [SerializeField] private string _currentStateName;
    [SerializeField] private float _currentStateTime;
    /// <summary>
    /// Index of the sequence within _currentPhase that is playing. It wraps back to
    /// _currentPhase.RepeatsAt, not to zero.
    /// </summary>
    [SerializeField] private int _sequenceCounter;
    /// <summary>
    /// Index of the state within the current sequence. CheckExitToStage sets it to -1 so that the
    /// next normal advance lands on index 0.
    /// </summary>
    [SerializeField] private int _stateCounter;
    /// <summary>
    /// Set on AxeSpin entry. While it is true, Dash entries take their targets from
    /// _dashPointSequence instead of picking a random neighbour.
    /// </summary>
    private bool _doingAxeSpin;
    /// <summary>
    /// Set by CheckExitToStage and consumed when a Tired state ends, which routes the boss into
    /// _stageEnterState.
    /// </summary>
    private bool _goingBackToStage;

    /// <summary>
    /// Captured once the players exist. The PreBattle entry teleports the boss back here.
    /// </summary>
    private Vector3 _startBattleStartPosition;
    private NOIZE_Entity _entity;
    private List<Transform> _players;
    /// <summary>
    /// Chain of axe-grind points built on AxeSpin entry, then walked by _dashPointCounter on each
    /// following Dash entry and handed to the spawned spinning axe.
    /// </summary>
    private List<NOIZE_DashPoint> _dashPointSequence;
    private int _dashPointCounter;
    private int _dashDirection;
    private GameObject _spawnedSpinningAxe;
    private float _slowMoTimer;


    [BoxGroup("States HitReaction")]
    [SerializeField] private NOIZE_State _GetHitNormal_NoGuitar;
    [BoxGroup("States HitReaction")]
    [SerializeField] private NOIZE_State _GetHitMedium_NoGuitar;
    [BoxGroup("States HitReaction")]
    [SerializeField] private NOIZE_State _GetHitHeavy_NoGuitar;
    [BoxGroup("States HitReaction")]
    [SerializeField] private NOIZE_State _GetHitNormal_HasGuitar;
    [BoxGroup("States HitReaction")]
    [SerializeField] private NOIZE_State _GetHitMedium_HasGuitar;
    [BoxGroup("States HitReaction")]
    [SerializeField] private NOIZE_State _GetHitHeavy_HasGuitar;
    /// <summary>
    /// The state that a hit reaction interrupted. Only the current state's timer advances, so this
    /// state's timer stays frozen until it is restored.
    /// </summary>
    [SerializeField] private NOIZE_State _previousState;


    /// <summary>
    /// Forces the current state to finish on the next HandleState tick by pushing its timer far
    /// past TimeInState. If a hit reaction is playing, the interrupted state is restored first, so
    /// it is that state which gets skipped.
    /// </summary>
    public void NEXTSTATE()
    {
        if (_currentState.State == NOIZEEntityStates.HitReaction && _previousState != null)
        {
            _currentState = _previousState;
            _previousState = null;
        }
        _currentState.TimeInStateTimer =  999999;
    }
    /// <summary>
    /// Jumps straight to the first state of the next sequence and runs its entry. For example, with
    /// 3 sequences and RepeatsAt = 1, calling this from sequence 2 wraps to sequence 1, so sequence
    /// 0 never replays.
    /// </summary>
    public void NEXTSEQUENCE()
    {
        _sequenceCounter++;
        _stateCounter = 0;
        if (_sequenceCounter >= _currentPhase.Sequence.Count)
        {
            _sequenceCounter = _currentPhase.RepeatsAt;
            _stateCounter = 0;
            _currentPhase.ResetStates();
        }

        _currentState = _currentPhase.Sequence[_sequenceCounter].States[_stateCounter];
        _currentState.ChangeToThisState(transform.position);
        HandleEntryState(_currentState.State);
    }

    /// <summary>
    /// Cuts the current Stamina value to just under the next phase threshold and switches to the
    /// hurt state. For example, Stamina 100 with a percent above 0.75 becomes (int)(100 * 0.75 - 1)
    /// = 74. At or below 0.25 nothing is cut. The hurt state is assigned without resetting its
    /// timer or running entry logic.
    /// </summary>
    public void NEXTPHASE()
    {

        if (_entity.StaminaPercent > 0.75f)
        {
            float calc = _entity.Stamina;
            calc *= 0.75f;
            calc -= 1;
            _entity.Stamina = (int)calc;
        }
        else if (_entity.StaminaPercent <= 0.75f && _entity.StaminaPercent > 0.25f)
        {
            float calc = _entity.Stamina;
            calc *= 0.25f;
            calc -= 1;
            _entity.Stamina = (int)calc;
        }

        _currentState = _hurtState;

    }

    public void StartBattle()
    {
        _currentPhase = _phaseOne;
    }

    /// <summary>
    /// Returns the raw offset without the facing mirror that CoSpawnSpinningAxe applies to x.
    /// </summary>
    public Vector3 GetAxeGrabPosition()
    {
        return _spinningAxeSpawnOffset;
    }

    [BoxGroup("FloatingChasingObjectManager")]
    [SerializeField] private FloatingChasingObjectManager[] _FanSummon_Phase;

    /// <summary>
    /// The Co* methods take one string argument, which matches HandleState's StartCoroutine(name,
    /// argument) call for attack-state callbacks.
    /// </summary>
    public IEnumerator CoDoShockwave(string _arg)
    {

        _entity._ANIMATION_FormChange_AttackPlayerAndEnemies();
        _shockwaveController.TriggerWaves();

        yield break;

    }

    /// <summary>
    /// PhaseNumber 1 plays the phase-two riff sound and 2 plays the phase-three one; any other
    /// phase number plays none. _amount must parse as an integer, or int.Parse throws.
    /// </summary>
    public IEnumerator CoSpawnRiffOrbs(string _amount)
    {

        if (GetCurrentPhase().PhaseNumber == 1)
        {
            RCGAudio.instance.PlayOneShot(_riffPhaseTwoSFX);
        }
        else if (GetCurrentPhase().PhaseNumber == 2)
        {
            RCGAudio.instance.PlayOneShot(_riffPhaseThreeSFX);
        }

        int amount = int.Parse(_amount);

        for (int i = 0; i < amount; i++)
        {
            // Even indices fire with direction -1 and odd indices with +1. Only orbs from index 2
            // on get true as the first Init argument, so for 4 orbs the pairs are (false,-1),
            // (false,1), (true,-1), (true,1).
            int dir = 1;

            if (i % 2 == 0)
            {
                dir = -1;
            }

            // Each orb targets a randomly chosen player, so _players must hold at least one
            // transform.
            int randoPlayer = Random.Range(0, _players.Count);

            GameObject riffOrb = Instantiate(_riffOrb, transform.position, Quaternion.identity);
            riffOrb.GetComponent<NOIZE_RiffOrb>().Init(i > 1,dir,_players[randoPlayer]);


            // The delay also follows the last orb, so the coroutine ends one delay after the final
            // spawn.
            yield return new WaitForSeconds(_riffOrbSpawnDelay);
        }

        yield break;
    }

    public IEnumerator CoSpawnSpinningAxe(string _phase)
    {
        Vector3 spawnPosition = _spinningAxeSpawnOffset;
        // localScale.x is set to ±1 by dash facing, so this mirrors the spawn offset to the side
        // the boss faces.
        spawnPosition.x *= transform.localScale.x;

        _spawnedSpinningAxe = Instantiate(_spinningAxe,transform.position + spawnPosition, Quaternion.identity);

        // Hands the axe the grind-point chain built on AxeSpin entry, so the axe and the following
        // Dash states use the same points.
        _spawnedSpinningAxe.GetComponent<NOIZE_SpinningAxe>().Init(_dashPointSequence.ToArray(),this);
        yield break;
    }

    public IEnumerator CoDoPortalAttack(string _phase)
    {
        Instantiate(_portalShockwaveAttack, transform.position, Quaternion.identity,null);
        yield break;
    }


    /// <summary>
    /// Predicts where the current move state will end by evaluating its curves at 1, the same
    /// formula HandleState applies when timeAt reaches 1. The current state must be a
    /// NOIZE_State_Move for the cast to give a usable state.
    /// </summary>
    public IEnumerator CoIndicatePortalEntrance(string _phase)
    {
        NOIZE_State_Move state = _currentState as NOIZE_State_Move;

        Vector3 resultPosition = new Vector3();

        resultPosition.x = Mathf.LerpUnclamped(state.StartPosition.x, state.EndPosition.x, state.MoveCurveX.Evaluate(1));
        resultPosition.y = Mathf.LerpUnclamped(state.StartPosition.y, state.EndPosition.y, state.MoveCurveY.Evaluate(1));
        resultPosition.z = Mathf.LerpUnclamped(state.StartPosition.z, state.EndPosition.z, state.MoveCurveZ.Evaluate(1));

        Instantiate(_portalIndicator, resultPosition, Quaternion.identity, null);

        yield break;
    }

    /// <summary>
    /// Maps the stamina fraction to a phase: above 0.75 gives phase one, from above 0.25 up to 0.75
    /// gives phase two, and 0.25 or below gives phase three. For example, 0.5 selects _phaseTwo. A
    /// value matching no branch keeps the _phaseOne default.
    /// </summary>
    private NOIZE_StatePhases GetCurrentPhase()
    {
        NOIZE_StatePhases resultPhase = _phaseOne;

        if (_entity.StaminaPercent > 0.75f)
        {
            resultPhase = _phaseOne;
        }
        else if (_entity.StaminaPercent <= 0.75f && _entity.StaminaPercent > 0.25f)
        {
            resultPhase = _phaseTwo;
        }
        else if (_entity.StaminaPercent <= 0.25f)
        {
            resultPhase = _phaseThree;

        }
        return resultPhase;
    }

    /// <summary>
    /// Linear scan for the nearest dash point. The strict &lt; keeps the earlier index on ties. It
    /// expects _dashPositions to hold at least one point within the 999999 starting distance.
    /// </summary>
    private NOIZE_DashPoint GetClosestDashPoint()
    {
        float distance = 999999;
        int index = -1;

        for (int i = 0; i < _dashPositions.Length; i++)
        {
            float newDistance = Vector3.Distance(transform.position, _dashPositions[i].Position);

            if (newDistance < distance)
            {
                distance = newDistance;
                index = i;
            }
        }

        return _dashPositions[index];
    }
    /// <summary>
    /// Runs after a new state is assigned. It resets the state's timer and end-animation flag,
    /// starts its animation, posts any dialog line, and then applies the per-state entry effects
    /// below.
    /// </summary>
    private void HandleEntryState(NOIZEEntityStates _state)
    {
        // Rebuilds the player list when it is missing, empty or its first entry has become null.
        // If no player exists, the method returns before any entry logic runs, including the timer
        // reset.
        if(_players == null || _players.Count == 0 || _players[0] == null)
        {
            if (_players == null)
            {
                _players = new List<Transform>();
            }
            else
            {
                _players.Clear();
            }

            if(PlayerManager.Instance == null || PlayerManager.Instance.PlayerOne == null && PlayerManager.Instance.PlayerTwo == null)
                return;

            if(PlayerManager.Instance.PlayerOne != null)
            {
                _players.Add(PlayerManager.Instance.PlayerOne.transform);
            }

            if(PlayerManager.Instance.PlayerTwo != null)
            {
                _players.Add(PlayerManager.Instance.PlayerTwo.transform);
            }
        }

        NOIZE_State_Move moveState = _currentState as NOIZE_State_Move;

        _currentState.TimeInStateTimer = 0;
        _currentState.PlayingEndAnimation = false;
        _entity.PlayAnimation(_currentState.Animation.name);


        if (_currentState.HasDialogMessage)
        {
            if (!_currentState.RandomDialogMessage)
            {
                UI_DialogSystem.instance.AddDialogMessage("NOIZE", _currentState.DialogType, _currentState.DialogMessage);
            }else
            {
                // The random dialog index comes from a float Random.Range over the vector's x..y,
                // truncated to int.
                UI_DialogSystem.instance.AddDialogMessage("NOIZE", _currentState.DialogType, (int)Random.Range(_currentState.RandomDialogMessageRange.x, _currentState.RandomDialogMessageRange.y));
            }
        }

        switch(_currentState.State)
        {
            case NOIZEEntityStates.PreBattle:
                if (_songManager)
                {
                    _songManager.StopSong();
                    _songManager.PlayCrowdIdle(1);
                    _songManager.SetCrowdIdleVolume(_songManager.crowdQuietVolume);
                }
                // Snaps back to the position recorded when setup finished.
                transform.position = _startBattleStartPosition;
                break;
            case NOIZEEntityStates.Stage:
                if (_songManager)
                {
                    _songManager.StopSong();
                }
                
                break;
            case NOIZEEntityStates.StageSong:
                if (_songManager)
                {
                    _songManager.SpawnSpeakers();
                    _songManager.StopSong();
                    _songManager.StopBandIdle();
                    _songManager.PlaySong(_currentPhase.PhaseNumber);
                }
                break;
            case NOIZEEntityStates.ExitStage:
                if (_entity)
                {
                    _entity.m_ChangingPhase = false;
                }

                if (string.IsNullOrEmpty(_jumpOffStage) == false)
                {
                    RCGAudio.instance.PlayOneShot(_jumpOffStage);
                }

                _doingAxeSpin = false;

                if (_songManager)
                {
                    _songManager.PlayCrowdCheer();
                    _songManager.DespawnSpeakers();
                    _songManager.StopSong();
                }
                break;
            case NOIZEEntityStates.ExitDrop:
                // Targets the first player's x and z at ground height y = 0.
                moveState.EndPosition = _players[0].position;
                moveState.EndPosition.y = 0;
                moveState.EndPositionActual = moveState.EndPosition;
                if (_songManager)
                {
                    _songManager.PlaySong(_currentPhase.PhaseNumber, true);
                }
                break;
            case NOIZEEntityStates.ExitAttack:
                break;
            case NOIZEEntityStates.ExitStun:
                break; 
            case NOIZEEntityStates.JumpLand:
                if (string.IsNullOrEmpty(_landHard) == false)
                {
                    RCGAudio.instance.PlayOneShot(_landHard);
                }
                break;
            case NOIZEEntityStates.Dash:

                // Outside an axe spin the boss dashes to a random neighbour of its nearest point.
                // During a spin it takes the next point in the prebuilt chain and advances the
                // counter, so each Dash consumes one entry.
                if (!_doingAxeSpin)
                {
                    moveState.EndPosition = GetClosestDashPoint().GetRandomAdjacentPoint().Position;
                    moveState.EndPositionActual = moveState.EndPosition;
                }
                else
                {
                    moveState.EndPosition = _dashPointSequence[_dashPointCounter].Position;
                    _dashPointCounter++;
                }

                // Facing only changes when the horizontal gap exceeds 1 unit. scale.x becomes the
                // sign of (current x - target x), so dashing from x = 0 to x = 5 gives -1.
                if (Mathf.Abs(transform.position.x - moveState.EndPosition.x) > 1)
                {
                    _dashDirection = (int)Mathf.Sign(transform.position.x - moveState.EndPosition.x);

                    Vector3 scale = transform.localScale;
                    scale.x = _dashDirection;

                    transform.localScale = scale;
                }

                break;
            case NOIZEEntityStates.DashAttack:
                _doingAxeSpin = false;
                moveState.EndPosition = GetClosestDashPoint().GetRandomAdjacentPoint().Position;
                moveState.EndPositionActual = moveState.EndPosition;

                // DashAttack uses the negated sign from the Dash case, so the same 0 to 5 move
                // gives scale.x = +1. It also flips even on small gaps.
                _dashDirection = (int)Mathf.Sign(transform.position.x - moveState.EndPosition.x);

                Vector3 scale2 = transform.localScale;
                scale2.x = -_dashDirection;

                transform.localScale = scale2;
                break;
            case NOIZEEntityStates.AxeSpin:

                // In phase three, starting from an edge point flips facing before the spin.
                if(GetClosestDashPoint().IsEdgePoint && _currentPhase == _phaseThree)
                {
                    Vector3 tempScale = transform.localScale;
                    tempScale.x = -Mathf.Sign(tempScale.x);
                    transform.localScale = tempScale;
                }

                _doingAxeSpin = true;
                _dashPointCounter = 0;
                _dashPointSequence = new List<NOIZE_DashPoint>();
                // The chain always starts with one grind point next to the nearest dash point.
                // Each later entry is a neighbour of the previous one, giving 1 point in phase
                // one, 3 in phase two and 5 otherwise.
                _dashPointSequence.Add(GetClosestDashPoint().GetRandomAdjacentAxeGrindPoint());

                if (_currentPhase == _phaseOne)
                {
                    
                }else if(_currentPhase == _phaseTwo)
                {
                    _dashPointSequence.Add(_dashPointSequence[_dashPointSequence.Count - 1].GetRandomAdjacentAxeGrindPoint());
                    _dashPointSequence.Add(_dashPointSequence[_dashPointSequence.Count - 1].GetRandomAdjacentAxeGrindPoint());
                }
                else
                {
                    _dashPointSequence.Add(_dashPointSequence[_dashPointSequence.Count - 1].GetRandomAdjacentAxeGrindPoint());
                    _dashPointSequence.Add(_dashPointSequence[_dashPointSequence.Count - 1].GetRandomAdjacentAxeGrindPoint());
                    _dashPointSequence.Add(_dashPointSequence[_dashPointSequence.Count - 1].GetRandomAdjacentAxeGrindPoint());
                    _dashPointSequence.Add(_dashPointSequence[_dashPointSequence.Count - 1].GetRandomAdjacentAxeGrindPoint());
                }

                break;
            case NOIZEEntityStates.AxeCatch:
                _doingAxeSpin = false;
                break; 
            case NOIZEEntityStates.Slash:
                break;
            case NOIZEEntityStates.Riff:
                break;
            case NOIZEEntityStates.Idle:
                break;
            case NOIZEEntityStates.StageEnter:

                // The move starts from wherever the boss currently is, so the stage entrance works
                // from any arena position.
                moveState.StartPosition = transform.position;
                if (_songManager)
                {
                    _songManager.PlayCrowdIdle(1);
                    _songManager.SetCrowdIdleVolume(_songManager.crowdLoudVolume);
                    _songManager.PlayCrowdCheer();
                }

                break;
            case NOIZEEntityStates.Portal:
                // The portal destination is any dash point chosen at random, not only one near the
                // boss.
                moveState.EndPosition = _dashPositions[Random.Range(0,_dashPositions.Length)].Position;
                moveState.EndPositionActual = moveState.EndPosition;
                break;
            case NOIZEEntityStates.Taunt:
                break;
            case NOIZEEntityStates.Tired:
                if (_songManager)
                {
                    _songManager.StopSong();
                    _songManager.PlayBandIdle(1);
                    _songManager.PlayCrowdBoo();
                }
                break;
            case NOIZEEntityStates.PortalAttack:
                    break;
        }
    }

    /// <summary>
    /// Runs first in every Update. It lazily fills the entity and the first state in case Update
    /// runs before CoWaitForStart finishes, then copies the current state's Damageable flag to the
    /// entity each frame.
    /// </summary>
    private void HandleEntityCanDamage()
    {
        if(_entity == null)
        {
            _entity = GetComponent<NOIZE_Entity>();
        }

        if (_currentState == null)
        {
            _currentPhase = GetCurrentPhase();
            _currentState = _currentPhase.Sequence[0].States[0];
        }

        _entity.CanBeDamaged = _currentState.Damageable;
    }

    /// <summary>
    /// timeAt is the fraction of the state completed: for example, 0.5 s into a 2 s state gives
    /// 0.25. Move states follow their curves by this fraction, attack states fire their callback
    /// once, the end animation starts at its threshold, and reaching 1 hands over to
    /// HandleExitState.
    /// </summary>
    private void HandleState()
    {
        _currentState.TimeInStateTimer += Time.deltaTime;

        float timeAt = _currentState.TimeInStateTimer / _currentState.TimeInState;

        // When a hit reaction finishes, the interrupted state resumes, and timeAt is recomputed
        // from that state's frozen timer so it continues where it stopped.
        if (_currentState.State == NOIZEEntityStates.HitReaction && timeAt >= 1)
        {
            _currentState = _previousState;
            _previousState = null;

            timeAt = _currentState.TimeInStateTimer / _currentState.TimeInState;
        }


        if (_currentState is NOIZE_State_Move)
        {
            NOIZE_State_Move state = _currentState as NOIZE_State_Move;

            Vector3 resultPosition = new Vector3();

            resultPosition.x = Mathf.LerpUnclamped(state.StartPosition.x, state.EndPosition.x, state.MoveCurveX.Evaluate(timeAt));
            resultPosition.y = Mathf.LerpUnclamped(state.StartPosition.y, state.EndPosition.y, state.MoveCurveY.Evaluate(timeAt));
            resultPosition.z = Mathf.LerpUnclamped(state.StartPosition.z, state.EndPosition.z, state.MoveCurveZ.Evaluate(timeAt));

            transform.position = resultPosition;
        }
        if (_currentState is NOIZE_State_Attack)
        {
            NOIZE_State_Attack state = _currentState as NOIZE_State_Attack;

            // StartCoroutine with a string looks up a coroutine method of that name on this
            // component, such as the Co* methods here. CallbackCalled limits the call to once per
            // entry into the state.
            if(_currentState.TimeInStateTimer >= state.CallbackTime && string.IsNullOrEmpty(state.CallbackName) == false && state.CallbackCalled == false)
            {
                state.CallbackCalled = true;
                StartCoroutine(state.CallbackName, state.CallbackArgument);
            }
        }

        if (_currentState.HasEndAnimation && _currentState.TimeInStateTimer >= _currentState.TimeInStateEndAnimation && _currentState.PlayingEndAnimation == false)
        {
            _entity.PlayAnimation(_currentState.EndAnimation.name);
            _currentState.PlayingEndAnimation = true;
        }

        if (timeAt >= 1)
        {
            HandleExitState();
        }
    }

    /// <summary>
    /// Picks the next state in priority order. A Tired state ending while going back to stage leads
    /// to stage enter. Stage enter outside phase one leads to stage land. A guitar state ending
    /// while the entity is changing phase leads to the stage exit. Otherwise the sequence simply
    /// advances.
    /// </summary>
    private void HandleExitState()
    {

        if(_goingBackToStage && _currentState.State == NOIZEEntityStates.Tired)
        {
            _currentState = _stageEnterState;
            _currentState.ChangeToThisState(transform.position);
            HandleEntryState(_currentState.State);

            _goingBackToStage = false; 
            return;
        }
        else if(_currentState == _stageEnterState && _currentPhase != _phaseOne)
        {
            _currentState = _stageLandState;
            _currentState.ChangeToThisState(transform.position);
            HandleEntryState(_currentState.State);
            return;
        }

        if (_currentState.HasGuitar && _entity.m_ChangingPhase)
        {
            CheckExitToStage();
            return;
        }

        // Advances within the sequence, then moves on to the next sequence, then wraps to
        // RepeatsAt and clears every state's timer. After CheckExitToStage sets the counters to 0
        // and -1, this lands on the first state of sequence 0.
        _stateCounter++;
        if (_stateCounter >= _currentPhase.Sequence[_sequenceCounter].States.Length)
        {
            _sequenceCounter++;
            _stateCounter = 0;
        }
        if (_sequenceCounter >= _currentPhase.Sequence.Count)
        {
            _sequenceCounter = _currentPhase.RepeatsAt;
            _stateCounter = 0;
            _currentPhase.ResetStates();
        }

        // This checks the state that is ending, so fans are summoned after an axe spin finishes.
        // It must run before _currentState is reassigned below.
        if (_currentState.State == NOIZEEntityStates.AxeSpin)
        {
            SummonFans();
        }


        _currentState = _currentPhase.Sequence[_sequenceCounter].States[_stateCounter];
        _currentState.ChangeToThisState(transform.position);
        HandleEntryState(_currentState.State);
    }

    /// <summary>
    /// Resets the sequence position and reselects the phase from stamina. It then plays the hurt
    /// state, whose exit (if its State is Tired) leads through stage enter and, beyond phase one,
    /// stage land before the new phase's first state.
    /// </summary>
    private void CheckExitToStage()
    {
        if (_currentState.HasGuitar)
        {
            _entity.m_ChangingPhase = false;
            _sequenceCounter = 0;
            _stateCounter = -1;
            _goingBackToStage = true;
            _currentState = _hurtState;
            _currentPhase = GetCurrentPhase();

            HandleEntryState(_currentState.State);
        }
    }

    /// <summary>
    /// Reuses the axe spawned by an axe spin if it still exists. A destroyed Unity object compares
    /// equal to null, so a new axe is spawned in that case. Either axe is launched toward a random
    /// dash point.
    /// </summary>
    private void LaunchGuitar()
    {
        NOIZE_DashPoint rndPoint = _dashPositions[Random.Range(0, _dashPositions.Length)];

        if (_spawnedSpinningAxe == null)
        {
            GameObject axe = Instantiate(_spinningAxe, transform.position, Quaternion.identity);
            axe.GetComponent<NOIZE_SpinningAxe>().Launch(rndPoint.Position);
        }
        else
        {
            _spawnedSpinningAxe.GetComponent<NOIZE_SpinningAxe>().Launch(rndPoint.Position);
        }

    }

    /// <summary>
    /// Order matters here: damageability and the state tick run before the death check, so a frame
    /// that drops stamina to zero still finishes its normal tick first.
    /// </summary>
    void Update()
    {
        HandleEntityCanDamage();
        HandleState();

        _currentStateTime = _currentState ? _currentState.TimeInStateTimer :0;
        _currentStateName = _currentState ? _currentState.StateName :string.Empty;

        if (PlayerManager.Instance && _songManager)
        {
            Player player1 =  PlayerManager.Instance.PlayerOne;
            Player player2 = PlayerManager.Instance.PlayerTwo;

            // The song and crowd only stop when neither player exists alive. The empty branches
            // simply skip the stop.
            if(player1 && player1.IsDead == false)
            {
                
            }else if(player2 && player2.IsDead == false)
            {

            }
            else
            {
                _songManager.StopSong();
                _songManager.StopBandIdle();
                _songManager.StopCrowdIdle();
            }
        }

        // The check on the Dead state keeps this block to one run, provided _deathState's State is
        // Dead.
        if (_entity.Stamina <= 0 && _currentState.State != NOIZEEntityStates.Dead)
        { 

            _entity._ANIMATION_FormChange_AttackPlayerAndEnemies();

            LaunchGuitar();
            _currentState = _deathState;
            _currentState.TimeInStateTimer = 0;
            _currentState.PlayingEndAnimation = false;
            HandleEntryState(_currentState.State);

            GameObject particles = Instantiate(_slowMoParticles, Vector3.zero, Quaternion.identity, transform);
            particles.transform.localPosition = Vector3.zero;

            if (_songManager)
            {
                _songManager.SetCrowdIdleVolume(_songManager.crowdQuietVolume);
                _songManager.PlayRiff(false);
                _songManager.StopSong();
            }

            StartCoroutine(CoWaitAfterDeath());

            EventManager.instance.CallEvent(_onDeathEvent);
        }

        // The slow-mo ramp uses unscaled time, so it progresses even as timeScale drops. Once
        // _slowMoTimer reaches _slowMoTime, updates stop and timeScale keeps the last curve value.
        // Paused frames are skipped.
        if(_currentState != null && _currentState.State == NOIZEEntityStates.Dead && _slowMoTimer < _slowMoTime && GameState.CurrentState != GameStates.Paused)
        {
            _slowMoTimer += Time.unscaledDeltaTime;

            Time.timeScale = _slowMoCurve.Evaluate(_slowMoTimer / _slowMoTime);
        }

    }

    private IEnumerator CoWaitAfterDeath()
    {
        // WaitForSeconds counts scaled time, so the death slow-motion stretches this 5 second wait
        // in real time.
        yield return new WaitForSeconds(5);

        Singleton<UI_BossFightAnnouncer>.instance.ForcePortraits();
    }

    /// <summary>
    /// Polls once per frame until either player exists, then caches the entity and player
    /// transforms, picks the phase, clears the phase's state timers, and records the start
    /// position. The first state is assigned here without running its entry logic.
    /// </summary>
    private IEnumerator CoWaitForStart()
    {
        while (PlayerManager.Instance == null || PlayerManager.Instance.PlayerOne == null && PlayerManager.Instance.PlayerTwo == null)
        {
            yield return new WaitForEndOfFrame();
        }

        _entity = GetComponent<NOIZE_Entity>();
        _players = new List<Transform>();

        if (PlayerManager.Instance.PlayerOne != null)
        {
            _players.Add(PlayerManager.Instance.PlayerOne.transform);
        }
        if (PlayerManager.Instance.PlayerTwo != null)
        {
            _players.Add(PlayerManager.Instance.PlayerTwo.transform);
        }

        _currentPhase = GetCurrentPhase();
        _currentPhase.ResetStates();
        _currentState = _currentPhase.Sequence[0].States[0];

        _startBattleStartPosition = transform.position;
    }

    private void Start()
    {
        StartCoroutine(CoWaitForStart());
    }

    private void OnDestroy()
    {
        if (_songManager)
        {
            _songManager.StopSong();
            _songManager.StopBandIdle();
            _songManager.StopCrowdIdle();
        }
    }

    /// <summary>
    /// Maps each reaction type to one of three severities (Knockdown counts as normal, Blownback as
    /// heavy, AirBlownback as medium), using the guitar or no-guitar variant according to the
    /// current state's HasGuitar. If the chosen field is null, nothing changes.
    /// </summary>
    public void HitReaction(ReactionType hitType)
    {
        bool hasGuitar = _currentState.HasGuitar;
        NOIZE_State hitReactionState = null;

        switch (hitType)
        {
            case ReactionType.Normal:
                hitReactionState = hasGuitar ? _GetHitNormal_HasGuitar : _GetHitNormal_NoGuitar;
                break;
            case ReactionType.Medium:
                hitReactionState = hasGuitar ? _GetHitMedium_HasGuitar : _GetHitMedium_NoGuitar;
                break;
            case ReactionType.Heavy:
                hitReactionState = hasGuitar ? _GetHitHeavy_HasGuitar : _GetHitHeavy_NoGuitar;
                break;
            case ReactionType.Knockdown:
                hitReactionState = hasGuitar ? _GetHitNormal_HasGuitar : _GetHitNormal_NoGuitar;
                break;
            case ReactionType.Blownback:
                hitReactionState = hasGuitar ? _GetHitHeavy_HasGuitar : _GetHitHeavy_NoGuitar;
                break;
            case ReactionType.AirBlownback:
                hitReactionState = hasGuitar ? _GetHitMedium_HasGuitar : _GetHitMedium_NoGuitar;
                break;
            default:
                hitReactionState = hasGuitar ? _GetHitNormal_HasGuitar : _GetHitNormal_NoGuitar;
                break;
        }

        if (hitReactionState != null)
        {
            // A hit that lands during a hit reaction does not overwrite the saved state, so
            // chained hits still return to the state first interrupted.
            if(_currentState.State != NOIZEEntityStates.HitReaction)
            {
                _previousState = _currentState;
            }

            _currentState = hitReactionState;
            _currentState.TimeInStateTimer = 0;
            _currentState.PlayingEndAnimation = false;

            _entity.PlayAnimation(_currentState.Animation.name);
        }
    }

    /// <summary>
    /// The entity's health phase indexes the fan spawner array, and an index outside the array
    /// spawns nothing.
    /// </summary>
    private void SummonFans()
    {
        int healthphase = _entity.m_HealthPhase;

        if (healthphase < 0)
            return;

        if (healthphase >= _FanSummon_Phase.Length)
            return;

        _FanSummon_Phase[healthphase].SpawnOnAllPosition();
    }

    #region classes
    /// <summary>
    /// One boss phase: ordered state sequences that loop back to index RepeatsAt once the last
    /// sequence ends.
    /// </summary>
    [System.Serializable]
    public class NOIZE_StatePhases
    {
        public int PhaseNumber;
        public List<NOIZE_State_Sequence> Sequence;
        public int RepeatsAt;

        /// <summary>
        /// Clears the timer and end-animation flag of every state in every sequence. This runs
        /// whenever the phase wraps, so that states replay from the start.
        /// </summary>
        public void ResetStates()
        {
            for (int i = 0; i < Sequence.Count; i++)
            {
                for (int j = 0; j < Sequence[i].States.Length; j++)
                {
                    Sequence[i].States[j].TimeInStateTimer = 0;
                    Sequence[i].States[j].PlayingEndAnimation = false;
                }
            }
        }
    }

    [System.Serializable]
    public class NOIZE_State_Sequence
    {
        public string SequenceName;
        public NOIZE_State[] States;
    }

    #endregion
}
}
