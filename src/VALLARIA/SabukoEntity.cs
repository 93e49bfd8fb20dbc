/*
 * Runs a multi-form boss whose behaviour depends on its health phase. Each frame, Update works
 * through a fixed order of checks: stop at zero stamina, taunt once all players are dead, start a
 * pending phase change, force the phase's form, then teleport toward a distant target. A phase
 * change is flagged by HealthBelowChange and only starts from idle or walk; it picks that phase's
 * PhaseChangeSettings, which later drive the jump to the door top, the SeperateSpawn
 * summon-and-wait coroutine and the form applied after jumping down. ChangeToAttackState maps
 * moves to states, and the _ANIMATION_ methods forward to the projectile and effect controllers.
 * The AI's ignored-attack list is rebuilt per phase whenever SetAttackToIgnore runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using quaveLia;

namespace VALLARIA
{
    public class SabukoEntity : BossBaseEntity
    {
        /// <summary>
        /// Per-phase settings, indexed as m_HealthPhase-1 by Update_CheckForHealthPhaseChange, so
        /// phase 2 reads element 1. mForm becomes the form after jumping down from the door.
        /// nAmountSummon only gates summoning by being above zero. fWhenToJump is the number of
        /// seconds SeperateSpawn waits before jumping back.
        /// </summary>
        [System.Serializable]
        public class PhaseChangeSettings
        {
            public Forms mForm = Forms.Rabbit;
            public int nAmountSummon = 2;
            public float fWhenToJump = 15.0f;
        }

        /// <summary>
        /// None means "no change" in FormChange, JumpToTopEntrance and DoPreviousAttack.
        /// GetIdleName and GetWalkName fall back to the Normal names for it.
        /// </summary>
        public enum Forms
        {
            Normal,
            Dragon,
            Rabbit,
            Fish,
            None
        }

        /// <summary>
        /// Read by both FinishTeleportOut and FinishTeleportIn, so the value set in StartTeleport
        /// has to last through both halves of the teleport.
        /// </summary>
        public enum WhatToDoAfterTeleportOut
        {
            ChaseTarget,
            BunnyMarage
        }


        /// <summary>
        /// Raised from PlayDefeatedState; if it is unassigned, only an error is logged.
        /// </summary>
        [SerializeField] RCG_Event _RCGEvent_BossDefeatFinal;
        
        [NaughtyAttributes.BoxGroup("SabukoEntity")]
        public Forms _currentForm;
        /// <summary>
        /// Only moves in this list stay blockable. DoAttack marks any other move unblockable.
        /// </summary>
        [NaughtyAttributes.BoxGroup("SabukoEntity")]
        public MoveDescription[] _AllBlockableAttacks;
        [NaughtyAttributes.BoxGroup("SabukoEntity")]
        public WhatToDoAfterTeleportOut mWhatToDoAfterTeleportOut = WhatToDoAfterTeleportOut.ChaseTarget;

        /// <summary>
        /// Set by HealthBelowChange and cleared once Update_CheckForHealthPhaseChange actually
        /// starts the transition. While it is set, IsChangingPhaseAndShouldNotHurtPlayer returns
        /// true, and the react methods pass its inverse to OnAttacked_OverrideDamageInfo.
        /// </summary>
        bool m_bPhaseChange = false;

        [NaughtyAttributes.BoxGroup("Change Phase")]
        [SerializeField] Transform _ChangePhase_TopOfDoor;
        [NaughtyAttributes.BoxGroup("Change Phase")]
        [SerializeField] public float _ChangePhase_JumpDuration = 1.0f;
        [NaughtyAttributes.BoxGroup("Change Phase")]
        [SerializeField] public AnimationCurve _ChangePhase_MoveCurveX;
        [NaughtyAttributes.BoxGroup("Change Phase")]
        [SerializeField] public AnimationCurve _ChangePhase_MoveCurveY;
        [NaughtyAttributes.BoxGroup("Change Phase")]
        [SerializeField] public AnimationCurve _ChangePhase_MoveCurveZ;

        /// <summary>
        /// Written by JumpToTopEntrance. FormChangeAfterJumpDownFromTopDoor does not check it.
        /// </summary>
        private bool bPlayChangeFormAfterJump = false;

        /// <summary>
        /// Only written when JumpToTopEntrance gets a form other than None. Until then it holds the
        /// enum default, Forms.Normal (value 0), not None.
        /// </summary>
        private Forms nextFormAfterPhaseChange;

        [NaughtyAttributes.BoxGroup("Sabuko Change Phase Settings")]
        public PhaseChangeSettings[] mAllPhaseChangeSetting;

        /// <summary>
        /// Null until the first phase change starts. SeperateSpawn and
        /// JumpToTopEntranceAfterPhaseChangeAnimation dereference it, so they must run after that
        /// point.
        /// </summary>
        PhaseChangeSettings mPhaseChangeSettings_Current;

        /// <summary>
        /// Used at every spawn location except index 1, which uses mEnemyToSpawn_Second.
        /// </summary>
        [NaughtyAttributes.BoxGroup("Spawn Enemies")]
        [SerializeField] Data_EnemySpawnPerScene.EnemyToSpawnData mEnemyToSpawn;
        [NaughtyAttributes.BoxGroup("Spawn Enemies")]
        [SerializeField] Data_EnemySpawnPerScene.EnemyToSpawnData mEnemyToSpawn_Second;
        [NaughtyAttributes.BoxGroup("Spawn Enemies")]
        [SerializeField] Transform[] allSpawnLocations;

        /// <summary>
        /// Non-null while SeperateSpawn is running. SpawnEnemies uses it to refuse a second
        /// coroutine, and the coroutine clears it as its last step.
        /// </summary>
        Coroutine _CoSpawnEnemies;

        /////////////////////////////////////
        //RABBIT MIRAGE
        [NaughtyAttributes.BoxGroup("Sabuko Rabbit Mirage")]
        [SerializeField] public float mRabbitMirage_WaitTime = 5.0f;
        [NaughtyAttributes.BoxGroup("Sabuko Rabbit Mirage")]
        [SerializeField] public float mRabbitMirage_AttackMovementSpeed = 1.0f;
        /// <summary>
        /// Replaced in Awake by the first RabbitMirageLocationController found in the scene, so any
        /// value set in the Inspector is overwritten.
        /// </summary>
        public RabbitMirageLocationController _rabbitMirageLocationController;

        [NaughtyAttributes.BoxGroup("Sabuko Rabbit Mirage")]
        [SerializeField] public GameObject _vfxPrefab_PlayAtPhasingIn;
        [NaughtyAttributes.BoxGroup("Sabuko Rabbit Mirage")]
        [SerializeField] public GameObject _vfxPrefab_PlayAtPhasingIn_Flip;

        /////////////////////////////////////
        //FISH RAIN
        [NaughtyAttributes.BoxGroup("Sabuko Fish Rain")]
        [SerializeField][Range(0,1)] float _fishRain_PercentToFollowUpWithRabbitAttack = 0.2f;

        /// <summary>
        /// Also replaced in Awake by a scene search for FishRainController.
        /// </summary>
        [NaughtyAttributes.BoxGroup("Sabuko Fish Rain")]
        [SerializeField] public FishRainController _fishRainController;

        //FISH STREAM
        [NaughtyAttributes.BoxGroup("Sabuko Fish Stream")]
        [SerializeField] public FishStreamController _fishStreamController;

        //DRAGON INFERNO
        [NaughtyAttributes.BoxGroup("Dragon Inferno")]
        [SerializeField] public int _DragonInferno_WhichSideEntityOn = 0;//-1 = Left, +1 = Right,  0 = neither
        /// <summary>
        /// Chance that DoQuickAttackAfterInferno follows up with the Fish form. A random roll in
        /// [0,1] has to fall below it, so 0.10 succeeds about one time in ten.
        /// </summary>
        [NaughtyAttributes.BoxGroup("Dragon Inferno")]
        [SerializeField][Range(0,1)] public float _DragonInferno_FishStreamFollowUp = 0.10f;

        /// <summary>
        /// Awake subscribes SetAttackToIgnore to this manager's spawn and remove events. Its live
        /// object count decides whether Heavy is ignored in phase 3.
        /// </summary>
        [NaughtyAttributes.BoxGroup("Dragon Inferno")]
        [SerializeField] public FloatingChasingObjectManager _DragonInferno_Side;
        [NaughtyAttributes.BoxGroup("Dragon Inferno")]
        [SerializeField] public FloatingChasingObjectManager _DragonInferno_Front;

        //DRAGON FIRE WALL
        [NaughtyAttributes.BoxGroup("Dragon Firewall")]
        [SerializeField] GameObject _DragonFirewall_Prefab;

        /// <summary>
        /// Chance that DoWallJumpAfterLanding starts a follow-up; 0.5 succeeds about half the time.
        /// </summary>
        [NaughtyAttributes.BoxGroup("Sabuko Entity")]
        [Range(0,1)][SerializeField] private float _DoRabbitAttackAfterLanding = 0.5f;

        [NaughtyAttributes.BoxGroup("Sword Projectile")]
        [SerializeField] AboboProjectileController _SwordProjectile;


        //Sword Attack Vfx
        [NaughtyAttributes.BoxGroup("Sword Projectile")]
        [SerializeField] SabukoWallVFX _VFXOnWall;

        /// <summary>
        /// Shared by every enemy killed in _ANIMATION_FormChange_AttackPlayerAndEnemies. Its
        /// Attacker is set to this boss on each call.
        /// </summary>
        [NaughtyAttributes.BoxGroup("SabukoEntity Kill all enemies")]
        public DamageInfo _DamageInfoToEnemies;
        /// <summary>
        /// Assigned in ChangeHealthBar. OnDestroy removes the callback in case the HUD event never
        /// fired.
        /// </summary>
        UI_HUD_Boss _HealthBarHud;

        /// <summary>
        /// DoPreviousAttack sets it to true. While it is true, Update does not force the phase 2 or
        /// phase 3 form back, so a form borrowed for a previous attack is left in place.
        /// </summary>
        public bool bDoNotAttemptToQuickChangeToCurrentMode {get;set;}

        [Range(0,1)] public float _FakeBossStatimaPercentage = 1.0f;

#region IdleWalkLandingName
        /// <summary>
        /// Builds the animation name from the ClassName prefix plus a per-form suffix. For example,
        /// Rabbit gives ClassName + "IdleRabbit2", and None falls through to the plain "Idle" name.
        /// </summary>
        public string GetIdleName()
        {
            switch(_currentForm)
            {
                case Forms.Normal:
                    return ClassName + "Idle";

                case Forms.Dragon:
                    return ClassName + "IdleDragon";

                case Forms.Rabbit:
                    return ClassName + "IdleRabbit2";

                case Forms.Fish:
                    return ClassName + "IdleFish";
            }

            return ClassName + "Idle";
        }
        /// <summary>
        /// Same mapping as GetIdleName but with walk suffixes; None gives ClassName + "Walk".
        /// </summary>
        public string GetWalkName()
        {
            switch(_currentForm)
            {
                case Forms.Normal:
                    return ClassName + "Walk";

                case Forms.Dragon:
                    return ClassName + "WalkDragon";

                case Forms.Rabbit:
                    return ClassName + "WalkRabbit";

                case Forms.Fish:
                    return ClassName + "WalkFish";
            }

            return ClassName + "Walk";

        }
#endregion

        /// <summary>
        /// The inferno subscriptions made here keep the ignored-attack list in step with the number
        /// of side-inferno objects; OnDestroy removes them. Unblockable starts true and stays so
        /// until the first DoAttack with a move recomputes it.
        /// </summary>
        private void Awake()
        {
            base.Awake();
            _rabbitMirageLocationController = FindObjectOfType<RabbitMirageLocationController>();
            _fishRainController = FindObjectOfType<FishRainController>();
            _DragonInferno_Side.OnSpawn += SetAttackToIgnore;
            _DragonInferno_Side.OnRemove += SetAttackToIgnore;

            Unblockable = true;

            _CoSpawnEnemies = null;
            bAllPlayerDead = false;
        }

        /// <summary>
        /// Each early return below lets at most one of these transitions begin per frame. The order
        /// sets their priority: the death taunt comes first, then the phase change, then form
        /// forcing, then the teleport.
        /// </summary>
        private void Update()
        {
            base.Update();
            //Stop updating
            if (Stamina <= 0) return;
            if(bAllPlayerDead)
            {
                // The taunt waits until the boss is idle, so an attack already under way is not
                // cut off.
                if(Fsm.IsCurrentState<EnemyIdle>())
                {
                    Fsm.ChangeState< BossTauntAfterAllPlayerDeath>(999);
                }
                return;
            }
            
            
            // A pending phase change takes precedence, so form forcing and teleporting are skipped
            // on the frame it starts.
            if(Update_CheckForHealthPhaseChange() == true) return;

            
            //Check if we need to change form
            if(bDoNotAttemptToQuickChangeToCurrentMode == false)
            {
                // Phase 3 forces Dragon and phase 2 forces Fish; other phases are left alone. The
                // quick change only happens from idle or walk, and its priority of 998 is below
                // the 99999 used for the phase-change state.
                if(m_HealthPhase == 3)
                {
                    if(_currentForm != Forms.Dragon)
                    {
                        if(Fsm.IsCurrentState<EnemyIdle>() || Fsm.IsCurrentState<EnemyWalk>())
                        {
                            _currentForm = Forms.Dragon;                        
                            ChangeState<SabukoChangeFormQuick_BackToCurrentForm>(998);
                            return;
                        }
                    }
                }
                else if(m_HealthPhase == 2)
                {
                    if(_currentForm != Forms.Fish)
                    {
                        if(Fsm.IsCurrentState<EnemyIdle>() || Fsm.IsCurrentState<EnemyWalk>())
                        {
                            _currentForm = Forms.Fish;
                            ChangeState<SabukoChangeFormQuick_BackToCurrentForm>(998);
                            return;
                        }
                    }
                }
            }

            //Teleport attack
            AttemptTeleport();
        }

        //Change blockable and unblockable
        public override void DoAttack(ComboMove potentialComboMove)
        {
            // The base attack runs first; afterwards Unblockable is recomputed by a linear search
            // of _AllBlockableAttacks for this combo's target move.
            base.DoAttack(potentialComboMove);

            // With a null combo, the search is skipped and Unblockable keeps whatever value the
            // previous attack left.
            if(potentialComboMove == null) return;


            bool IsAttackUnblockable = true;
            for(int i = 0 ; i < _AllBlockableAttacks.Length ; ++i)
            {
                if(_AllBlockableAttacks[i] == potentialComboMove.ToMove)
                {
                    IsAttackUnblockable = false;
                    break;
                }
            }
            Unblockable = IsAttackUnblockable;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if(_DragonInferno_Side != null)
            {
                _DragonInferno_Side.OnSpawn -= SetAttackToIgnore;
                _DragonInferno_Side.OnRemove -= SetAttackToIgnore;       
            }
            if(_HealthBarHud!= null)
            {
                _HealthBarHud.OnHudChange -= OnHudChange_Callback;
            }
        }
        /// <summary>
        /// CheckForHealthChange runs before any reaction, so a phase threshold crossed by this hit
        /// is handled first. A Slammed reaction is converted into a heavy reaction with no push; if
        /// that override reports true, the normal get-hit state is skipped.
        /// </summary>
        public override void ReactGetHit()
        {
            CheckForHealthChange();

            // Raises the attack countdown to at least the stun time but never lowers it. With a
            // stun time of 1.0, a countdown of 0.3 becomes 1.0, while 2.0 stays 2.0.
            if(Countdown_AttackTime < _AISetting.AttackTime_StunFromHit)
            {
                Countdown_AttackTime = _AISetting.AttackTime_StunFromHit;
            }
            IsAggressive = true;

            Debug.LogFormat("<color=#00ff00ff>ReactGetHit</color> Stamina = {0}", Stamina);
            
            m_Blocking_LastHitCountdown = _AISetting.Blocking_LastHitDoNotBlockUntil;
            
            if(VictimReaction.GetReactionType(false) == ReactionType.Slammed)
            {
                if(OnAttacked_OverrideDamageInfo(ReactionType.Heavy, new Vector2(0,0), !m_bPhaseChange) == true)
                {
                    return;
                }
            }
            ChangeState<EnemyGetHit>(9999);
        }
        /// <summary>
        /// First tries to treat the knockdown as a heavy hit with a push of (5,0). Only if that
        /// returns false is the boss knocked down; it then becomes passive and the manager makes
        /// another attacker aggressive.
        /// </summary>
        public override void ReactKnockdown()
        {
            CheckForHealthChange();

            if(OnAttacked_OverrideDamageInfo(ReactionType.Heavy, new Vector2(5,0), !m_bPhaseChange) == true)
            {
                return;
            }
            IsAggressive = false;
            CombatEnitityMainManager.GetInstance().EnemyKnockDown_SetTheOtherWhoIsAttackingToAgressive(this);
            ChangeState<EnemyKnockdown>(9999);
        }
        /// <summary>
        /// Same flow as ReactKnockdown, except that the push comes from the incoming attack's
        /// stand-reaction impulse.
        /// </summary>
        public override void ReactBlownback()
        {
            CheckForHealthChange();

            if(OnAttacked_OverrideDamageInfo(ReactionType.Heavy, VictimReaction.GetAttackDamageInfo().StandReaction.PushImpulse, !m_bPhaseChange) == true)
            {
                return;
            }

            IsAggressive = false;
            CombatEnitityMainManager.GetInstance().EnemyKnockDown_SetTheOtherWhoIsAttackingToAgressive(this);
            ChangeState<EnemyBlownback>(9999);
        }
        public override void ReactGroundhit()
        {
            CheckForHealthChange();
            base.ReactGroundhit();
        }
        public override void ReactHeldhit()
        {
            CheckForHealthChange();
            base.ReactHeldhit();
        }
        public override bool ValidateHit(Collider attackCollider, Collider defenseCollider, IAttacking attacker, IDamageable damagerable)
        {
            return base.ValidateHit(attackCollider, defenseCollider, attacker, damagerable);
        }
        /// <summary>
        /// Projectiles are cleared before the base death handling. Afterwards, player controls are
        /// switched off, players are made unhittable and enemy AI is turned back on for the defeat
        /// sequence.
        /// </summary>
        public override void DeathEvent(DamageInfo damageInfo)
        {
            _LieDownTime = 60;
            TurnOffProjectiles();
            base.DeathEvent(damageInfo);
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(false);
            CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(true);
            CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(bEnable: true);
            EnableVFXOnWall(false);

            // Keeps the lower of the stored best completion and this run's time.
            if(Singleton<SessionManager>.instance.TimePlayedThisRun < PersistentData.Instance.SpeedruniestCompletion)
            {
                PersistentData.Instance.SpeedruniestCompletion = (uint)Singleton<SessionManager>.instance.TimePlayedThisRun;
            }

        }
        /// <summary>
        /// The boss cannot be hit during the jump to the top of the door; otherwise the base rules
        /// apply.
        /// </summary>
        public override bool CanGetHit()
        {
            if(Fsm.IsCurrentState<SabukoJumpToTopOfDoor>())
            {
                return false;
            }

            return base.CanGetHit();
        }

        /// <summary>
        /// The checks run in a fixed order. A grab, where this boss is the puppet master, comes
        /// first, then air or climbing attacks, then charge, wall-jump and the boss's special
        /// moves. Because of this order, a charge move made while CanAirAttack is true goes to
        /// EnemyJumpAttack.
        /// </summary>
        protected override void ChangeToAttackState()
        {
            if(Puppet.IsMaster)
            {
                if(CurrentMove is ThrowMoveDescription)
                {
                    ChangeState<EnemyMasterThrow>();
                    Puppet.Slave.Thrown();
                }
                else
                {
                    ChangeState<EnemyMasterAttack>();
                }
            }
            else if(CanAirAttack || Climb.IsClimbing)
            {
                ChangeState<EnemyJumpAttack>();
            }
            else if(CurrentMove is ChargeMoveDescription)
            {
                ChangeState<EnemyChargeAttack>();
            }    
            else if(CurrentMove is WallJumpMoveDescription)
            {
                ChangeState<EnemyWallJumpMove>();
            }   
            else if(CurrentMove is SabukoSpecialMoveDescription)
            {
                // Each special move maps to its own opening state. RandomPreviousAttack enters no
                // attack state here; instead it calls DoPreviousAttack, which picks a form from
                // the health phase.
                SabukoSpecialMoveDescription sMove = CurrentMove as SabukoSpecialMoveDescription;

                switch(sMove.SpecialMoveToPerform)
                {
                    case SabukoSpecialMoveDescription.SpecialMove.RabbitMirage:
                        ChangeState<Sabuko_RabbitMarage_TeleportOut>();
                        break;

                    case SabukoSpecialMoveDescription.SpecialMove.FishRain:
                        ChangeState<Sabuko_FishRain_JumpingUp>();
                        break;

                    case SabukoSpecialMoveDescription.SpecialMove.FishStream:
                        ChangeState<Sabuko_FishStream>();
                        break;

                    case SabukoSpecialMoveDescription.SpecialMove.DragonInferno:
                        
                        ChangeState<Sabuko_DragonInferno>();
                        break;

                    case SabukoSpecialMoveDescription.SpecialMove.DragonFirewall:
                        
                        ChangeState<Sabuko_DragonFireWall>();
                        break;

                    case SabukoSpecialMoveDescription.SpecialMove.RandomPreviousAttack:
                        DoPreviousAttack(inWhichForm:Forms.None, inDoPreviousAttackNumber:-1);

                        break;
                    default:
                        Debug.LogError("Invalid special move: " + sMove.SpecialMoveToPerform.ToString());
                        break;
                }
            }                 
            else
            {
                ChangeState<EnemyAttack>();
            }
        }

        /// <summary>
        /// After the base defeat handling, the boss enters Boss_DefeatStart and then raises the
        /// final-defeat event.
        /// </summary>
        protected override void PlayDefeatedState()
        {
            base.PlayDefeatedState();
            ChangeState<Boss_DefeatStart>();

            if(_RCGEvent_BossDefeatFinal != null)
            {
                EventManager.instance.CallEvent(_RCGEvent_BossDefeatFinal);            
            }
            else
            {
                Debug.LogError("Missing _RCGEvent_BossDefeatFinal. we need something to keep track of enemies death");
            }

        }
        #region Teleport Attack
        /// <summary>
        /// Teleports only when AI state changes are enabled, a target exists, the boss is idle or
        /// walking, and the AI brain is not idle. The trigger is a horizontal gap of more than 4
        /// units: the target at x 6 and the boss at x 1 gives 5 and teleports, while a gap of 3.5
        /// does not.
        /// </summary>
        public void AttemptTeleport()
        {
            if(!GetEnableAIChangeState()) return;

            if(_target == null) return;

            if(!Fsm.IsCurrentState<EnemyIdle>() && !Fsm.IsCurrentState<EnemyWalk>())
            {
                return;
            }
            if(FsmAIBrain != null  && FsmAIBrain.IsCurrentState<AI_Idle>()) return;
            if(Mathf.Abs((_target.transform.position - transform.position).x ) > 4.0f)
            {
                StartTeleport(WhatToDoAfterTeleportOut.ChaseTarget);
            }
        }
        /// <summary>
        /// AI state changes stay off from here until FinishTeleportIn, so the AI cannot interrupt
        /// the teleport. The chosen follow-up is stored for both finish methods.
        /// </summary>
        public void StartTeleport(WhatToDoAfterTeleportOut inWhatToDo)
        {
            mWhatToDoAfterTeleportOut = inWhatToDo;
            SetAIChangeState(false);
            ChangeState<SabukoTeleportOut>(100);
        }
        /// <summary>
        /// Runs the follow-up chosen in StartTeleport: reappear beside the target, or hand off to
        /// the rabbit mirage. Any other value does nothing.
        /// </summary>
        public void FinishTeleportOut()
        {
            switch(mWhatToDoAfterTeleportOut)
            {
                case WhatToDoAfterTeleportOut.ChaseTarget:
                    TeleportChaseTarget();
                break;
                case WhatToDoAfterTeleportOut.BunnyMarage:
                    TeleportInRabbitMarage();
                break;
            }
        }
        /// <summary>
        /// Both cases end by returning the boss to idle.
        /// </summary>
        public void FinishTeleportIn()
        {
            switch(mWhatToDoAfterTeleportOut)
            {
                case WhatToDoAfterTeleportOut.ChaseTarget:
                    SetAIChangeState(true);
                    break;
                case WhatToDoAfterTeleportOut.BunnyMarage:
                    //Rabbit enables AI after its animation is done
                    SetAIChangeState(false);
                    break;
            }
            ChangeState<EnemyIdle>();
        }
        /// <summary>
        /// Moves the boss to 1 unit from the target, on the side it came from, at y 0; z is taken
        /// from the target. With the boss at x 8 and the target at x 3, dir.x is -5, so the boss
        /// lands at x 4. With no target the position is left unchanged, but the teleport-in state
        /// still plays.
        /// </summary>
        public void TeleportChaseTarget()
        {
            bool atLeastOnePlayerAlive = true;
            Vector3 finalPosition = Vector3.zero;

            if(_target == null)
            {
                atLeastOnePlayerAlive = false;
            }

            float DistanceFromPlayer = 1.0f;
            if(atLeastOnePlayerAlive)
            {
                Vector3 dir = _target.transform.position - transform.position;

                finalPosition = _target.transform.position;
                if(dir.x < 0)
                {
                    finalPosition.x += DistanceFromPlayer;
                }
                else
                {
                    finalPosition.x -= DistanceFromPlayer;
                }
                finalPosition.y = 0.0f;
                transform.position = finalPosition;
            }

            ChangeState<SabukoTeleportIn>();        
        }
        #endregion Teleport Attack


        #region Phase
        public void SetPhaseChange(bool inValue)
        {
            m_bPhaseChange = inValue;
        }
        public bool IsPhaseChanging()
        {
            return m_bPhaseChange;
        }

        /// <summary>
        /// Freezes the boss's AI on AI_Idle, makes it unhittable and flags the phase change; Update
        /// starts the transition later, once the boss is idle or walking. m_HealthPhase is read
        /// after the base call and treated as the new phase. Phase 3 also zeroes
        /// BossStaminaPercentage and calls DeathEventSabuko_Phase4.
        /// </summary>
        protected override void HealthBelowChange()
        {
            base.HealthBelowChange();

            var nextPhase = m_HealthPhase;
            DebugLog("HealthBelowChange nextPhase = " + nextPhase);

            SetAIChangeState(false);
            AI_ChangeState_NonStandard<AI_Idle>(999);
            _CanNotGetHit = true;
            m_bPhaseChange = true;

            SetAttackToIgnore();

            if(nextPhase == 3)
            {
                BossStaminaPercentage = 0;
                DeathEventSabuko_Phase4();
            }
        }

        /// <summary>
        /// Returns true when it starts the transition, so Update does nothing more that frame.
        /// m_HealthPhase has to be between 1 and the length of mAllPhaseChangeSetting for the
        /// lookup to work. The flag is cleared here, and the boss's own AI state change plus enemy
        /// AI are switched back on.
        /// </summary>
        bool Update_CheckForHealthPhaseChange()
        {
            if(m_bPhaseChange)
            {
                if(Fsm.IsCurrentState<EnemyIdle>() || Fsm.IsCurrentState<EnemyWalk>())
                {
                    mPhaseChangeSettings_Current = mAllPhaseChangeSetting[m_HealthPhase-1];   
                    TurnOffProjectiles();                 
                    ChangeState<SabukoPhaseChange>(99999);
                    
                    m_bPhaseChange = false;
                    bEnableAIChangeState = true;
                    CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(true, true);
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Passes the current phase's form, so the form change after landing uses that phase's
        /// settings.
        /// </summary>
        public void JumpToTopEntranceAfterPhaseChangeAnimation()
        {
            JumpToTopEntrance(PlayChangeForm:true, forms:mPhaseChangeSettings_Current.mForm);
        }
        public Vector3 GetPosTopOfDoor()
        {
            return _ChangePhase_TopOfDoor.position;
        }
        /// <summary>
        /// Freezes and protects everyone before the jump, which runs at priority 10000. If
        /// PlayChangeForm is false or forms is None, nextFormAfterPhaseChange keeps its earlier
        /// value.
        /// </summary>
        void JumpToTopEntrance(bool PlayChangeForm = false, Forms forms = Forms.None)
        {
            WhenJumpingToTopTurnOffAIandHits(true);
            bPlayChangeFormAfterJump =  PlayChangeForm;

            if(bPlayChangeFormAfterJump && forms != Forms.None)
            {
                nextFormAfterPhaseChange = forms;                
            }

            ChangeState<SabukoJumpToTopOfDoor>(10000);
        }
        void JumpFromTopDoorToPlayer()
        {
            ChangeState<SabukoJumpFromDoorToPlayer>();
        }
        #endregion Phase

        /// <summary>
        /// Applies the form stored by the last JumpToTopEntrance that supplied one; None skips the
        /// change.
        /// </summary>
        public void FormChangeAfterJumpDownFromTopDoor()
        {
            if(nextFormAfterPhaseChange != Forms.None)
            {
                FormChange(nextFormAfterPhaseChange);
            } 
        }
        /// <summary>
        /// With None, the current form is kept, but the long form-change state still plays.
        /// </summary>
        public void FormChange(Forms form = Forms.None)
        {
            if(form != Forms.None)
            {
                _currentForm = form;
            }
            ChangeState<SabukoChangeFormLong>();
        }

        /// <summary>
        /// With true, every enemy, this boss included, has its AI frozen on AI_Idle and is made
        /// unhittable, and so is every non-enemy entity. With false, other entities are restored
        /// and other enemies are sent back toward their targets, but this boss is excluded, so its
        /// own AI and hit flags are not restored here.
        /// </summary>
        void WhenJumpingToTopTurnOffAIandHits(bool toTop)
        {
            if(toTop)
            {
                List<CombatEntity> enemies = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy);
                for(int i = 0 ; i < enemies.Count ; ++i)
                {
                    EnemyEnitity senemy = enemies[i] as EnemyEnitity;
                    if( senemy != null) 
                    {
                        senemy.SetAIChangeState(false);
                        senemy.AI_ChangeState_NonStandard<AI_Idle>();
                        senemy._CanNotGetHit = true;
                    }
                }

                List<CombatEntity> nonenemieies = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity_Excluding(TeamType.Enemy);
                for(int i = 0 ; i < nonenemieies.Count ; ++i)
                {
                    nonenemieies[i]._CanNotGetHit = true;
                } 
            }
            else
            {
                List<CombatEntity> enemies = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy);
                for(int i = 0 ; i < enemies.Count ; ++i)
                {
                    EnemyEnitity senemy = enemies[i] as EnemyEnitity;
                    if(senemy != null && senemy != this) 
                    {
                        senemy._CanNotGetHit = false;
                        senemy.SetAIChangeState(true);
                        senemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(false);
                    }
                }

                List<CombatEntity> nonenemieies = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity_Excluding(TeamType.Enemy);
                for(int i = 0 ; i < nonenemieies.Count ; ++i)
                {
                    nonenemieies[i]._CanNotGetHit = false;
                }
            }
        }
        
        #region Enemies
        /// <summary>
        /// The index of the 1 in each weight array built by CameraControl_SetWhoToFollow implies
        /// the target-group order: slots 0 and 1 are the players, then Sabuko, the top balcony, the
        /// left balcony and the end area.
        /// </summary>
        public enum CameraFollowing
        {
            Players,
            Sabuko,
            TopBalcony,
            LeftBalcony,
            EndArea
        }
        /// <summary>
        /// Every call, whatever the case, also starts CoChangeCameraWeight.
        /// </summary>
        public void CameraControl_SetWhoToFollow(CameraFollowing whoToFollow)
        {
            switch(whoToFollow)
            {
                case CameraFollowing.Players:
                    //Players
                    float Player1_Weight = 0;
                    float Player2_Weight = 0;
    
                    // Each living player gets weight 1 and a dead one gets 0, so the camera frames
                    // only the survivors.
                    if(PlayerManager.Instance.IsPlayerAlive(0))
                    {
                        Player1_Weight = 1;
                    }
                    if(PlayerManager.Instance.IsPlayerAlive(1))
                    {
                        Player2_Weight = 1;
                    }

                     Set_CinemachingTargetGroupWeight(new float[]{Player1_Weight, Player2_Weight});
                    break;

                case CameraFollowing.Sabuko:
                Set_CinemachingTargetGroupWeight(new float[]{0,0,1});
                    break;

                case CameraFollowing.TopBalcony:
                Set_CinemachingTargetGroupWeight(new float[]{0,0,0,1});
                    break;
                case CameraFollowing.LeftBalcony:
                Set_CinemachingTargetGroupWeight(new float[]{0,0,0,0,1});
                    break;
                case CameraFollowing.EndArea:
                Set_CinemachingTargetGroupWeight(new float[]{0,0,0,0,0,1});
                    break;
            }

            StartCoroutine(CoChangeCameraWeight());
        }

        /// <summary>
        /// Only one summon sequence can run at a time. Calls made while one is running are ignored
        /// rather than queued.
        /// </summary>
        public void SpawnEnemies()
        {
            if(_CoSpawnEnemies == null)
            {
                _CoSpawnEnemies = StartCoroutine(SeperateSpawn());
            }
        }
        /// <summary>
        /// Summons once per spawn location, not once per nAmountSummon. With three locations, three
        /// enemies spawn, the one at index 1 using the second data. Then it returns the camera and
        /// controls, unfreezes the others, and waits before sending the boss back down.
        /// </summary>
        IEnumerator SeperateSpawn()
        {
            if(mPhaseChangeSettings_Current.nAmountSummon > 0)
            {
                CameraControl_SetWhoToFollow(CameraFollowing.LeftBalcony);

                yield return new WaitForSeconds(1.0f);

                for(int i = 0 ; i < allSpawnLocations.Length; i++)
                {
                    Data_EnemySpawnPerScene.EnemyToSpawnData whatToSpawn = mEnemyToSpawn;

                    if(i == 1)
                    {
                        whatToSpawn = mEnemyToSpawn_Second;
                    }


                    CombatEntity currCombatEntitiy = CombatEnitityMainManager.GetInstance().SpawnOffScreen(true, allSpawnLocations[i], whatToSpawn);
                    
                    EnemyEnitity currEnemy = currCombatEntitiy as EnemyEnitity;
                    if(currEnemy)
                    {
                        // Summoned enemies are set to drop no coins.
                        currEnemy._ValueOfCoinsDropped = 0.0f;
                    }
                    yield return new WaitForSeconds(0.25f);
                }
                yield return new WaitForSeconds(0.5f);
            }
            //Set camera back
            CameraControl_SetWhoToFollow(CameraFollowing.Players);
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
            yield return new WaitForSeconds(0.5f);

            //Turn on AI
            CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(true, false);
            WhenJumpingToTopTurnOffAIandHits(false);
            //count down to jump back to player
            float fCountdownToAttackPlayer = mPhaseChangeSettings_Current.fWhenToJump;
            // The enemy list includes the boss, so a count above 1 means at least one summoned
            // enemy is still alive. With a 15-second wait and two summons, the count starts at 3.
            // The loop ends when both summons are gone (count 1) or when 15 seconds of frame time
            // have passed, whichever comes first.
            int countEnemiesLeft = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy).Count;
            while(fCountdownToAttackPlayer >0 && countEnemiesLeft > 1)
            {
                fCountdownToAttackPlayer-= Time.deltaTime;
                countEnemiesLeft = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy).Count;
                yield return null;
            }

            //Attack Players here..
            if(bAllPlayerDead == false)
            {                
                ChangeState<SabukoJumpFromDoorToPlayer>(100);
            }
            _CoSpawnEnemies = null; 
        }


        #endregion

        #region Rabbit Marage
        /// <summary>
        /// Chooses the flipped effect when the boss is right of x 1.0: x 2.5 uses the flipped
        /// prefab, x 0.5 the normal one. The effect follows the boss's transform, and its sort
        /// proxy is tied to the character sprite with priority 5, so its draw order follows the
        /// sprite.
        /// </summary>
        public void PlayRabbitMirage_PhaseIn()
        {
            VfxManager.Flags refflags = VfxManager.Flags.None;
            refflags |= VfxManager.Flags.InheritParentPosition;
            GameObject vfxPrefab = _vfxPrefab_PlayAtPhasingIn;
            if(transform.position.x > +1.0f)
            {
                vfxPrefab = _vfxPrefab_PlayAtPhasingIn_Flip;
            }
            VfxObject retObject = VfxManager.Get.Play(vfxPrefab, transform, refflags, new Vector3());
            
            RalleLio.SortProxy sp =  retObject.Vfx.GetComponentInChildren<RalleLio.SortProxy>();
            
			if(sp != null)
			{
				if(CharacterSprite != null)
				{
					sp.sortWithObj = CharacterSprite.gameObject;
					sp.sortWithPriority = 5;
				}
				sp.updateTarget(null);
			}
        }
        /// <summary>
        /// Backing field for mRabbitMirage_HitEnd. OnCollisionEnter sets it to true; nothing in
        /// this class sets it back to false.
        /// </summary>
        bool mRabbitMirageHit = false;
        public bool mRabbitMirage_HitEnd
        {
            get
            {
                return mRabbitMirageHit;
            }
            set
            {
                mRabbitMirageHit = value;
            }
            
        }
        
        public void TestCollisionRabbitMarageEnd(CollisionResponse inCollisionResponse, Collider inCollider)
        {
        }

        /// <summary>
        /// Any collision with a GameObject whose name ends in "Collision" marks the end of the
        /// mirage.
        /// </summary>
        public void OnCollisionEnter(Collision inCollision)
        {
            if(inCollision.gameObject.name.EndsWith("Collision"))
            {
                mRabbitMirage_HitEnd = true;
            }
        }
        /// <summary>
        /// The location controller positions the boss first, and then the teleport-in state plays
        /// from that spot.
        /// </summary>
        public void TeleportInRabbitMarage()
        {
            _rabbitMirageLocationController.DoTeleportIn(this);
            ChangeState<Sabuko_RabbitMarageTeleportIn>(999);
        }
        #endregion

        #region FishRain
        public void _ANIMATION_FireFishRain()
        {
            _fishRainController.FireFishRain();
        }
        #endregion

        #region Fish Stream
        public void _ANIMATION_FireFishstream()
        {
            _fishStreamController.StartFishStreamAttack();
        }
        #endregion
        #region Dragon Inferno
        /// <summary>
        /// Targets are chosen from current positions before spawning. Each spawn raises OnSpawn,
        /// which reruns SetAttackToIgnore.
        /// </summary>
        public void _ANIMATION_FireDragonInferno()
        {
            _DragonInferno_Side.SetWhichToTargetBaseOnPosition();
            _DragonInferno_Side.SpawnOnAllPosition();
        }
        /// <summary>
        /// Tracks which inferno side the boss is in from the trigger names: -1 for left, +1 for
        /// right.
        /// </summary>
        private void OnTriggerEnter(Collider inCollider)
        {
            if(inCollider.name == "DragonInferno_Left")
            {
                _DragonInferno_WhichSideEntityOn = -1;
            }
            else if(inCollider.name == "DragonInferno_Right")
            {
                _DragonInferno_WhichSideEntityOn = +1;
            }
        }
        /// <summary>
        /// Leaving either trigger resets the side to 0, even if the boss is still inside the other
        /// one.
        /// </summary>
        private void OnTriggerExit(Collider inCollider)
        {
            switch(inCollider.name)
            {
                case "DragonInferno_Left":
                case "DragonInferno_Right":
                    _DragonInferno_WhichSideEntityOn = 0;
                break;

                default:
                break;
            }
        }
        #endregion

        #region Dragon Firewall
        /// <summary>
        /// The firewall is created at the boss's position with no rotation and no parent, so it
        /// stays where it was placed.
        /// </summary>
        public void _ANIMATION_DragonFirewall()
        {
            GameObject.Instantiate(_DragonFirewall_Prefab, transform.position, Quaternion.identity);
        }
        #endregion

        #region DoPreviousAttack
        /// <summary>
        /// Set by DoPreviousAttack from its caller: -1 from RandomPreviousAttack and the landing
        /// follow-ups after fish rain or inferno, and 1 from DoWallJumpAfterLanding.
        /// </summary>
        public int _DoPreviousAttack_AttackNumber {get;set;}
        /// <summary>
        /// With None or Normal, the form comes from the phase. Phase 2 always gives Rabbit. Any
        /// other phase uses the integer Random.Range(0,2), which yields 0 or 1, for an even
        /// Rabbit-or-Fish choice. An explicit form is used as given. Quick changes back to the
        /// phase form are then blocked.
        /// </summary>
        void DoPreviousAttack(Forms inWhichForm = Forms.None, int inDoPreviousAttackNumber = -1)
        {
            DebugLog("DoPreviousAttack currentphase =" + m_HealthPhase);
            _DoPreviousAttack_AttackNumber = inDoPreviousAttackNumber;
            if(inWhichForm == Forms.None || inWhichForm == Forms.Normal)
            {
                switch(m_HealthPhase)
                {
                    case 2:
                        _currentForm = Forms.Rabbit;
                        break;
                    default:
                        var randomChoice = UnityEngine.Random.Range(0,2);
                        if(randomChoice == 0)
                        {
                            _currentForm = Forms.Rabbit;                
                        }
                        else
                        {
                            _currentForm = Forms.Fish;                
                        }
                        break;
                }     
            }    
            else
            {
                _currentForm = inWhichForm;
            }

            bDoNotAttemptToQuickChangeToCurrentMode = true; 
            ChangeState<SabukoChangeFormQuick_PreviousForm>(999);
        }

        /// <summary>
        /// Returns true only when it started the rabbit follow-up, which lets the caller know
        /// another state has taken over. With a chance of 0.2, a roll of 0.15 triggers it and 0.5
        /// does not.
        /// </summary>
        public bool DoQuickAttackAfterWaterRainLanding()
        {
            var randomChance = UnityEngine.Random.Range(0,1.0f);
            if(randomChance < _fishRain_PercentToFollowUpWithRabbitAttack)
            {
                DoPreviousAttack(inWhichForm:Forms.Rabbit, inDoPreviousAttackNumber:-1);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same pattern as the fish-rain follow-up, but the follow-up switches to the Fish form.
        /// </summary>
        public bool DoQuickAttackAfterInferno()
        {
            var randomChance = UnityEngine.Random.Range(0,1.0f);
            if(randomChance < _DragonInferno_FishStreamFollowUp)
            {
                DoPreviousAttack(inWhichForm:Forms.Fish, inDoPreviousAttackNumber:-1);
                return true;
            }
            return false;
        }
        #endregion

        #region AttackToIgnore
        /// <summary>
        /// Fills the AI's four ignore slots by phase. Phase 1 ignores forward heavy and forward
        /// special. Phase 2 ignores forward special, and also Heavy while fish-rain bullets are
        /// active. Phase 3 ignores Heavy only while at least one side-inferno object exists. Phase
        /// 0 leaves every slot alone, and the default case leaves slot 3 unchanged.
        /// </summary>
        public void SetAttackToIgnore()
        {
            switch(m_HealthPhase)
            {
                case 0://Not used
                break;

                case 1:
                    mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[1] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[2] = AI_MoveToAttackRange.AttackType.ForwardHeavy;
                    mAllAttackToIgnore[3] = AI_MoveToAttackRange.AttackType.ForwardSpecial;
                break;

                case 2:
                    mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[1] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[2] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[3] = AI_MoveToAttackRange.AttackType.ForwardSpecial;
                    if(_fishRainController.IsAnyBulletsActive())
                    {
                        mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.Heavy;
                    }
                break;

                case 3:
                    mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[1] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[2] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[3] = AI_MoveToAttackRange.AttackType.None;
                    if(_DragonInferno_Side.GetObjectCount() >= 1)
                    {
                        mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.Heavy;                    
                    }
                break;

                default:
                    mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[1] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[2] = AI_MoveToAttackRange.AttackType.None;
                break;
            }
        }

        #endregion

        #region Attack_Projectile
        /// <summary>
        /// Fires in the direction the boss faces, on the enemy team.
        /// </summary>
        public void _ANIMATION_FireSwordProjectile()
        {
            _SwordProjectile.FireProjectile(Facing.FacingSign,TeamType.Enemy);
        }
        #endregion

        #region  VFX_Sabuko_BackFromFormChange
        /// <summary>
        /// Enabling first disables the effect, so an effect that is already on restarts instead of
        /// being left as it was.
        /// </summary>
        public void EnableVFXOnWall(bool bEnable)
        {
            if(_VFXOnWall == null)
            {
                Debug.LogError("no vfx on wall");
                return;
            }
            if(bEnable)
            {
                _VFXOnWall.DisableFormChange();
                _VFXOnWall.EnableFormChange();
            }
            else
            {
                _VFXOnWall.DisableFormChange();
            }
        }
        #endregion


        void DebugLog(string inDebug)
        {
            Debug.LogFormat("<color=#888800ff>Sabuko: </color> {0}", inDebug);
        }


        
        #region OnAirAE
        /// <summary>
        /// A follow-up is only considered after a jump move flagged FollowUpAttackAfterLanding.
        /// Phase 0 returns false; every other phase goes to DoWallJumpAfterLanding.
        /// </summary>
        public override bool ChangeStateAfterLanded()
        {
            bool bFollowup = false;

            if(CurrentMove is JumpMoveDescription)
            {
                JumpMoveDescription jmd = CurrentMove as JumpMoveDescription;
                bFollowup = jmd.FollowUpAttackAfterLanding;
            }

            if(!bFollowup)
            {
                return false;
            }
            switch(m_HealthPhase)
            {
                case 0://Not used
                    return false;
                case 1:
                    return DoWallJumpAfterLanding();
                
                
                case 2:
                    return DoWallJumpAfterLanding();
                    

                case 3:
                default:                        
                    return DoWallJumpAfterLanding();
            }
        }
        /// <summary>
        /// If the roll falls below _DoRabbitAttackAfterLanding, phase 1 starts the
        /// "SabukoJumpToWall" move and later phases start a rabbit previous attack numbered 1. It
        /// returns false whether or not a follow-up was started.
        /// </summary>
        bool DoWallJumpAfterLanding()
        {
            var randomChance = UnityEngine.Random.Range(0,1.0f);
            if(randomChance < _DoRabbitAttackAfterLanding)
            {
                if(m_HealthPhase == 1)
                {
                    CurrentMove = CharacterDescription.Moves["SabukoJumpToWall"];
                    ChangeState<EnemyWallJumpMove>(100);
                }
                else
                {         
                    DoPreviousAttack(inWhichForm:Forms.Rabbit, inDoPreviousAttackNumber:1);
                }
                }
            return false;
        }
        #endregion
        #region KillAllEntitiesAfterChangingForm
        /// <summary>
        /// Makes both players drop held objects and ends any grab where a player is the puppet
        /// master, returning that player to idle. Then it kills every other enemy by setting
        /// stamina to -100 and calling DeathEvent with the shared damage info.
        /// </summary>
        public void _ANIMATION_FormChange_AttackPlayerAndEnemies()
        {
            _DamageInfoToEnemies.Attacker = this;
           
            var player = PlayerManager.Instance.PlayerOne;
            if(player != null)
            {
                player.DropPickupObject();
            }
            player = PlayerManager.Instance.PlayerTwo;
            if(player != null)
            {
                player.DropPickupObject();
            }
            setGrabBackToNormal(PlayerManager.Instance.PlayerOne);
            setGrabBackToNormal(PlayerManager.Instance.PlayerTwo);

            List<CombatEntity> enemies = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy);
            //Kill everyone
            for(int i = 0 ; i < enemies.Count ; ++i)
            {
                if(enemies[i] == this)
                {
                    continue;
                }

                CombatEntity enity = enemies[i];
                // Enemies already dead and lying down are skipped, so DeathEvent is not repeated
                // on them.
                if(enity.Stamina <= 0 && enity.Fsm.IsCurrentState<EnemyLie>())
                {
                    continue;
                }
                enity.Stamina = -100;
                enity.DeathEvent(_DamageInfoToEnemies);
            
            }
        }
        void setGrabBackToNormal(Player inPlayer)
        {
            if(inPlayer != null  && inPlayer.Puppet.IsMaster)
            {
                inPlayer.Puppet.Break();
                inPlayer.Fsm.ChangeState<PlayerIdle>();
            }
        }
        #endregion
        /// <summary>
        /// Subscribes to the HUD's change event once its final-bar animation starts. The callback
        /// sets the final-phase stamina display.
        /// </summary>
        public void ChangeHealthBar()
        {
            _HealthBarHud = FindObjectOfType<UI_HUD_Boss>();
            
            _HealthBarHud.StartAnimationChangeToFinal();
            _HealthBarHud.OnHudChange += OnHudChange_Callback;
        }

        /// <summary>
        /// Unsubscribes itself, so it runs at most once for each ChangeHealthBar call.
        /// </summary>
        void OnHudChange_Callback()
        {
            BossStaminaPercentage = FinalBossToFinalPhaseOnGUI;
            _HealthBarHud.OnHudChange -= OnHudChange_Callback;
        }

        public void PlayPhaseChangeSFX()
        {
            PlayPhaseChangeAudio(m_HealthPhase);
        }
        /// <summary>
        /// Called when a phase change starts and on death, so no fish, stream or inferno projectile
        /// outlives those moments.
        /// </summary>
        public void TurnOffProjectiles()
        {
            _fishRainController.StopAllBullets();
            _fishStreamController.StopStream();
            _DragonInferno_Side.DestroyAllProjectiles();
        }

        /// <summary>
        /// True while a phase change is pending, or while any phase-change or door-top state is the
        /// current or next state. Checking the next state as well covers the frame before the
        /// switch takes effect.
        /// </summary>
        public bool IsChangingPhaseAndShouldNotHurtPlayer()
        {
            if(m_bPhaseChange)
            {
                return true;
            }

            if(Fsm.IsCurrentState<SabukoPhaseChange>() || Fsm.IsNextState<SabukoPhaseChange>())
            {
                return true;
            }
            if(Fsm.IsCurrentState<SabukoJumpToTopOfDoor>() || Fsm.IsNextState<SabukoJumpToTopOfDoor>())
            {
                return true;
            }

            if(Fsm.IsCurrentState<SabukoLandOnTopOfDoor>() || Fsm.IsNextState<SabukoLandOnTopOfDoor>())
            {
                return true;
            }
            if(Fsm.IsCurrentState<SabukoTauntOnTopOfDoor>() || Fsm.IsNextState<SabukoTauntOnTopOfDoor>())
            {
                return true;
            }


            return false;
        }


    }
}
