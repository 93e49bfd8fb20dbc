/*
 * Runs a boss enemy's fight logic on top of BossBaseEntity. Each physics tick it sends the AI
 * toward rocks, starts phase changes and counts down to two special moves. A health-phase drop
 * sets m_bPhaseChange, which blocks damage until AttemptSpecialAttackAfterPhaseChange is called
 * and arms the special moves. Each special move goes from an attempt flag (set by the timer or by
 * outside callers) to an operating flag, which Start_ methods raise and End_ methods, coroutines
 * or TurnOffWorldBreaker_Operating clear; while it is raised, chasing attacks and new specials are
 * held back. World Breaker spawns debris, waits until it is gone, then drops rocks; Big Breath
 * pulls players toward the boss at a rising speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AI;
using NaughtyAttributes;
using FMODUnity;

namespace VALLARIA
{
    public class AboboEntity : BossBaseEntity
    {
        [BoxGroup("AboboEntity"), SerializeField]
        public AboboDebrisController m_DebrisController;

        [BoxGroup("AboboEntity"), SerializeField]
        private RuntimeAnimatorController AnimatorControllerPhase2;

        [BoxGroup("AboboEntity"), SerializeField]
        private AboboProjectileController[] m_ProjectileController;

        /// <summary>
        /// Number of AttackFinish calls between taunts, and the value the running counter is reset
        /// to when a taunt is scheduled.
        /// </summary>
        [BoxGroup("AboboEntity"), SerializeField]
        private int HowManyAttackBeforeTaunt = 4;

        /// <summary>
        /// Counts down in AttackFinish and is reset only when a taunt actually starts, so while a
        /// target stays close it sits at or below zero and every later attack tests the taunt
        /// again.
        /// </summary>
        private int HowManyAttackBeforeTauntCount = 4;

        [BoxGroup("AboboEntity"), SerializeField]
        private GameObject m_AntiAirHitbox;

        [BoxGroup("AboboEntity"), SerializeField]
        private GameObject m_AutoAttackHitbox;

        [BoxGroup("AboboEntity"), SerializeField]
        private CameraVFXController m_CameraVFXController;

        [BoxGroup("AboboEntity_Death"), SerializeField]
        protected GameObject _DoorToEnableAfterDefeat;

        [BoxGroup("Abobo VO"), EventRef]
        public string sfx_vo_BigbreathLoop;

        /// <summary>
        /// Filled lazily from PlayerManager on the first Big Breath start or tick; index i here
        /// lines up with fBigbreathInhaleSpeed_BothPlayers[i].
        /// </summary>
        private Player[] m_CombatEntityTargets;

        /// <summary>
        /// Set by HealthBelowChange; while true CanGetHit returns false, hit reactions are not
        /// converted, super jumps are refused, and Update_PhaseChange moves the boss into
        /// Abobo_PhaseChange once it is idle or walking.
        /// </summary>
        public bool m_bPhaseChange = false;
        /// <summary>
        /// For each special move, Attempt queues a request that Update_SpecialMoves consumes,
        /// Operating marks the move as running, and UpdateChecking enables the timer that sets
        /// Attempt.
        /// </summary>
        private bool bWorldBreaker_Attempt = false;
        private bool bWorldBreaker_Operating = false;
        private bool bWorldBreaker_UpdateChecking = false;

        /// <summary>
        /// Kept so DeathEvent can stop the debris coroutine started by the slam animation event.
        /// </summary>
        private Coroutine _CoSmallRockFollowByBigRock;
        [BoxGroup("Beta change 2-15-19"), SerializeField]
        private int _SmallRock_CreateTotalFrames = 6;
        [BoxGroup("Beta change 2-15-19"), SerializeField]
        private int _SmallRock_AmountPerFrame = 5;

        [BoxGroup("Beta change 2-15-19"), SerializeField]
        public AnimationCurve _SuperJumpToRock_CurveY;
        [BoxGroup("Beta change 2-15-19"), SerializeField]
        public float _SuperJumpToRock_HowFarJumpMin_X = 6.0f;
        [BoxGroup("Beta change 2-15-19"), SerializeField]
        public float _SuperJumpToRock_HowFarJumpMin_Z = 2.0f;
        [BoxGroup("Beta change 2-15-19"), SerializeField]
        public float _SuperJumpToRock_DurationToRock = 2.0f;
        [BoxGroup("Beta change 2-15-19"), SerializeField]
        public float _SuperJumpToRock_MaxY = 8.0f;

        /// <summary>
        /// Small rocks from the latest slam; CoSmallRockFollowByBigRock polls this list until every
        /// entry is null or inactive.
        /// </summary>
        private List<AboboStage_SmallRockObject> lstSmallRock = new List<AboboStage_SmallRockObject>();

        [BoxGroup("Abobo_SpecialAttack"), SerializeField]
        private float m_Abobo_SpecialAttackTimer = 10.0f;

        /// <summary>
        /// Seconds left before the timer queues a special move; it only ticks while the boss is
        /// near the camera and no special is running.
        /// </summary>
        private float m_Abobo_SpecialAttackTimer_Counter = 10.0f;

        [BoxGroup("Abobo_SpecialAttack"), SerializeField]
        private Transform mTransform_Camera;

        private bool bBigBreath_Attempt = false;
        private bool bBigBreath_Operating = false;
        private bool bBigBreath_UpdateChecking = false;

        /// <summary>
        /// Bounds used by AboboInCamera against the camera position: the boss's z must lie between
        /// camera y - 3 and camera y + 4, and x within ±5.5 of the camera x.
        /// </summary>
        private float fCameraDistanceMinY = -3;
        private float fCameraDistanceMaxY = 4;

        private float fCameraDistanceMinMaxX = 5.5f;

        [BoxGroup("Abobo Audio SFX"), EventRef, SerializeField]
        protected string _soundSuperJump;
        [BoxGroup("Abobo Audio SFX"), EventRef, SerializeField]
        protected string _soundOtherJump_Elbow;

        [BoxGroup("AboboEntity")]
        public float fBigBreathTime = 5.0f;
        [BoxGroup("AboboEntity"), SerializeField]
        private float fBigbreathInhaleSpeed = 5.0f;
        [BoxGroup("AboboEntity"), SerializeField]
        private float fBigbreathInhaleSpeed_Acceleration = 5.0f;
        /// <summary>
        /// Current pull speed per player slot, reset to zero when a Big Breath starts and when a
        /// player is stunned or lying.
        /// </summary>
        private float[] fBigbreathInhaleSpeed_BothPlayers = new float[2];

        /// <summary>
        /// Target for SetFacingBaseOnRockThrowTarget; when null the facing is left unchanged.
        /// </summary>
        public Transform m_transform_TargetToThrowRockAt { get; set; }

        /// <summary>
        /// Turns off the base class's Z-position check while World Breaker is running and keeps it
        /// on at all other times.
        /// </summary>
        public override bool CheckZPosition
        {
            get
            {
                if (bWorldBreaker_Operating)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Copies the inspector timer into its countdown, zeroes the puppet's master X offset, and
        /// disables any NavMeshObstacle found under each Player present at start.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            m_Abobo_SpecialAttackTimer_Counter = m_Abobo_SpecialAttackTimer;
            Puppet.MasterOffsetX = 0;
            Player[] objects = FindObjectsOfType<Player>();
            foreach (Player pPlayer in objects)
            {
                NavMeshObstacle pNavMeshObstacle = pPlayer.GetComponentInChildren<NavMeshObstacle>();
                if (pNavMeshObstacle != null)
                {
                    pNavMeshObstacle.enabled = false;
                }
            }
        }

        #region Update
        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // Empty; does nothing at present.
            Update_ForceInPlayArea();
            // With no stamina the boss makes no AI decisions at all.
            if (Stamina <= 0)
            {
                return;
            }

            // When every player is dead, a taunt starts only from idle; other states are left to
            // finish, and no further AI logic runs this tick.
            if (bAllPlayerDead)
            {
                if (Fsm.IsCurrentState<EnemyIdle>())
                {
                    Fsm.ChangeState<BossTauntAfterAllPlayerDeath>(999);
                }
                return;
            }

            // Holding a rock while the AI brain is outside the rock states forces the brain back
            // to fetching or holding the rock.
            if (IsCarryingPickupObject() && !FsmAIBrain.IsCurrentState<AI_Abobo_GoToRock>() && !FsmAIBrain.IsCurrentState<AI_Abobo_HoldingRockReadyToThrow>())
            {
                SetAIChangeState(false);
                if (Stamina > 0)
                {
                    AI_ChangeState_NonStandard<AI_Abobo_GoToRock>();
                }
                return;
            }

            // When this check passes and the debris controller reports a rock location, the AI
            // drops its current goal and goes to the rock.
            if (FsmAIBrain.IsCurrentState<AI_Idle>() || FsmAIBrain.IsCurrentState<AI_MoveToRange>() && FsmAIBrain.IsCurrentState<AI_MoveToRange_OtherSide>())
            {
                if (m_DebrisController.GetClosestLocation(transform.position) != null)
                {
                    SetAIChangeState(false);
                    if (Stamina > 0)
                    {
                        AI_ChangeState_NonStandard<AI_Abobo_GoToRock>();
                    }
                    return;
                }
            }

            // Carrying a pickup outside every pickup, carry, throw or get-hit state forces the
            // pickup animation at priority 9999 and re-aims the AI at the rock in the same tick.
            if (IsCarryingPickupObject())
            {
                bool bWantPickup = true;
                if (Fsm.IsCurrentState<Abobo_PickupRock>())
                {
                    bWantPickup = false;
                }
                if (Fsm.IsCurrentState<Abobo_RockIdle>())
                {
                    bWantPickup = false;
                }
                if (Fsm.IsCurrentState<Abobo_RockThrow>())
                {
                    bWantPickup = false;
                }
                if (Fsm.IsCurrentState<EnemyPickupObject>())
                {
                    bWantPickup = false;
                }
                if (Fsm.IsCurrentState<EnemyObjectCarryWalk>())
                {
                    bWantPickup = false;
                }
                if (Fsm.IsCurrentState<EnemyObjectCarryIdle>())
                {
                    bWantPickup = false;
                }
                if (Fsm.IsCurrentState<EnemyObjectThrow>())
                {
                    bWantPickup = false;
                }
                if (Fsm.IsCurrentState<EnemyGetHit>())
                {
                    bWantPickup = false;
                }
                if (Stamina <= 0)
                {
                    bWantPickup = false;
                }

                if (bWantPickup)
                {
                    Fsm.ChangeState<EnemyPickupObject>(9999);
                    SetAIChangeState(false);
                    AI_ChangeState_NonStandard<AI_Abobo_GoToRock>(9999);
                    return;
                }
            }

            // A phase change started this tick takes precedence; the special-attack timer and
            // queued specials wait until a later tick.
            bool bPhaseChanging = Update_PhaseChange();
            if (bPhaseChanging == false)
            {
                Update_SpecialAttack_CheckingForWhenToActive();
                Update_SpecialMoves();
            }
        }

        private void Update_ForceInPlayArea()
        {
        }
        /// <summary>
        /// Returns true only on the tick it enters Abobo_PhaseChange. It clears both queued
        /// specials first, so a request made before the phase change cannot fire after it.
        /// </summary>
        private bool Update_PhaseChange()
        {
            if (m_bPhaseChange)
            {
                bBigBreath_Attempt = false;
                bWorldBreaker_Attempt = false;
                if (Fsm.IsCurrentState<EnemyIdle>() || Fsm.IsCurrentState<EnemyWalk>())
                {
                    SetAIChangeState(false);
                    _CanNotGetHit = true;
                    AI_ChangeState_NonStandard<AI_Idle>();
                    Fsm.ChangeState<Abobo_PhaseChange>(9999);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Queued specials start only from idle or walk. Big Breath is checked first, so if both
        /// flags are set Big Breath runs now and World Breaker stays queued.
        /// </summary>
        private void Update_SpecialMoves()
        {
            if (Stamina <= 0)
            {
                return;
            }
            if (bBigBreath_Operating || bWorldBreaker_Operating)
            {
                return;
            }
            if (Fsm.IsCurrentState<EnemyIdle>() || Fsm.IsCurrentState<EnemyWalk>())
            {
            }
            else
            {
                return;
            }
            if (Fsm.IsCurrentState<Abobo_PhaseChange>())
            {
                return;
            }
            if (bBigBreath_Attempt)
            {
                bBigBreath_Attempt = false;
                Start_BigBreath();
                return;
            }
            if (bWorldBreaker_Attempt)
            {
                bWorldBreaker_Attempt = false;
                Start_WorldBreaker();
                return;
            }
        }
        #endregion

        #region Base Overrides
        /// <summary>
        /// Grabs only a standing Player when neither side is in a puppet link. Negative x offset
        /// means the victim is to the left, so the boss faces left and the victim faces right;
        /// otherwise the reverse.
        /// </summary>
        public override void AttemptGrab(CombatEntity victim)
        {
            if (!victim.IsLying && !victim.Puppet.InPuppet && !Puppet.InPuppet && victim is Player)
            {
                if ((victim.transform.position - transform.position).x < 0)
                {
                    Facing.FaceLeft();
                    victim.Facing.FaceRight();
                }
                else
                {
                    Facing.FaceRight();
                    victim.Facing.FaceLeft();
                }
                SuccessfulGrab(victim);
            }
        }
        protected override void SuccessfulGrab(CombatEntity victim)
        {
            base.SuccessfulGrab(victim);
            // Priority -1 is passed so this master idle state does not override a state already
            // requested.
            ChangeState<EnemyMasterIdle>(-1);
        }
        /// <summary>
        /// Sets a long lie-down time, then halts the debris coroutine and clears the ground rocks.
        /// It makes either player holding a big rock drop it, hides every big rock in the scene,
        /// and disables player controls while making players unhittable.
        /// </summary>
        public override void DeathEvent(DamageInfo damageInfo)
        {
            _LieDownTime = 60;
            base.DeathEvent(damageInfo);
            StopCoroutine(_CoSmallRockFollowByBigRock);
            DestroyAllRocks();

            if (PlayerManager.Instance.PlayerOne != null && PlayerManager.Instance.PlayerOne.PickupObject != null && PlayerManager.Instance.PlayerOne.PickupObject as AboboStage_BigRockObject)
            {
                PlayerManager.Instance.PlayerOne.DropPickupObject();
            }
            if (PlayerManager.Instance.PlayerTwo != null && PlayerManager.Instance.PlayerTwo.PickupObject as AboboStage_BigRockObject && PlayerManager.Instance.PlayerTwo.PickupObject != null)
            {
                PlayerManager.Instance.PlayerTwo.DropPickupObject();
            }
            AboboStage_BigRockObject[] objects = FindObjectsOfType<AboboStage_BigRockObject>();
            for (int i = 0; i < objects.Length; i++)
            {
                objects[i].gameObject.SetActive(false);
            }
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(false);
            CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(true);
        }

        protected override void PlayDefeatedState()
        {
            base.PlayDefeatedState();
            ChangeState<Boss_DefeatStart>();
        }
        /// <summary>
        /// Raises the attack countdown to at least the stun-from-hit value, marks the boss
        /// aggressive and delays blocking.
        /// </summary>
        public override void ReactGetHit()
        {
            if (Countdown_AttackTime < _AISetting.AttackTime_StunFromHit)
            {
                Countdown_AttackTime = _AISetting.AttackTime_StunFromHit;
            }
            IsAggressive = true;
            Debug.LogFormat("<color=#00ff00ff>ReactGetHit</color> Stamina = {0}", Stamina);

            m_Blocking_LastHitCountdown = _AISetting.Blocking_LastHitDoNotBlockUntil;

            // A slam reaction is replaced by a Heavy reaction with no push when
            // OnAttacked_OverrideDamageInfo returns true; the flag passed is true only outside a
            // phase change and a post-attack taunt.
            if (VictimReaction.GetReactionType() == ReactionType.Slammed)
            {
                if (OnAttacked_OverrideDamageInfo(
                    ReactionType.Heavy,
                    new Vector2(0, 0),
                    (m_bPhaseChange == false && Fsm.IsCurrentState<Abobo_TauntAfterAttack>() == false)))
                {
                    return;
                }
            }

            ChangeState<EnemyGetHit>(9999);
        }
        /// <summary>
        /// A knockdown is converted to a Heavy reaction with push (5, 0) unless a phase change or
        /// taunt is running or the hit came from a big rock, so thrown rocks can still knock the
        /// boss down.
        /// </summary>
        public override void ReactKnockdown()
        {
            DamageInfo pDamageInfo = VictimReaction.GetAttackDamageInfo();
            if (OnAttacked_OverrideDamageInfo(
                ReactionType.Heavy,
                new Vector2(5, 0),
                (m_bPhaseChange == false &&
                Fsm.IsCurrentState<Abobo_TauntAfterAttack>() == false &&
                !(pDamageInfo.Attacker is AboboStage_BigRockObject))))
            {
                return;
            }

            // On a real knockdown the boss stops being aggressive and the manager makes another
            // attacker aggressive instead.
            IsAggressive = false;
            CombatEnitityMainManager.GetInstance().EnemyKnockDown_SetTheOtherWhoIsAttackingToAgressive(this);

            ChangeState<EnemyKnockdown>(9999);
        }
        public override void ReactBlownback()
        {
            // Same conversion as knockdown, but the push keeps the attack's own stand-reaction
            // impulse.
            if (OnAttacked_OverrideDamageInfo(
                ReactionType.Heavy,
                VictimReaction.GetAttackDamageInfo().StandReaction.PushImpulse,
                (m_bPhaseChange == false && Fsm.IsCurrentState<Abobo_TauntAfterAttack>() == false)))
            {
                return;
            }

            IsAggressive = false;
            CombatEnitityMainManager.GetInstance().EnemyKnockDown_SetTheOtherWhoIsAttackingToAgressive(this);

            ChangeState<EnemyBlownback>(9999);
        }
        public override void ReactGroundhit()
        {
            base.ReactGroundhit();
        }
        public override void ReactHeldhit()
        {
            base.ReactHeldhit();
        }
        /// <summary>
        /// Colliders whose name starts with this prefix never damage the boss; all other hits go
        /// through the base check.
        /// </summary>
        public override bool ValidateHit(Collider attackCollider, Collider defenseCollider, IAttacking attacker, IDamageable damagerable)
        {
            if (attackCollider.name.StartsWith("Abobo_SmallRock_BigBreath"))
            {
                return false;
            }
            return base.ValidateHit(attackCollider, defenseCollider, attacker, damagerable);
        }
        /// <summary>
        /// During World Breaker, a finished attack sends the AI back to the rock instead of
        /// counting toward a taunt.
        /// </summary>
        public override void AttackFinish()
        {
            Debug.Log("AttackFinish!!!!!!!!!!!!");
            if (bWorldBreaker_Operating)
            {
                if (Stamina > 0)
                {
                    AI_ChangeState_NonStandard<AI_Abobo_GoToRock>();
                }
                return;
            }
            HowManyAttackBeforeTauntCount--;

            // With the default of 4, the fourth finish schedules a taunt unless the target is
            // within |x| ≤ 4 and |z| ≤ 2.5. In that case the counter stays at zero and the next
            // finish checks again.
            if (HowManyAttackBeforeTauntCount <= 0)
            {
                bool bTaunt_AttackDone = true;
                if (_target != null)
                {
                    Vector3 distance = _target.transform.position - transform.position;
                    if (Mathf.Abs(distance.x) <= 4 && Mathf.Abs(distance.z) <= 2.5f)
                    {
                        bTaunt_AttackDone = false;
                    }
                }
                if (bTaunt_AttackDone)
                {
                    HowManyAttackBeforeTauntCount = HowManyAttackBeforeTaunt;
                    StartCoroutine(WaitUntilIdle());
                }
            }
        }

        /// <summary>
        /// Polls once per frame until the boss is idle or walking, then starts the taunt at
        /// priority 888 so it does not cut off an ongoing action.
        /// </summary>
        private IEnumerator WaitUntilIdle()
        {
            while (Fsm.IsCurrentState<EnemyIdle>() == false && Fsm.IsCurrentState<EnemyWalk>() == false)
            {
                yield return null;
            }
            ChangeState<Abobo_TauntAfterAttack>(888);
        }
        /// <summary>
        /// Crossing a health threshold starts the phase-change flow, removes every rock and makes
        /// the boss unhittable until AttemptSpecialAttackAfterPhaseChange clears it.
        /// </summary>
        protected override void HealthBelowChange()
        {
            base.HealthBelowChange();

            m_bPhaseChange = true;
            DestroyAllRocks();
            _CanNotGetHit = true;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Health phase 1 switches to phase 2 and phase 2 to phase 3; any other value changes
        /// nothing.
        /// </summary>
        public void ChangePhaseBaseOnHealthPhase()
        {
            Debug.LogFormat("ChangePhaseBaseOnHealthPhase phase number = {0}", m_HealthPhase);
            switch (m_HealthPhase)
            {
                case 1: ChangeToPhase2(); break;
                case 2: ChangeToPhase3(); break;
            }
        }

        private void ChangeToPhase2()
        {
            Debug.Log("ChangeToPhase2");
            _UseAntiAir = true;
        }
        private void ChangeToPhase3()
        {
            Debug.Log("ChangeToPhase3");
            _UseAntiAir = true;
            // Phase 3 stops ignoring any attack type in slot 0.
            mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.None;
        }

        /// <summary>
        /// Phases 0 and 1 always ignore the special attack. Phase 2 ignores it only while a
        /// projectile is active, so a new one is not fired over it. Any other phase ignores
        /// nothing.
        /// </summary>
        public void SetAttackToIgnore()
        {
            switch (m_HealthPhase)
            {
                case 0: mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.Special; break;
                case 1: mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.Special; break;
                case 2:
                    if (ProjectileOnScreen())
                    {
                        mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.Special;
                    }
                    else
                    {
                        mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.None;
                    }
                    break;
                default: mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.None; break;
            }
        }

        /// <summary>
        /// True as soon as one non-null controller has a created bullet that is active; null
        /// controllers and missing or inactive bullets are skipped.
        /// </summary>
        private bool ProjectileOnScreen()
        {
            for (int i = 0; i < m_ProjectileController.Length; i++)
            {
                AboboProjectileController pAboboProjectileController = m_ProjectileController[i];
                if (pAboboProjectileController == null)
                {
                    continue;
                }
                GameObject _MyCreatedBullet = pAboboProjectileController._MyCreatedBullet;
                if (_MyCreatedBullet == null)
                {
                    continue;
                }
                if (_MyCreatedBullet.activeSelf == false)
                {
                    continue;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Does nothing if World Breaker is already running; otherwise it stops AI state changes
        /// and forces the World Breaker state at priority 99999.
        /// </summary>
        public void Start_WorldBreaker()
        {
            if (bWorldBreaker_Operating == false)
            {
                bWorldBreaker_Operating = true;
                SetAIChangeState(false);
                ChangeState<Abobo_WorldBreaker>(99999);
            }
        }
        /// <summary>
        /// Leaves bWorldBreaker_Operating true; it is cleared by TurnOffWorldBreaker_Operating or
        /// WaitALittleBeforeRestartingAI. It restarts the special timer and, if alive, has the AI
        /// wait for rocks.
        /// </summary>
        public void End_WorldBreaker()
        {
            if (bWorldBreaker_Operating)
            {
                m_Abobo_SpecialAttackTimer_Counter = m_Abobo_SpecialAttackTimer;
                SetAIChangeState(false);
                if (Stamina > 0)
                {
                    AI_ChangeState_NonStandard<AI_Abobo_WaitUntilRocks>(100);
                }
            }
        }
        public void TurnOffWorldBreaker_Operating()
        {
            bWorldBreaker_Operating = false;
        }
        public bool IsDoingWorldBreaker()
        {
            return bWorldBreaker_Operating;
        }

        /// <summary>
        /// Clears both operating flags and re-enables the AI at once, but turns anti-air back on
        /// only after three seconds.
        /// </summary>
        private IEnumerator WaitALittleBeforeRestartingAI()
        {
            bWorldBreaker_Operating = false;
            bBigBreath_Operating = false;
            SetAIChangeState(true);
            ChangeState_GoToTargetBaseOnIndexOfAttackBy(false);
            yield return new WaitForSeconds(3);
            _UseAntiAir = true;
            yield return 0;
        }

        /// <summary>
        /// Called from the slam animation. It shakes the camera, plays the top-of-screen effect and
        /// starts the debris sequence, keeping its handle for DeathEvent.
        /// </summary>
        public void _Animation_WorldBreakerSlamGround()
        {
            Singleton<GameplayCamera>.instance.Shake(0.15f);
            m_CameraVFXController.PlayVFX_TopOfScreen(0, 0f, true);
            _CoSmallRockFollowByBigRock = StartCoroutine(CoSmallRockFollowByBigRock());
            Debug.Log("_Animation_WorldBreakerSlamGround() end");
        }
        /// <summary>
        /// Spawns _SmallRock_AmountPerFrame random small rocks on each of
        /// _SmallRock_CreateTotalFrames frames, then waits one more frame. It polls every frame
        /// until each listed rock is null or inactive, and then drops big rocks by health phase. If
        /// no rocks were spawned, the wait ends at once.
        /// </summary>
        private IEnumerator CoSmallRockFollowByBigRock()
        {
            lstSmallRock.Clear();
            for (int i = 0; i < _SmallRock_CreateTotalFrames; i++)
            {
                for (int j = 0; j < _SmallRock_AmountPerFrame; j++)
                {
                    AboboStage_SmallRockObject pAboboStage_SmallRockObject = m_DebrisController.RandomSmallRock();
                    lstSmallRock.Add(pAboboStage_SmallRockObject);
                }
                yield return null;
            }
            yield return null;
            while (true)
            {
                bool bEmpty = true;
                foreach (AboboStage_SmallRockObject pAboboStage_SmallRockObject in lstSmallRock)
                {
                    if (pAboboStage_SmallRockObject == null)
                    {
                        continue;
                    }
                    if (pAboboStage_SmallRockObject.gameObject.activeSelf)
                    {
                        bEmpty = false;
                        break;
                    }
                }
                if (bEmpty)
                {
                    break;
                }
                yield return null;
            }

            // Phases 0 and 1 use the first drop pattern and phase 2 the third; any other phase
            // only logs an error and drops nothing.
            switch (m_HealthPhase)
            {
                case 0:
                case 1:
                    m_DebrisController.Abobo_DropRocks_Version1();
                    break;
                case 2:
                    m_DebrisController.Abobo_DropRocks_Version3();
                    break;
                default:
                    Debug.LogError("_Animation_WorldBreakerSlamGround. invalide health Phase: " + m_HealthPhase);
                    break;
            }
        }
        /// <summary>
        /// Animation event that fires every projectile controller in the boss's facing direction,
        /// then shakes the camera.
        /// </summary>
        public void _Animation_FireGroundProjectile()
        {
            for (int i = 0; i < m_ProjectileController.Length; i++)
            {
                m_ProjectileController[i].FireProjectile(Facing.FacingSign, TeamType.Enemy);
            }
            Singleton<GameplayCamera>.instance.Shake(0.15f);
        }

        /// <summary>
        /// Runs only once World Breaker timing is enabled, no special is running and the boss is
        /// near the camera. For example, a 10 s timer with a 0.02 s fixed step takes 500 such
        /// ticks. It then queues World Breaker, or, once Big Breath is enabled, picks either with
        /// equal odds.
        /// </summary>
        public void Update_SpecialAttack_CheckingForWhenToActive()
        {
            if (Stamina <= 0)
            {
                return;
            }
            if (bWorldBreaker_UpdateChecking == false)
            {
                return;
            }
            if (bWorldBreaker_Operating)
            {
                return;
            }
            if (bBigBreath_Operating)
            {
                return;
            }

            if (AboboInCamera() == false)
            {
                return;
            }
            m_Abobo_SpecialAttackTimer_Counter -= Time.fixedDeltaTime;
            if (m_Abobo_SpecialAttackTimer_Counter <= 0)
            {
                m_Abobo_SpecialAttackTimer_Counter = m_Abobo_SpecialAttackTimer;
                if (bBigBreath_UpdateChecking)
                {
                    // Integer Random.Range excludes the upper bound, so this yields 0 or 1.
                    int indexAttackToDo = UnityEngine.Random.Range(0, 2);
                    if (indexAttackToDo == 0)
                    {
                        bWorldBreaker_Attempt = true;
                    }
                    else
                    {
                        bBigBreath_Attempt = true;
                    }
                }
                else
                {
                    bWorldBreaker_Attempt = true;
                }
            }
        }
        /// <summary>
        /// Compares the boss's x to the camera's x, and the boss's z to the camera's y. For
        /// example, with the camera at y = 10, a z of 7 to 14 passes, and an x within 5.5 of the
        /// camera's x passes.
        /// </summary>
        private bool AboboInCamera()
        {
            Vector3 letPosition = transform.position;
            Vector3 cameraPosition = mTransform_Camera.position;
            float xDistance = cameraPosition.x - letPosition.x;
            if (Mathf.Abs(xDistance) > fCameraDistanceMinMaxX)
            {
                return false;
            }
            if (letPosition.z > cameraPosition.y + fCameraDistanceMaxY)
            {
                return false;
            }
            if (letPosition.z < cameraPosition.y + fCameraDistanceMinY)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts the pickup animation and hides the rock object in the same call.
        /// </summary>
        public void PickupRock(AboboRock rockToPickup)
        {
            Fsm.ChangeState<Abobo_PickupRock>(999);
            rockToPickup.gameObject.SetActive(false);
        }
        /// <summary>
        /// Turns on or off the hitbox that counters attackers while the boss walks to a rock.
        /// </summary>
        public void SetCounterAttackForWalkingTowardsRock(bool bEnable)
        {
            m_AutoAttackHitbox.SetActive(bEnable);
        }
        /// <summary>
        /// Faces the throw target by the sign of the x offset; an offset of exactly zero faces
        /// right.
        /// </summary>
        public void SetFacingBaseOnRockThrowTarget()
        {
            if (m_transform_TargetToThrowRockAt != null)
            {
                float xDistance = m_transform_TargetToThrowRockAt.position.x - transform.position.x;
                if (xDistance < 0)
                {
                    Facing.FaceLeft();
                }
                else
                {
                    Facing.FaceRight();
                }
            }
        }
        #endregion

        #region BigBreath
        /// <summary>
        /// Does nothing if Big Breath is already running. Otherwise it zeroes each player's pull
        /// speed, turns off anti-air, blocks AI state changes and forces the start state at
        /// priority 99999.
        /// </summary>
        public void Start_BigBreath()
        {
            if (bBigBreath_Operating == false)
            {
                for (int i = 0; i < fBigbreathInhaleSpeed_BothPlayers.Length; i++)
                {
                    fBigbreathInhaleSpeed_BothPlayers[i] = 0;
                }
                _UseAntiAir = false;
                bBigBreath_Operating = true;
                SetAIChangeState(false);
                ChangeState<Abobo_BigBreathStart>(99999);
            }
        }
        /// <summary>
        /// With a throw, the operating flag stays set until the coroutine sees the throw end and
        /// calls this again without a throw. Either way the special timer restarts now.
        /// </summary>
        public void End_BigBreath(bool bThrowPlayer = false)
        {
            if (bBigBreath_Operating)
            {
                if (bThrowPlayer)
                {
                    StartCoroutine(waitUntilEndOfThrow());
                }
                else
                {
                    bBigBreath_Operating = false;
                    if (Stamina > 0)
                    {
                        SetAIChangeState(false);
                        StartCoroutine(WaitALittleBeforeRestartingAI());
                    }
                }
                m_Abobo_SpecialAttackTimer_Counter = m_Abobo_SpecialAttackTimer;
            }
        }
        /// <summary>
        /// Skips one frame so the throw state can begin, waits while the boss is throwing or
        /// holding a grabbed player, then ends Big Breath normally.
        /// </summary>
        IEnumerator waitUntilEndOfThrow()
        {
            yield return null;
            while (Fsm.IsCurrentState<EnemyMasterThrow>() || Fsm.IsCurrentState<EnemyMasterIdle>())
            {
                yield return null;
            }
            End_BigBreath();
        }

        /// <summary>
        /// Resets pull speeds for a fresh inhale and caches the player list if it is not cached
        /// yet.
        /// </summary>
        public void State_BigBreath_OnStart()
        {
            for (int i = 0; i < fBigbreathInhaleSpeed_BothPlayers.Length; i++)
            {
                fBigbreathInhaleSpeed_BothPlayers[i] = 0;
            }

            if (m_CombatEntityTargets == null)
            {
                m_CombatEntityTargets = PlayerManager.Instance.Players;
            }
        }
        /// <summary>
        /// Each tick adds acceleration × fixed step to each standing player's pull, capped at
        /// fBigbreathInhaleSpeed. Defaults give +0.1 per tick and the cap after 50 ticks. A stunned
        /// or lying player is not pulled and their speed drops back to zero.
        /// </summary>
        public void State_BigBreath_FixedUpdate()
        {
            float fIncrease = fBigbreathInhaleSpeed_Acceleration * Time.fixedDeltaTime;

            if (m_CombatEntityTargets == null)
            {
                m_CombatEntityTargets = PlayerManager.Instance.Players;
            }
            for (int i = 0; i < m_CombatEntityTargets.Length; i++)
            {
                CombatEntity pCombatEntity = m_CombatEntityTargets[i];

                Player tPlayer = null;
                if (pCombatEntity is Player)
                {
                    tPlayer = (Player)pCombatEntity;
                }
                if (tPlayer != null)
                {
                    if (tPlayer.IsLying ||
                        tPlayer.Fsm.IsCurrentState<PlayerGetHit>() ||
                        tPlayer.Fsm.IsCurrentState<PlayerKnockdown>() ||
                        tPlayer.Fsm.IsCurrentState<PlayerKnockdownBounce>() ||
                        tPlayer.Fsm.IsCurrentState<PlayerBlownback>() ||
                        tPlayer.Fsm.IsCurrentState<PlayerGetup>()
                        )
                    {
                        fBigbreathInhaleSpeed_BothPlayers[i] = 0;
                    }
                    else
                    {
                        fBigbreathInhaleSpeed_BothPlayers[i] += fIncrease;
                        if (fBigbreathInhaleSpeed_BothPlayers[i] > fBigbreathInhaleSpeed)
                        {
                            fBigbreathInhaleSpeed_BothPlayers[i] = fBigbreathInhaleSpeed;
                        }

                        Transform pPlayerTransform = pCombatEntity.transform;

                        // Direction points from the player to the boss in the ground plane. Small
                        // offsets (|x| ≤ 1, |z| ≤ 0.25) are zeroed, so a player already in front
                        // is not jittered; if both are zeroed, Normalize leaves a zero vector and
                        // there is no pull.
                        Vector3 hDirection = transform.position - pPlayerTransform.position;
                        hDirection.y = 0;
                        if (Mathf.Abs(hDirection.x) <= 1.0f)
                        {
                            hDirection.x = 0;
                        }
                        if (Mathf.Abs(hDirection.z) <= 0.25f)
                        {
                            hDirection.z = 0;
                        }
                        hDirection.Normalize();

                        tPlayer.AddAdditionalVelocity(hDirection * fBigbreathInhaleSpeed_BothPlayers[i]);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Makes the boss hittable again. Health phase 1 queues World Breaker and enables its
        /// timer; any other phase queues Big Breath and enables the timer choice between both
        /// moves.
        /// </summary>
        public void AttemptSpecialAttackAfterPhaseChange()
        {
            _CanNotGetHit = false;
            if (m_HealthPhase == 1)
            {
                bWorldBreaker_Attempt = true;
                bWorldBreaker_UpdateChecking = true;
            }
            else
            {
                bBigBreath_Attempt = true;
                bBigBreath_UpdateChecking = true;
            }
        }
        /// <summary>
        /// Only queues the move; it starts once Update_SpecialMoves sees the boss idle or walking.
        /// </summary>
        public void SetAttempt_BigBreath()
        {
            bBigBreath_Attempt = true;
        }
        public void SetAttempt_Worldbreaker()
        {
            bWorldBreaker_Attempt = true;
        }

        /// <summary>
        /// A super jump starts only from idle or walk, and only when the AI is not already super
        /// jumping, not in a rock-related state, not changing phase and not running World Breaker.
        /// </summary>
        public void Attempt_SuperJump(int direction)
        {
            bool bCarryingRock = FsmAIBrain.IsCurrentState<AI_Abobo_GoToRock>() ||
            FsmAIBrain.IsCurrentState<AI_Abobo_HoldingRockReadyToThrow>() ||
            FsmAIBrain.IsCurrentState<AI_Abobo_WaitUntilRocks>();
            if (Fsm.IsCurrentState<EnemyIdle>() || Fsm.IsCurrentState<EnemyWalk>())
            {
                if (!FsmAIBrain.IsCurrentState<AI_SuperJump>() && !bCarryingRock && !m_bPhaseChange && !bWorldBreaker_Operating)
                {
                    PerformSuperJump(direction);
                }
            }
        }

        #region grab/throw
        /// <summary>
        /// Checks the closest entity not on the boss's team against a box around the boss: |x| &lt;
        /// 4.5, |y| &lt; 2 and |z| &lt; 1.
        /// </summary>
        public override bool IsNearOtherTeam()
        {
            if (CheckForNearbyOtherTeams == false)
            {
                return false;
            }
            Vector3 pos = transform.position;
            CombatEntity pCombatEntity = CombatEnitityMainManager.GetInstance().GetCombatEnitityByClosest_Excluding(pos, false, Team.TeamType);
            if (pCombatEntity != null)
            {
                Vector3 posOther = pCombatEntity.transform.position;

                float timeMaxY = 4.5f;
                float timeMaxZ = 1;
                float timeMaxHeight = 2;

                Vector3 distance = posOther - pos;
                if (Mathf.Abs(distance.x) < timeMaxY && Mathf.Abs(distance.y) < timeMaxHeight && Mathf.Abs(distance.z) < timeMaxZ)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Animation event that only logs and shakes the camera.
        /// </summary>
        public void _ANIMATION_DoCameraShake()
        {
            Debug.Log("<color=#ff0000ff>Abobo</color>: groundshake");
            Singleton<GameplayCamera>.instance.Shake(0.15f);
        }

        #region public methods
        /// <summary>
        /// No chasing attack is allowed while either special move is running.
        /// </summary>
        public override bool DoChasingAttack()
        {
            if (bWorldBreaker_Operating || bBigBreath_Operating)
            {
                return false;
            }
            return base.DoChasingAttack();
        }
        #endregion

        /// <summary>
        /// Switches on the alert only when the held object is a big rock.
        /// </summary>
        public void TurnOnPickupAlert()
        {
            if (PickupObject != null && PickupObject as AboboStage_BigRockObject)
            {
                (PickupObject as AboboStage_BigRockObject).TurnOnAlert();
            }
        }
        /// <summary>
        /// Animation event: plays the super-jump sound while the AI is in the super-jump state, and
        /// the elbow jump sound otherwise.
        /// </summary>
        public void _ANIMATION_playJumpAudio()
        {
            if (FsmAIBrain.IsCurrentState<AI_SuperJump>())
            {
                RCGAudio.instance.PlayOneShot(_soundSuperJump, transform.position);
            }
            else
            {
                RCGAudio.instance.PlayOneShot(_soundOtherJump_Elbow, transform.position);
            }
        }
        /// <summary>
        /// When AI state changes are disabled, the AI is sent back to the rock and true is
        /// returned; otherwise nothing changes.
        /// </summary>
        public bool AIGoToRockAgainAfterAttack()
        {
            if (GetEnableAIChangeState() == false)
            {
                AI_ChangeState_NonStandard<AI_Abobo_GoToRock>();
                return true;
            }
            return false;
        }
        /// <summary>
        /// The boss cannot walk while carrying a pickup object.
        /// </summary>
        public override bool CanWalk()
        {
            if (IsCarryingPickupObject())
            {
                return false;
            }
            return base.CanWalk();
        }

        /// <summary>
        /// The boss can grab only during the Big Breath loop and only when it is not already part
        /// of a puppet link.
        /// </summary>
        public override bool CanGrab
        {
            get
            {
                return
                Puppet.IsMaster == false && Puppet.IsSlave == false &&
                Fsm.IsCurrentState<Abobo_BigBreathLoop>();
            }
        }
        /// <summary>
        /// Clears the debris controller's ground rocks if it exists, then force-drops every big
        /// rock the watcher lists. Iterating a copy keeps the loop unaffected if the watcher's list
        /// changes during ForceDrop.
        /// </summary>
        public void DestroyAllRocks()
        {
            if (m_DebrisController)
            {
                m_DebrisController.RemoveAllRocksOnGround();
            }
            List<UnityEngine.Object> lstRock = new List<UnityEngine.Object>(Singleton<BigRockWatcher>.instance.GetList());
            for (int i = 0; i < lstRock.Count; i++)
            {
                AboboStage_BigRockObject pRock = lstRock[i] as AboboStage_BigRockObject;
                if (pRock != null)
                {
                    pRock.ForceDrop();
                }
            }
        }
        /// <summary>
        /// Damage is blocked while the phase-change flag is set, and also while the phase-change
        /// state is current or queued next.
        /// </summary>
        public override bool CanGetHit()
        {
            if (m_bPhaseChange)
            {
                return false;
            }
            if (Fsm.IsCurrentState<Abobo_PhaseChange>())
            {
                return false;
            }
            if (Fsm.IsNextState<Abobo_PhaseChange>())
            {
                return false;
            }
            return base.CanGetHit();
        }
    }
}
