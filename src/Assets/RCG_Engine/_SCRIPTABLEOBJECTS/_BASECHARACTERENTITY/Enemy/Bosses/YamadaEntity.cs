/*
 * Runs the Yamada boss on top of BossBaseEntity. It turns the current move into an attack state,
 * reacts to hits and pit falls, and switches phases, places teleport landings and times the force
 * field. Animation events are forwarded to the force field, worm-chi and matter crusher
 * controllers, each given the current health phase. Phase changes happen in two steps:
 * HealthBelowChange raises m_bPhaseChange and makes the boss unhittable, then Update_PhaseChange
 * waits for an idle or walk state before ChangePhaseBaseOnHealthPhase runs. m_HealthPhase and the
 * force field circle's active flag also decide which attack types SetAttackToIgnore hides from the
 * AI.
 */
using NaughtyAttributes;
using UnityEngine;

namespace VALLARIA
{
    public class YamadaEntity : BossBaseEntity
    {
        // Stat Functions --------------------------------------------------------
        protected override void ChangeToAttackState()
        {
            // As puppet master, a throw move enters the master throw state and also calls Thrown
            // on the slave; any other move uses the plain master attack state.
            if (Puppet.IsMaster)
            {
                if (CurrentMove is ThrowMoveDescription)
                {
                    ChangeState<EnemyMasterThrow>();
                    Puppet.Slave.Thrown();
                }
                else
                {
                    ChangeState<EnemyMasterAttack>();
                }
            }
            else
            {
                // Air attack or climbing is checked before the move type, so even a special move
                // becomes a jump attack while climbing.
                if (CanAirAttack || Climb.IsClimbing)
                    ChangeState<EnemyJumpAttack>();
                else if (CurrentMove is ChargeMoveDescription)
                    ChangeState<EnemyChargeAttack>();
                else if (CurrentMove is WallJumpMoveDescription)
                    ChangeState<EnemyWallJumpMove>();
                else if (CurrentMove is YamadaSpecialMoveDescription)
                {
                    // Special moves are dispatched on the enum value carried by the move
                    // description.
                    YamadaSpecialMoveDescription tYamadaSpecialMove = (CurrentMove as YamadaSpecialMoveDescription);
                    switch (tYamadaSpecialMove.SpecialMoveToPerform)
                    {
                        case YamadaSpecialMoveDescription.SpecialMove.TeleportOut_Normal:
                            ChangeState<YamadaTeleportOut_Normal>();
                            break;
                        case YamadaSpecialMoveDescription.SpecialMove.TeleportOut_To_TK_Attack_Phase2:
                            ChangeState<YamadaTeleportOut_To_TK_Attack_Phase2>();
                            break;
                        case YamadaSpecialMoveDescription.SpecialMove.TeleportOut_To_TK_Attack_Phase3:
                            ChangeState<YamadaTeleportOut_To_TK_Attack_Phase3>();
                            break;
                        case YamadaSpecialMoveDescription.SpecialMove.SuperHeroLandingAttack:
                            ChangeState<YamadaSuperHeroLandingAttack_Start>(100);
                            break;
                        case YamadaSpecialMoveDescription.SpecialMove.ForceField:
                            {
                                // If the circle is already active, no state change happens and the
                                // boss stays in its current state.
                                if (!_yamadaForceFieldObjectCircle.IsCurrentlyActive())
                                {
                                    ChangeState<YamadaForceField>();
                                }
                            }
                            break;
                        case YamadaSpecialMoveDescription.SpecialMove.ForceField_Shoot:
                            {
                                ChangeState<YamadaForceField_Shoot>();
                            }
                            break;
                        case YamadaSpecialMoveDescription.SpecialMove.MatterCrusher:
                            {
                                ChangeState<YamadaMatterCrusher_Start>();
                            }
                            break;
                        case YamadaSpecialMoveDescription.SpecialMove.WormChi_Start:
                            ChangeState<YamadaWormChi_Start>();
                            break;
                        // Nothing happens for WormChi_End here; the end state is entered through
                        // ChangeStateToYamadaWormChiEnd.
                        case YamadaSpecialMoveDescription.SpecialMove.WormChi_End:
                            break;
                        default:
                            // Any other enum value only logs an error and leaves the state
                            // unchanged.
                            Debug.LogError("Invalid special move: " + tYamadaSpecialMove.SpecialMoveToPerform.ToString());
                            break;
                    }
                }
                else
                {
                    ChangeState<EnemyAttack>();
                }
            }
        }

        private BackgroundColorChanger _BackgroundColorChanger;

        private float fTimeCounterSinceStart = 0;

        private void Awake()
        {
            // Base initialisation runs before the scene lookup.
            base.Awake();

            // FindObjectOfType returns the first active BackgroundColorChanger in the scene, or
            // null if there is none.
            _BackgroundColorChanger = GameObject.FindObjectOfType<BackgroundColorChanger>();
        }

        [SerializeField]
        [BoxGroup("Yamada_Debug_falloff")]
        private Transform _FallLocation;

        private void Update()
        {
            base.Update();

            // Once stamina is zero, the phase change and force field timer stop being updated.
            if (Stamina <= 0)
                return;
            // With every player dead, the taunt starts only from idle. The return skips phase and
            // force field updates even when the taunt is not started.
            if (bAllPlayerDead)
            {
                if (Fsm.IsCurrentState<EnemyIdle>())
                {
                    Fsm.ChangeState<BossTauntAfterAllPlayerDeath>(999);
                }
                return;
            }

            // Phase handling runs before the force field timer each frame.
            Update_PhaseChange();
            Update_ForceField();
        }

        #region For Animations  ------------------

        private void Update_ForceFalling()
        {
        }

        #endregion

        #region Event Calls --------------------

        public override void ReactGetHit()
        {
            // Each react handler starts with CheckForHealthChange before it picks a reaction
            // state.
            CheckForHealthChange();

            // Raises the countdown to at least the stun value and never lowers it: a countdown of
            // 0.5 with a stun value of 2 becomes 2, while 3 stays 3.
            if (Countdown_AttackTime < _AISetting.AttackTime_StunFromHit)
            {
                Countdown_AttackTime = _AISetting.AttackTime_StunFromHit;
            }

            IsAggressive = true;

            Debug.LogFormat("<color=#00ff00ff>ReactGetHit</color> Stamina = {0}", Stamina);

            m_Blocking_LastHitCountdown = _AISetting.Blocking_LastHitDoNotBlockUntil;

            // A Slammed hit is passed to the override as Heavy with zero push. When the override
            // returns true, the handler stops there and EnemyGetHit is not entered. The last
            // argument is false while a phase change is pending or during Abobo_TauntAfterAttack.
            if (VictimReaction.GetReactionType() == ReactionType.Slammed)
            {
                if (OnAttacked_OverrideDamageInfo(ReactionType.Heavy, new Vector2(0f, 0f), 
                    !m_bPhaseChange && !Fsm.IsCurrentState<Abobo_TauntAfterAttack>() ))
                {
                    return;
                }
            }

            ChangeState<EnemyGetHit>(9999);
        }

        public override void ReactKnockdown()
        {
            CheckForHealthChange();

            // The damage info is read only so that a hit from AboboStage_BigRockObject turns the
            // override's last argument false.
            DamageInfo tTempDamageInfo = VictimReaction.GetAttackDamageInfo();

            if (OnAttacked_OverrideDamageInfo(ReactionType.Heavy, new Vector2(5f, 0f),
                !m_bPhaseChange 
                && !Fsm.IsCurrentState<Abobo_TauntAfterAttack>()
                && !(tTempDamageInfo.Attacker is AboboStage_BigRockObject)))
            {
                return;
            }

            // The boss stops being aggressive while down, and the manager is told to hand
            // aggression to the other attackers.
            IsAggressive = false;
            CombatEnitityMainManager.GetInstance().EnemyKnockDown_SetTheOtherWhoIsAttackingToAgressive(this);

            ChangeState<EnemyKnockdown>(9999);
        }

        public override void ReactBlownback()
        {
            CheckForHealthChange();

            // Keeps the incoming stand reaction's push impulse but forces the reaction type to
            // Heavy.
            if (OnAttacked_OverrideDamageInfo(ReactionType.Heavy, VictimReaction.GetAttackDamageInfo().StandReaction.PushImpulse,
                !m_bPhaseChange
                && !Fsm.IsCurrentState<Abobo_TauntAfterAttack>()))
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

        public override void DeathEvent(DamageInfo damageInfo)
        {
            // The lie-down time is set before the base death handling runs, and the force field
            // circle is stopped after it.
            _LieDownTime = 50;
            base.DeathEvent(damageInfo);

            _yamadaForceFieldObjectCircle.ForceStop();
        }

        #endregion

        #region Attacks

        // NumberOfTaunts ------------------------------

        public int nNumberOfTaunts = 0;

        /// <summary>
        /// Order: base finish, then the ignore list is refreshed for the current phase, then the
        /// taunt counter is advanced.
        /// </summary>
        public override void AttackFinish()
        {
            base.AttackFinish();
            SetAttackToIgnore();
            DoTauntAfterAttack();
        }

        /// <summary>
        /// nNumberOfTaunts counts finished attacks. It reaches the threshold at the fifth attack in
        /// phase 0 and the fourth in later phases. Because the counter is not reset here, every
        /// later finished attack also enters YamadaTauntAfterAttack.
        /// </summary>
        void DoTauntAfterAttack()
        {
            nNumberOfTaunts++;

            Debug.Log("AttackFinish!!!!!! " + nNumberOfTaunts);

            int tTauntAfterAttack = 0;

            if (m_HealthPhase == 0)
            {
                tTauntAfterAttack = 5;
            }
            else
            {
                tTauntAfterAttack = 4;
            }

            if (nNumberOfTaunts >= tTauntAfterAttack)
            {
                ChangeState<YamadaTauntAfterAttack>(888);
            }
        }

        #endregion

        #region PhaseChange ----------------------------------

        /// <summary>
        /// Only marks the phase change as pending and makes the boss unhittable; the actual switch
        /// waits for Update_PhaseChange.
        /// </summary>
        protected override void HealthBelowChange()
        {
            base.HealthBelowChange();

            int tPhase = m_HealthPhase;

            m_bPhaseChange = true;
            _CanNotGetHit = true;
        }

        /// <summary>
        /// Set by HealthBelowChange and cleared by Update_PhaseChange. While set, pit damage is
        /// zero, FallIntoPit skips its health check and the react handlers pass false to the
        /// override.
        /// </summary>
        bool m_bPhaseChange = false;

        /// <summary>
        /// Health phase 1 plays YamadaPhaseChange and sets up phase 2. Health phase 2 plays the
        /// storm change and sets up phase 3. Both first disable the AI brain and force AI_Idle, and
        /// any other value only refreshes the ignore list.
        /// </summary>
        public void ChangePhaseBaseOnHealthPhase()
        {
            Debug.LogFormat("ChangePhaseBaseOnHealthPhase phase number = {0}", m_HealthPhase);

            switch (m_HealthPhase)
            {
                case 1:
                    AIBrain_SetEnable(false);
                    AI_ChangeState_NonStandard<AI_Idle>();
                    Fsm.ChangeState<YamadaPhaseChange>(9999);
                    ChangeToPhase2();
                    break;
                case 2:
                    AIBrain_SetEnable(false);
                    AI_ChangeState_NonStandard<AI_Idle>();
                    Fsm.ChangeState<YamadaPhaseChangeStorm>(9999);
                    ChangeToPhase3();
                    break;
            }

            // Runs for every phase value, so the ignore list matches the new m_HealthPhase.
            SetAttackToIgnore();
        }

        void ChangeToPhase2()
        {
            Debug.Log("ChangeToPhase2");

            // Queues a Special attack for the next idle.
            ForceAttackOnIdle(AI_MoveToAttackRange.AttackType.Special);
        }

        [SerializeField]
        [BoxGroup("Yamada ForceField")]
        private YamadaForceFieldObjectCircle _yamadaForceFieldObjectCircle;

        float _ForceField_TimeSinceLastSummon = 0f;

        [SerializeField]
        [BoxGroup("Yamada Worm-Chi")]
        private YamadaWormChiController _yamadaWormChiController;

        [SerializeField]
        [BoxGroup("Yamada Matter Crusher")]
        private YamadaMatterCrusherController _yamadaMatterCrusherController;

        [SerializeField]
        [BoxGroup("Yamada Storm")]
        private YamadaStormController _yamadaStormController;

        void ChangeToPhase3()
        {
            Debug.Log("ChangeToPhase3");

            // Unity's bool check skips the storm when the controller is unassigned or destroyed.
            if(_yamadaStormController)
            {
                _yamadaStormController.BeginStorm();
            }

            ForceAttackOnIdle(AI_MoveToAttackRange.AttackType.ForwardSpecial);
        }

        /// <summary>
        /// The change fires only from EnemyIdle or EnemyWalk, so it never cuts into an attack or
        /// hit state. The flag is cleared first, so it fires once per HealthBelowChange.
        /// </summary>
        bool Update_PhaseChange()
        {
            if (!m_bPhaseChange)
            {
                return false;
            }

            if (Fsm.IsCurrentState<EnemyIdle>()
                || Fsm.IsCurrentState<EnemyWalk>())
            {
                // The AI brain is disabled before the phase change, and all players lose control
                // and become unhittable during it.
                FsmAIBrain.enabled = false;
                m_bPhaseChange = false;
                ChangePhaseBaseOnHealthPhase();

                CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(false);
                CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(true);
                PlayPhaseChangeAudio(m_HealthPhase);

                return true;
            }

            return false;
        }

        #endregion

        #region Defeat State ---------------------------------

        /// <summary>
        /// Base defeat handling is followed by the Yamada defeat getup state.
        /// </summary>
        protected override void PlayDefeatedState()
        {
            base.PlayDefeatedState();

            ChangeState<YamadaDefeatGetup>(9999);
        }

        public void Defeat_StartAnimation()
        {
            // Uses the same fixed point that WhereToLand_Teleport returns when no player is alive.
            Vector3 tTemp = new Vector3(0f, 0.8192244f, -2.5f);
            transform.position = tTemp;

            ChangeState<Boss_DefeatStart>(999);
        }

        /// <summary>
        /// The idle animation is played before base FinishGetup, and the teleport comes after it.
        /// </summary>
        public override void FinishGetup()
        {
            GetupComplete();
            base.FinishGetup();

            Vector3 tPositionToTeleport;
            bool bTeleportResult = false;

            // Picks a spot _Teleport_XDistanceAway_Normal (3 by default) to one side of a random
            // alive player.
            tPositionToTeleport = WhereToLand_Teleport(_Teleport_XDistanceAway_Normal);
            bTeleportResult = CanTeleportTo(tPositionToTeleport);

            bTeleportResult = true;

            if (bTeleportResult)
            {
                transform.position = tPositionToTeleport;
                ChangeState<YamadaTeleportIn_Normal>(100);
            }
            else
            {
                ChangeState<YamadaSuperHeroLandingAttack_Start>(100);
            }
        }

        public override void FallIntoPit(float fDelayBeforeRespawning = 0f, int nDamage = 0)
        {
            // Pit damage drops to zero when no player is alive or a phase change is pending.
            int tAlivePlayer = PlayerManager.Instance.GetNumberOfAlivePlayers();
            if (tAlivePlayer <= 0)
            {
                nDamage = 0;
            }

            if (m_bPhaseChange)
            {
                nDamage = 0;
            }

            // An already defeated boss only lies down for 99 and takes no further handling.
            if (Stamina <= 0)
            {
                _LieDownTime = 99f;
                ChangeState<EnemyLie>(999);
                return;
            }

            int tCurrentStamina = Stamina;

            // While _CanNotGetHit is set, for example during a phase change, stamina is not
            // reduced.
            if (!_CanNotGetHit)
            {
                Stamina -= nDamage;
            }

            bool tContinueLevel = false;

            // With stamina 10 and damage 15, stamina becomes -5 and the death branch runs; with
            // damage 4 it stays at 6 and the boss re-enters with a landing attack.
            if (Stamina > 0)
            {
                tContinueLevel = true;
            }
            else
            {
                tContinueLevel = false;
            }

            if (tContinueLevel)
            {
                if (!m_bPhaseChange)
                {
                    CheckForHealthChange();
                }

                ChangeState<YamadaSuperHeroLandingAttack_Start>(100);
            }
            else
            {
                // Every reaction set (stand, air, grounded, puppet) is a plain knockdown with no
                // push, drag, forced facing, VFX or sound, whichever one the death handling uses.
                DamageInfo tDamageInfoForDeath = new DamageInfo(this, 0);
                tDamageInfoForDeath.DamageAmount = 0;
                tDamageInfoForDeath.StunAmount = 0;

                Vector2 _VZero = Vector2.zero;

                tDamageInfoForDeath.StandReaction.ReactionType = ReactionType.Knockdown;
                tDamageInfoForDeath.StandReaction.PushImpulse = _VZero;
                tDamageInfoForDeath.StandReaction.HorizontalDrag = 0f;
                tDamageInfoForDeath.StandReaction.ForceFacing = false;
                tDamageInfoForDeath.StandReaction.FlippedFacing = false;
                tDamageInfoForDeath.StandReaction.FacingTargetObject = null;
                tDamageInfoForDeath.StandReaction.VFXPlayAtVictim = null;
                tDamageInfoForDeath.StandReaction.HitSFX = null;

                tDamageInfoForDeath.InAirReaction.ReactionType = ReactionType.Knockdown;
                tDamageInfoForDeath.InAirReaction.PushImpulse = _VZero;
                tDamageInfoForDeath.InAirReaction.HorizontalDrag = 0f;
                tDamageInfoForDeath.InAirReaction.ForceFacing = false;
                tDamageInfoForDeath.InAirReaction.FlippedFacing = false;
                tDamageInfoForDeath.InAirReaction.FacingTargetObject = null;
                tDamageInfoForDeath.InAirReaction.VFXPlayAtVictim = null;
                tDamageInfoForDeath.InAirReaction.HitSFX = null;

                tDamageInfoForDeath.GroundedReaction.ReactionType = ReactionType.Knockdown;
                tDamageInfoForDeath.GroundedReaction.PushImpulse = _VZero;
                tDamageInfoForDeath.GroundedReaction.HorizontalDrag = 0f;
                tDamageInfoForDeath.GroundedReaction.ForceFacing = false;
                tDamageInfoForDeath.GroundedReaction.FlippedFacing = false;
                tDamageInfoForDeath.GroundedReaction.FacingTargetObject = null;
                tDamageInfoForDeath.GroundedReaction.VFXPlayAtVictim = null;
                tDamageInfoForDeath.GroundedReaction.HitSFX = null;

                tDamageInfoForDeath.InPuppetReaction.ReactionType = ReactionType.Knockdown;
                tDamageInfoForDeath.InPuppetReaction.PushImpulse = _VZero;
                tDamageInfoForDeath.InPuppetReaction.HorizontalDrag = 0f;
                tDamageInfoForDeath.InPuppetReaction.ForceFacing = false;
                tDamageInfoForDeath.InPuppetReaction.FlippedFacing = false;
                tDamageInfoForDeath.InPuppetReaction.FacingTargetObject = null;
                tDamageInfoForDeath.InPuppetReaction.VFXPlayAtVictim = null;
                tDamageInfoForDeath.InPuppetReaction.HitSFX = null;

                // The death hit VFX prefab is cleared before DeathEvent and is not restored here.
                m_Prefab_VFX_DeathHit = null;

                DeathEvent(tDamageInfoForDeath);

                // The lie time that this class's DeathEvent set to 50 before its base call is
                // doubled afterwards, 100 unless the base changes it.
                _LieDownTime *= 2f;

                ChangeState<EnemyLie>(99999);
            }
        }

        /// <summary>
        /// No alive player gives the fixed fallback point with no facing change. Otherwise z is
        /// clamped into the landing band, x moves to a random side and the other side is tried if
        /// CanTeleportTo fails. Example: player at x=2, z=-7, distance 3, left side: z becomes -5.9
        /// and x -1; if rejected x becomes 5, then 2.
        /// </summary>
        public Vector3 WhereToLand_Teleport(float fDistanceAwayX)
        {
            Vector3 tBackupWhereToLand;

            Player tRandomPlayer = PlayerManager.Instance.GetRandomAlivePlayer();
            if (tRandomPlayer == null)
            {
                tBackupWhereToLand.x = 0.0f;
                tBackupWhereToLand.y = 0.8192244f;
                tBackupWhereToLand.z = -2.5f;
                return tBackupWhereToLand;
            }

            // The integer Range excludes its upper bound, so this is 0 or 1.
            int tRandom = UnityEngine.Random.Range(0, 2);

            Vector3 tPositionToTeleport = tRandomPlayer.transform.position;

            // The 0.1 margin keeps the clamped z strictly inside the range that CanTeleportTo
            // accepts.
            if(_SuperHeroLanding_ZRange.x > tPositionToTeleport.z)
            {
                tPositionToTeleport.z = _SuperHeroLanding_ZRange.x + 0.1f;
            }
            if (_SuperHeroLanding_ZRange.y < tPositionToTeleport.z)
            {
                tPositionToTeleport.z = _SuperHeroLanding_ZRange.y - 0.1f;
            }

            if (tRandom == 0)
            {
                tPositionToTeleport.x -= fDistanceAwayX;
            }
            else
            {
                tPositionToTeleport.x += fDistanceAwayX;
            }

            if (!CanTeleportTo(tPositionToTeleport))
            {
                if (tRandom == 0)
                {
                    // Adding the distance twice moves from player.x - d to player.x + d, the
                    // mirrored side.
                    tPositionToTeleport.x += fDistanceAwayX;
                    tPositionToTeleport.x += fDistanceAwayX;
                }
                else
                {
                    tPositionToTeleport.x -= fDistanceAwayX;
                    tPositionToTeleport.x -= fDistanceAwayX;
                }

                if (!CanTeleportTo(tPositionToTeleport))
                {
                    Debug.LogError("Having trouble finding teleportation area");

                    // The player's own x is the last fallback and is not checked against
                    // CanTeleportTo.
                    tPositionToTeleport.x = tRandomPlayer.transform.position.x;
                }
            }

            // The boss faces the player; equal x counts as facing right.
            if (tPositionToTeleport.x <= tRandomPlayer.transform.position.x)
            {
                Facing.FaceRight();
            }
            else
            {
                Facing.FaceLeft();
            }

            // Height is always the fixed landing y, whatever the player's height.
            tPositionToTeleport.y = 0.8192244f;

            return tPositionToTeleport;
        }

        #endregion

        #region Attack Ignore

        /// <summary>
        /// z must lie in [-6, -0.5], inclusive. The allowed |x| narrows linearly from 7 at z=-6 to
        /// 6.5 at z=-0.5. Example: z=-3.25 gives t=0.5 and a bound of 6.75, so x=6.8 and x=-6.8 are
        /// rejected.
        /// </summary>
        public bool CanTeleportTo(Vector3 inPosition)
        {
            if(_SuperHeroLanding_ZRange.x > inPosition.z || _SuperHeroLanding_ZRange.y < inPosition.z)
            {
                return false;
            }

            float t_fLerp = Mathf.InverseLerp(_SuperHeroLanding_ZRange.x, _SuperHeroLanding_ZRange.y, inPosition.z);
            float t_XBound = Mathf.Lerp(_SuperHeroLanding_X_OutwardRange.x , _SuperHeroLanding_X_OutwardRange.y, t_fLerp);

            if(-t_XBound > inPosition.x || t_XBound < inPosition.x)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the first three slots of mAllAttackToIgnore, so the array needs at least three
        /// entries. Phase 0 hides Special, ForwardHeavy and ForwardSpecial, and phase 1 hides
        /// ForwardSpecial. Phase 2 hides nothing else. In phases 1 and 2, Special is also hidden
        /// while the circle is active, judged when this runs.
        /// </summary>
        public void SetAttackToIgnore()
        {
            switch (m_HealthPhase)
            {
                case 0:
                    mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.Special;
                    mAllAttackToIgnore[1] = AI_MoveToAttackRange.AttackType.ForwardHeavy;
                    mAllAttackToIgnore[2] = AI_MoveToAttackRange.AttackType.ForwardSpecial;
                    break;
                case 1:
                    mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.None;
                    if (_yamadaForceFieldObjectCircle.IsCurrentlyActive())
                    {
                        mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.Special;
                    }
                    mAllAttackToIgnore[1] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[2] = AI_MoveToAttackRange.AttackType.ForwardSpecial;
                    break;
                case 2:
                    mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.None;
                    if (_yamadaForceFieldObjectCircle.IsCurrentlyActive())
                    {
                        mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.Special;
                    }

                    mAllAttackToIgnore[1] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[2] = AI_MoveToAttackRange.AttackType.None;
                    break;
                default:
                    mAllAttackToIgnore[0] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[1] = AI_MoveToAttackRange.AttackType.None;
                    mAllAttackToIgnore[2] = AI_MoveToAttackRange.AttackType.None;
                    break;
            }
        }

        #endregion

        #region For Animations --

        /// <summary>
        /// SummonObjects gets false in health phase 2 and true otherwise. The summon also restarts
        /// the fire timer.
        /// </summary>
        public void _ANIMATION_ForceField_SummonObjects()
        {
            if (m_HealthPhase == 2)
            {
                _yamadaForceFieldObjectCircle.SummonObjects(false);
            }
            else
            {
                _yamadaForceFieldObjectCircle.SummonObjects(true);
            }

            _ForceField_TimeSinceLastSummon = 0f;
        }

        public void _ANIMATION_ForceField_StartSpin()
        {
            _yamadaForceFieldObjectCircle.StartSpinning();
        }

        public void _ANIMATION_ForceField_ReadyToFire()
        {
            _yamadaForceFieldObjectCircle.PrepairToFire();
        }

        public void _ANIMATION_ForceField_Fire()
        {
            _yamadaForceFieldObjectCircle.FireObjects();
        }

        /// <summary>
        /// The timer advances only while the circle is active; it is reset by the summon animation
        /// event.
        /// </summary>
        private void Update_ForceField()
        {
            if(_yamadaForceFieldObjectCircle.IsCurrentlyActive())
            {
                _ForceField_TimeSinceLastSummon += Time.deltaTime;
            }
        }

        /// <summary>
        /// Seconds after a summon before CanFireForceField allows firing.
        /// </summary>
        [BoxGroup("Yamada ForceField")]
        public float _ForceField_HowLongUntilFire = 10f;

        /// <summary>
        /// True only when the circle is active and not firing and at least
        /// _ForceField_HowLongUntilFire seconds have passed since the last summon. With the default
        /// 10, the answer is false at 9.5s and true from 10s on.
        /// </summary>
        public bool CanFireForceField()
        {
            if(!_yamadaForceFieldObjectCircle.IsCurrentlyActiveAndNotFiring())
            {
                return false;
            }
            if(_ForceField_TimeSinceLastSummon < _ForceField_HowLongUntilFire)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Animation events forward to the controllers. Worm-chi start also passes the boss
        /// position, and each start or slam passes m_HealthPhase.
        /// </summary>
        public void _ANIMATION_WormChi_Start()
        {
            StartWormChiAttack();
        }

        public void _ANIMATION_WormChi_End()
        {
            EndWormChiAttack();
        }

        public void _ANIMATION_MatterCrusher_Start()
        {
            StartMatterCrusherAttack();
        }

        public void _ANIMATION_MatterCrusher_Slam()
        {
            SlamMatterCrusherAttack();
        }

        void StartWormChiAttack()
        {
            _yamadaWormChiController.StartWormChi(transform.position, m_HealthPhase);
        }

        void EndWormChiAttack()
        {
            _yamadaWormChiController.BurstWormChi();
        }

        /// <summary>
        /// Public entry to the worm-chi end state, which ChangeToAttackState does not enter for
        /// WormChi_End.
        /// </summary>
        public void ChangeStateToYamadaWormChiEnd()
        {
            ChangeState<YamadaWormChi_End>();
        }

        void StartMatterCrusherAttack()
        {
            _yamadaMatterCrusherController.StartMatterCrusher(m_HealthPhase);
        }

        void SlamMatterCrusherAttack()
        {
            _yamadaMatterCrusherController.SlamMatterCrusher(m_HealthPhase);
        }

        #endregion

        [BoxGroup("Teleport Settings")]
        public float _Teleport_XDistanceAway_Normal = 3f;
        [BoxGroup("Teleport Settings")]
        public float _Teleport_XDistanceAway_ToAttack = 6f;

        [BoxGroup("SuperHero Landing Settings")]
        public float _SuperHeroLanding_DelayBeforeFalling = 2f;

        /// <summary>
        /// The Range attribute limits the inspector value to 1–100.
        /// </summary>
        [BoxGroup("SuperHero Landing Settings")]
        [Range(1f, 100f)]
        public float _SuperHeroLanding_FallSpeed = 2f;

        /// <summary>
        /// Minimum (x) and maximum (y) z of the landing band used by WhereToLand_Teleport and
        /// CanTeleportTo; readonly, so the inspector cannot change it.
        /// </summary>
        [HideInInspector]
        public readonly Vector2 _SuperHeroLanding_ZRange = new Vector2(-6f, -0.5f);

        /// <summary>
        /// The allowed |x| is 7 at the band's minimum z and 6.5 at its maximum, interpolated in
        /// between.
        /// </summary>
        [HideInInspector]
        public readonly Vector2 _SuperHeroLanding_X_OutwardRange = new Vector2(7f, 6.5f);

        #region Animation

        /// <summary>
        /// Called at the start of FinishGetup so the idle animation plays before the teleport state
        /// is entered.
        /// </summary>
        public void GetupComplete()
        {
            PlayAnimation("YamadaIdle");            
        }

        #endregion
    }
}
