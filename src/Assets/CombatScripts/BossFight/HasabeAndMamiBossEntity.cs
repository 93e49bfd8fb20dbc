/*
 * Runs a two-sub-boss fight as one boss entity with a single shared stamina. Hits on either
 * sub-boss arrive through DoDamage: the sub-boss's own stamina is refilled, and the combined
 * entity takes a copy of the damage with its hit effects and sounds removed. Health-phase changes
 * and per-phase stamina thresholds, checked by the React overrides, start the double-tornado and
 * agro-circus attacks. Each attack waits until both sub-bosses are idle, then swaps their FSM
 * states, hides one sub-boss while the other performs, and is ended by callbacks from those
 * states. The first knockout either turns into phase 4, in which an angel rises from the fallen
 * body, or finishes the fight. The shared fields _BossThatGotHitLast, _BossThatGotHitLast_Died and
 * the bCoDeathing, bTransitionToPhase4 and bOnPhase4 flags tie these steps together.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using NaughtyAttributes;
using UnityEngine;

namespace VALLARIA
{
    public class HasabeAndMamiBossEntity : BossBaseEntity
    {
        /// <summary>
        /// Found once in Awake. CoChangeCameraWeight writes targets 0 to 3 in the order p1, p2,
        /// mami, hasebe, so the group needs at least four targets.
        /// </summary>
        private CinemachineTargetGroup _CameraTargetGroup;

        /// <summary>
        /// Code throughout indexes only 0 and 1, so exactly two entries are expected. Entry 0 is
        /// driven into the Hasabe states and gets the Hasabe angel; entry 1 is driven into the Mami
        /// states.
        /// </summary>
        [SerializeField, BoxGroup("HasabeAndMamiBossEntity")]
        SubBossBaseEntity[] _Bosses;

        [SerializeField, BoxGroup("HasabeAndMamiBossEntity")]
        public QuadraticSpline _AgroCircus_Spline;


        /// <summary>
        /// Updated on each DoDamage call whose sub-boss still has stamina. DeathOnOneEnemy,
        /// CoDeathBlow and IsCurrentlyLieState all act on this sub-boss.
        /// </summary>
        SubBossBaseEntity _BossThatGotHitLast;
        /// <summary>
        /// Written only once, by CoDeathBlow, for the first non-angel sub-boss knocked out. After
        /// that it marks the body the angel belongs to.
        /// </summary>
        SubBossBaseEntity _BossThatGotHitLast_Died;

        [SerializeField]
        private RCG_Event _VALLARIAEvent_BossDefeatFinal;

        /// <summary>
        /// Holds the stripped copy made in DoDamage. DeathOnOneEnemy passes it to both the base
        /// death event and the fallen sub-boss.
        /// </summary>
        DamageInfo _LastDamageInfoFromDoDamage;

        [BoxGroup("Angels")]
        [SerializeField]
        HasabeAndMamiAngel _Angel;


        public SubBossBaseEntity GetBossThatGotHitLast_Died() { return _BossThatGotHitLast_Died; }


        /// <summary>
        /// Anything that is not entry 0 maps to entry 0. Passing entry 1 returns entry 0, but so
        /// does null or any unrelated entity.
        /// </summary>
        private SubBossBaseEntity GetOtherBoss(SubBossBaseEntity inBoss)
        {
            if (_Bosses[0] == inBoss)
                return _Bosses[1];
            else
                return _Bosses[0];
        }

        [BoxGroup("_Debug")]
        [SerializeField]
        public bool _Debug_DoNotUseSpecialAttack;

        /// <summary>
        /// base.Awake is called first, so the base setup is done before the camera group lookup and
        /// the analytics event.
        /// </summary>
        private void Awake()
        {
            base.Awake();

            _CameraTargetGroup = GameObject.FindObjectOfType<CinemachineTargetGroup>();

            Singleton<RCGAnalytics>.instance.Event("AccessHasabeMami");
        }

        private void Start()
        {
            base.Start();

            VictimReaction._DoNotPlayHitVFX = true;
        }

        public void DoDamage(DamageInfo inDamageInfo, SubBossBaseEntity inSubBoss)
        {
            // Cloned so that stripping effects below does not change the DamageInfo the sub-boss
            // still holds as LastDamageInfo.
            inDamageInfo = inDamageInfo.Clone();

            inDamageInfo.GroundedReaction.VFXPlayAtVictim = null;
            inDamageInfo.InAirReaction.VFXPlayAtVictim = null;
            inDamageInfo.InPuppetReaction.VFXPlayAtVictim = null;
            inDamageInfo.StandReaction.VFXPlayAtVictim = null;


            inDamageInfo.GroundedReaction.HitSFX = string.Empty;
            inDamageInfo.InAirReaction.HitSFX = string.Empty;
            inDamageInfo.InPuppetReaction.HitSFX = string.Empty;
            inDamageInfo.StandReaction.HitSFX = string.Empty;


            // Once DeathOnOneEnemy has set a sub-boss's stamina to 0, its hits are ignored
            // entirely until CoDeathBlow refills it to 10000 for phase 4.
            if (inSubBoss.Stamina > 0)
            {
                // Each hit refills the sub-boss, so its own stamina never runs out from play. The
                // combined entity's Stamina, reduced through DamageEvent, decides the phases.
                inSubBoss.Stamina = 10000;
                _BossThatGotHitLast = inSubBoss;

                _LastDamageInfoFromDoDamage = inDamageInfo;

                DamageEvent(inDamageInfo);

                // Only true in phase 4, when the hit lands on the fallen body the angel came from.
                if (inSubBoss == _BossThatGotHitLast_Died)
                {
                    _BossThatGotHitLast_Died.GroundReactionTracker.ResetCount();

                    int nSign = 0;
                    // The sign points from the body toward the angel. For example, an angel at x 2
                    // and a body at x 5 give -3, so the sign is -1. A difference of zero counts as
                    // +1.
                    float deltaX = _Angel.transform.position.x - inSubBoss.transform.position.x;
                    if (deltaX < 0)
                    {
                        nSign = -1;

                    }
                    else
                    {
                        nSign = 1;

                    }

                    _Angel.DoHitReaction(nSign);

                }
            }

        }



        #region attackOverrides
        /// <summary>
        /// All five React overrides run the same steps. The health-phase check is skipped while
        /// CoDeathBlow is running, but the special-attack threshold check always runs.
        /// </summary>
        public override void ReactGetHit()
        {
            if (!bCoDeathing)
                CheckForHealthChange();

            CheckAndPerformDoubleTeam();
        }

        public override void ReactKnockdown()
        {
            if (!bCoDeathing)
                CheckForHealthChange();

            CheckAndPerformDoubleTeam();
        }


        public override void ReactBlownback()
        {
            if (!bCoDeathing)
                CheckForHealthChange();

            CheckAndPerformDoubleTeam();
        }
       
        public override void ReactGroundhit()
        {
            if (!bCoDeathing)
                CheckForHealthChange();

            CheckAndPerformDoubleTeam();
        }
       
        public override void ReactHeldhit()
        {
            if (!bCoDeathing)
                CheckForHealthChange();

            CheckAndPerformDoubleTeam();
        }

        /// <summary>
        /// Accepts every hit on the combined entity, whatever the colliders.
        /// </summary>
        public override bool ValidateHit(Collider attackCollider, Collider defenseCollider, IAttacking attacker, IDamageable damagerable)
        {

            return true;
        }
        #endregion
        /// <summary>
        /// Replaces the base death handling. Clearing the phase-4 flag makes this knockout final,
        /// and DeathOnOneEnemy then calls base.DeathEvent itself with the stored damage.
        /// </summary>
        public override void DeathEvent(DamageInfo damageInfo)
        {
            bTransitionToPhase4 = false;
            _LastDamageInfoFromDoDamage = damageInfo;
            DeathOnOneEnemy();
        }

        protected override void HealthBelowChange()
        {
            base.HealthBelowChange();
            // m_HealthPhase values 1, 2 and 3 start the tornado, the agro circus and the phase-4
            // transition. Only the first two play phase-change audio here.
            switch (m_HealthPhase)
            {
                case 1:
                    PlayPhaseChangeAudio(1);
                    StartDoubleTornado();
                    break;
                case 2:
                    PlayPhaseChangeAudio(2);
                    StartAgroCircus();
                    break;
                case 3:
                    StartPhase4();
                    break;

                default:
                    break;
            }
        }

        public override bool IsCurrentlyLieState()
        {
            // Reports the lying state of the last-hit sub-boss, not the combined entity.
            // CoDeathBlow polls this before phase 4 starts.
            return _BossThatGotHitLast.Fsm.IsCurrentState<EnemyLie>();
        }

        protected override void PlayDefeatedState()
        {
            base.PlayDefeatedState();
            _Angel.gameObject.SetActive(false);
            // The fallen body is sent to get up before TrulyDefeated runs.
            _BossThatGotHitLast_Died.ChangeState<EnemyGetup>(-1);
            _BossThatGotHitLast_Died.TrulyDefeated();

            StartCoroutine(waitUntilBothBegging());

            if (_VALLARIAEvent_BossDefeatFinal != null)
            {
                EventManager.instance.CallEvent(_VALLARIAEvent_BossDefeatFinal);
            }
            else
            {
                Debug.LogError("Missing _VALLARIAEvent_BossDefeatFinal. we need something to keep track of enemies death");
            }

        }

        IEnumerator waitUntilBothBegging()
        {
            // The loop keeps going only while neither sub-boss is in Boss_DefeatLoop, so it ends
            // as soon as either one reaches it.
            while (!_Bosses[0].Fsm.IsCurrentState<Boss_DefeatLoop>() && !_Bosses[1].Fsm.IsCurrentState<Boss_DefeatLoop>() )
            {
                yield return null;
            }


            PlayPhaseChangeAudio(3);


            // Uses real time, so the slowed Time.timeScale from the KO does not stretch the
            // 5-second pause.
            yield return new WaitForSecondsRealtime(5f);

            Singleton<UI_BossFightAnnouncer>.instance.ForcePortraits();
        }


        
        	

        #region DoubleTornado
        [BoxGroup("HasabeAndMamiBossEntity")]
        [SerializeField]
        Transform _Transform_LocationOfStartDoubleTornado;

        /// <summary>
        /// Blocks re-entry from both HealthBelowChange and the threshold checks until
        /// DoDoubleTornado_Finish clears it.
        /// </summary>
        bool bStartingDoubleTornado;
        private void StartDoubleTornado()
        {
            if (_Debug_DoNotUseSpecialAttack)
                return;


            if (bStartingDoubleTornado)
                return;

            bStartingDoubleTornado = true;

            // Marks the tornado as the last double-team attack, so the phase-3 check picks the
            // agro circus next.
            lastDoubleTeamAttack = 0;

            _Bosses[0]._CanNotGetHit = true;
            _Bosses[1]._CanNotGetHit = true;

            _Bosses[0]._AlwaysFaceTarget = false;
            _Bosses[1]._AlwaysFaceTarget = false;

            // All enemy AI is switched off first, then each sub-boss's AI is forced to idle, so
            // neither starts a new move while the coroutine waits.
            CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(false, true);
            _Bosses[0].AI_ChangeState_NonStandard<AI_Idle>(-1);
            _Bosses[1].AI_ChangeState_NonStandard<AI_Idle>(-1);

            StartCoroutine(Co_WaitUntilIdleThenDoChange());

        }

        /// <summary>
        /// Walking counts as ready; a sub-boss in EnemyGetHit never does.
        /// </summary>
        private bool bossIsReady(SubBossBaseEntity myBoss)
        {
            return ((myBoss.Fsm.IsCurrentState<EnemyIdle>() || myBoss.Fsm.IsCurrentState<EnemyWalk>()) && !myBoss.Fsm.IsCurrentState<EnemyGetHit>());
        }

        IEnumerator Co_WaitUntilIdleThenDoChange()
        {
            // Waits two frames so the AI changes made just before can take effect before the
            // preset runs.
            yield return null; yield return null;
            PresetBeforeSpecialAttack();
            
            bool p1Ready = bossIsReady(_Bosses[0]);
            bool p2Ready = bossIsReady(_Bosses[1]);

            // Checks once per frame until both sub-bosses are ready, forcing any groggy one back
            // to idle on each pass. The loop has no time limit.
            while (!p1Ready || !p2Ready)
            {
                bool boss1Groggy = _Bosses[0].Fsm.IsCurrentState<EnemyGroggy>();
                bool boss2Groggy= _Bosses[1].Fsm.IsCurrentState<EnemyGroggy>();

                if(boss1Groggy)
                    _Bosses[0].Fsm.ChangeState<EnemyIdle>(-1);
                if (boss2Groggy)
                    _Bosses[1].Fsm.ChangeState<EnemyIdle>(-1);

                yield return null;
                p1Ready = bossIsReady(_Bosses[0]);
                p2Ready = bossIsReady(_Bosses[1]);
            }

            DoDoubleTornado_JumpToLocation();
        }

        private void DoDoubleTornado_JumpToLocation()
        {
            // Cleared before both sub-bosses jump, so the first DoDoubleTornado_BothTogetherStart
            // call that follows is the one that acts.
            _DoubleTornado_Together = false;

            _Bosses[0].Fsm.ChangeState<HAM_DoubleTornado_JumpToLocation>(9999);
            _Bosses[1].Fsm.ChangeState<HAM_DoubleTornado_JumpToLocation>(9999);

        }

        bool _DoubleTornado_Together;
        /// <summary>
        /// Only the first call after the flag is cleared does anything: entry 1 drops to idle and
        /// entry 0 enters the join state.
        /// </summary>
        public void DoDoubleTornado_BothTogetherStart()
        {
            if (!_DoubleTornado_Together)
            {
                _DoubleTornado_Together = true;
                _Bosses[1].Fsm.ChangeState<EnemyIdle>(-1);
                _Bosses[0].Fsm.ChangeState<Hasabe_DoubleTornado_Join>(-1);
            }

        }

        public void DoDoubleTornado_BothTogetherStart_OnEnter()
        {
            // Setting the flag here as well makes any later BothTogetherStart call a no-op. Entry
            // 1 is then hidden while entry 0 performs alone from the start point.
            _DoubleTornado_Together = true;

            _Bosses[0].Facing.FaceRight();
            _Bosses[0].transform.position = _Transform_LocationOfStartDoubleTornado.position;

            EnableDisableBosses(1, false);
        }

        public Vector3 _DoubleTornado_EndingLocaiton { get; set; }
        public void DoDoubleTornado_Finish()
        {
            _DoubleTornado_Together = false;


            // Entry 1 reappears exactly where entry 0 ended the tornado. The position is also kept
            // in the public property for other code to read.
            _DoubleTornado_EndingLocaiton = _Bosses[0].transform.position;

            _Bosses[1].transform.position = _DoubleTornado_EndingLocaiton;
            EnableDisableBosses(1, true);

            _Bosses[0].Fsm.ChangeState<HAM_DoubleTornado_TwirlEnd>(99999);
            _Bosses[1].Fsm.ChangeState<HAM_DoubleTornado_TwirlEnd>(99999);

            _Bosses[0].SetIsLying(false);
            _Bosses[1].SetIsLying(false);

            CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(true, true);
            _Bosses[0]._CanNotGetHit = false;
            _Bosses[1]._CanNotGetHit = false;

            _Bosses[0]._Collider_Defense.gameObject.SetActive(true);
            _Bosses[1]._Collider_Defense.gameObject.SetActive(true);

            // Cleared last, so the tornado can only start again after both sub-bosses are hittable
            // and back under AI.
            bStartingDoubleTornado = false;
        }
        #endregion
        
        

        #region AgroCircus

        private void CameraTargetWeightSet(float p1, float p2, float mami, float hasebe)
        {
            StartCoroutine(CoChangeCameraWeight(p1, p2, mami, hasebe));
        }

        /// <summary>
        /// Blends all four target weights from their current values to the new ones at a rate of 2
        /// per second, which takes about half a second. At 60 fps, fPercent grows about 0.033 per
        /// frame. Mathf.Lerp clamps t to 1, so the last step can overshoot fPercent without
        /// overshooting the weights.
        /// </summary>
        IEnumerator CoChangeCameraWeight(float p1, float p2, float mami, float hasebe)
        {
            float[] allWeight_Old = new float[4];
            allWeight_Old[0] = _CameraTargetGroup.m_Targets[0].weight;
            allWeight_Old[1] = _CameraTargetGroup.m_Targets[1].weight;
            allWeight_Old[2] = _CameraTargetGroup.m_Targets[2].weight;
            allWeight_Old[3] = _CameraTargetGroup.m_Targets[3].weight;

            float[] allWeight_New = new float[4];
            allWeight_New[0] = p1;
            allWeight_New[1] = p2;
            allWeight_New[2] = mami;
            allWeight_New[3] = hasebe;

            float fPercent = 0;
            while (fPercent < 1)
            {
                fPercent += Time.deltaTime * 2;

                for (int a = 0; a < allWeight_Old.Length; a++)
                {
                    _CameraTargetGroup.m_Targets[a].weight = Mathf.Lerp(allWeight_Old[a], allWeight_New[a], fPercent);
                }

                yield return null;
            }
        }

        private void StartAgroCircus()
        {
            if (_Debug_DoNotUseSpecialAttack)
                return;

            // Gives the full camera weight to target 2 and drops every other target to 0.
            CameraTargetWeightSet(0, 0, 1, 0);

            // Marks the agro circus as the last double-team attack, so the phase-3 check picks the
            // tornado next.
            lastDoubleTeamAttack = 1;

            _Bosses[0]._CanNotGetHit = true;
            _Bosses[1]._CanNotGetHit = true;

            _Bosses[0]._AlwaysFaceTarget = false;
            _Bosses[1]._AlwaysFaceTarget = false;

            CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(false, true);

            Rumble.RumbleAllControllers(Singleton<RumbleDefs>.instance.HasabeMamiAgrocircus);

            _Bosses[0].AI_ChangeState_NonStandard<AI_Idle>(-1);
            _Bosses[1].AI_ChangeState_NonStandard<AI_Idle>(-1);

            StartCoroutine(Co_WaitUntilIdleThenDoChange_AgroCircus());

        }

        IEnumerator Co_WaitUntilIdleThenDoChange_AgroCircus()
        {
            // Same flow as Co_WaitUntilIdleThenDoChange, except it ends by starting the
            // agro-circus jump.
            yield return null;yield return null;
            PresetBeforeSpecialAttack();
            
            bool p1Ready = bossIsReady(_Bosses[0]);
            bool p2Ready = bossIsReady(_Bosses[1]);

            while (!p1Ready || !p2Ready)
            {
                bool boss1Groggy = _Bosses[0].Fsm.IsCurrentState<EnemyGroggy>();
                bool boss2Groggy = _Bosses[1].Fsm.IsCurrentState<EnemyGroggy>();

                if (boss1Groggy)
                    _Bosses[0].Fsm.ChangeState<EnemyIdle>(-1);
                if (boss2Groggy)
                    _Bosses[1].Fsm.ChangeState<EnemyIdle>(-1);


                yield return null;
                p1Ready = bossIsReady(_Bosses[0]);
                p2Ready = bossIsReady(_Bosses[1]);

            }

            DoAgroCircus_JumpToLocation();
        }

        private void DoAgroCircus_JumpToLocation()
        {
            // Cleared so that the first DoAgroCircus_BothTogether_Air call during the jump acts.
            _AgroCircus_Together_Air = false;

            _Bosses[0].Fsm.ChangeState<HAM_AgroCircus_JumpToLocation>(9999);
            _Bosses[1].Fsm.ChangeState<HAM_AgroCircus_JumpToLocation>(9999);

        }

        [BoxGroup("HasabeAndMamiBossEntity")]
        [SerializeField]
        Transform _Transform_LocationOfStartAgroCircus_Air ;

        [BoxGroup("HasabeAndMamiBossEntity")]
        [SerializeField]
        Transform _Transform_LocationOfStartAgroCircus_Air_Hasabe;

        [BoxGroup("HasabeAndMamiBossEntity")]
        [SerializeField]
        Transform _Transform_LocationOfStartAgroCircus_Air_Mami;

        [BoxGroup("HasabeAndMamiBossEntity")]
        [SerializeField]
        public float _AgroCircus_Speed = 0.1f;

        [BoxGroup("HasabeAndMamiBossEntity")]
        [SerializeField]
        public float _AgroCircus_Acceleration = 0.1f;

        bool _AgroCircus_Together_Air;
        /// <summary>
        /// Only the first call after the flag is cleared sends entry 1 into the Mami air-join
        /// state.
        /// </summary>
        public void DoAgroCircus_BothTogether_Air()
        {
            if (!_AgroCircus_Together_Air)
            {
                _AgroCircus_Together_Air = true;

                _Bosses[1].Fsm.ChangeState<Mami_AgroCircus_Join_Air>(-1);

            }

        }

        /// <summary>
        /// Moves the camera weight back onto targets 0 and 1 and drops targets 2 and 3 to 0.
        /// </summary>
        public void DoAgroCircus_FinishJoinTogether()
        {
            CameraTargetWeightSet(1, 1, 0, 0);

        }
        public void DoAgroCircus_BothTogetherStartAir_OnEnter()
        {
            // Entry 1 performs alone from the air start point while entry 0 is hidden.
            _AgroCircus_Together_Air = true;

            _Bosses[1].Facing.FaceRight();
            _Bosses[1].transform.position = _Transform_LocationOfStartAgroCircus_Air.position;

            EnableDisableBosses(0, false);
        }

        public void DoAgroCircus_Finish()
        {
            // Entry 0 reappears at entry 1's x and z, but at the fixed height 1.91.
            Vector3 pos = _Bosses[1].transform.position; pos.y = 1.91f;

            _Bosses[0].transform.position = pos;
            _Bosses[0].Facing.FaceRight();
            EnableDisableBosses(0, true);

            _Bosses[0].SetIsLying(false);
            _Bosses[1].SetIsLying(false);


            // The sub-bosses are knocked in opposite directions (signs 1 and -1) with the same
            // impulse of 4 by 9, so they split apart on landing.
            KnockDown(_Bosses[0],  1, new Vector2(4f, 9f));
            KnockDown(_Bosses[1], -1, new Vector2(4f, 9f));

            CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(true, true);
            _Bosses[0]._CanNotGetHit = false;
            _Bosses[1]._CanNotGetHit = false;

            _Bosses[0]._Collider_Defense.gameObject.SetActive(true);
            _Bosses[1]._Collider_Defense.gameObject.SetActive(true);

            // The agro circus turned this off when it started, so it is switched back on here.
            _Bosses[0]._AlwaysFaceTarget = true;
            _Bosses[1]._AlwaysFaceTarget = true;
        }
        /// <summary>
        /// Builds a DamageInfo with zero damage and zero stun whose only effect is a reaction. The
        /// victim's facing is set from the sign before GetHit, and with ForceFacing off the hit
        /// leaves that facing in place.
        /// </summary>
        protected void KnockDown(CombatEntity victim, int nFacingSign, Vector2 pushImpulse)
        {
            DamageInfo damage = new DamageInfo(this, 0, 0);

            damage.DamageAmount = 0;
            damage.StunAmount = 0f;

            // An NPCEntity gets the plain zero-damage event and none of the knockdown setup.
            if (victim is NPCEntity) //let them try to get up, NPCs never lie down
            {
                victim.DamageEvent(damage);
                return;
            }

            Vector2 vAmountKnockback = pushImpulse;

            damage.StandReaction.ReactionType = global::ReactionType.Knockdown;
            damage.StandReaction.PushImpulse = vAmountKnockback;
            damage.StandReaction.HorizontalDrag = 0f;
            damage.StandReaction.ForceFacing = false;
            damage.StandReaction.FlippedFacing = false;
            damage.StandReaction.FacingTargetObject = null;
            damage.StandReaction.VFXPlayAtVictim = null;
            damage.StandReaction.HitSFX = null;

            damage.InAirReaction.ReactionType = global::ReactionType.Knockdown;
            damage.InAirReaction.PushImpulse = vAmountKnockback;
            damage.InAirReaction.HorizontalDrag = 0f;
            damage.InAirReaction.ForceFacing = false;
            damage.InAirReaction.FlippedFacing = false;
            damage.InAirReaction.FacingTargetObject = null;
            damage.InAirReaction.VFXPlayAtVictim = null;
            damage.InAirReaction.HitSFX = null;

            // A victim that is already grounded only whiffs; the standing, airborne and puppet
            // reactions knock down.
            damage.GroundedReaction.ReactionType = global::ReactionType.Whiff;
            damage.GroundedReaction.PushImpulse = vAmountKnockback;
            damage.GroundedReaction.HorizontalDrag = 0f;
            damage.GroundedReaction.ForceFacing = false;
            damage.GroundedReaction.FlippedFacing = false;
            damage.GroundedReaction.FacingTargetObject = null;
            damage.GroundedReaction.VFXPlayAtVictim = null;
            damage.GroundedReaction.HitSFX = null;

            damage.InPuppetReaction.ReactionType = global::ReactionType.Knockdown;
            damage.InPuppetReaction.PushImpulse = vAmountKnockback;
            damage.InPuppetReaction.HorizontalDrag = 0f;
            damage.InPuppetReaction.ForceFacing = false;
            damage.InPuppetReaction.FlippedFacing = false;
            damage.InPuppetReaction.FacingTargetObject = null;
            damage.InPuppetReaction.VFXPlayAtVictim = null;
            damage.InPuppetReaction.HitSFX = null;

            victim.Facing.SetFacingFromSign(nFacingSign);
            victim.GetHit(damage, false, false);
        }
        #endregion

        private void Update()
        {
        }


        #region Special attack
        /// <summary>
        /// Each array holds fractions (0 to 0.999) of the current phase's stamina span. A special
        /// attack fires on the hit that takes the fraction past one of these values.
        /// </summary>
        [BoxGroup("doubleTeam")]
        [Range(0, 0.999f)]
        [SerializeField]
        float[] _Phase2_DoubleTeam;

        [BoxGroup("doubleTeam")]
        [Range(0, 0.999f)]
        [SerializeField]
        float[] _Phase3_DoubleTeam;

        [BoxGroup("doubleTeam")]
        [Range(0, 0.999f)]
        [SerializeField]
        float[] _Phase4_DoubleTeam;

        /// <summary>
        /// 0 means the tornado ran last and 1 means the agro circus did; phase 3 alternates between
        /// them.
        /// </summary>
        int lastDoubleTeamAttack;
        int lastAngelAttack;

        /// <summary>
        /// m_HealthPhase 1 to 3 select the phase-2, phase-3 and phase-4 checks.
        /// </summary>
        void CheckAndPerformDoubleTeam()
        {
            switch (m_HealthPhase)
            {
                case 1:
                    CheckAndPerformDoubleTeam_Phase2();
                    break;
                case 2:
                    CheckAndPerformDoubleTeam_Phase3();
                    break;
                case 3:
                    CheckAndPerformAngelSpecial_Phase4();
                    break;
                default:
                    break;
            }

        }

        float _Phase2_LastPercentage = 1;
        void CheckAndPerformDoubleTeam_Phase2()
        {
            // The fraction is 1 at m_HealthByValue[0] and 0 at m_HealthByValue[1], clamped. For
            // example, with 1000 and 600 as those values, a Stamina of 800 gives 0.5.
            float fPercentage = Mathf.InverseLerp(m_HealthByValue[1], m_HealthByValue[0], Stamina);

            for (int a = 0; a < _Phase2_DoubleTeam.Length; a++)
            {
                float fValue = _Phase2_DoubleTeam[a];

                // A threshold fires only if it lies between last hit's fraction and this one. For
                // example, with a threshold of 0.5, going from 0.6 to 0.45 fires the attack, and
                // the next hit, from 0.45 to 0.3, does not fire it. The break allows at most one
                // attack per hit.
                if (fValue < _Phase2_LastPercentage)
                {
                    if (fValue > fPercentage)
                    {
                        StartDoubleTornado();
                        break;
                    }
                }
            }

            _Phase2_LastPercentage = fPercentage;
        }

        float _Phase3_LastPercentage = 1;
        void CheckAndPerformDoubleTeam_Phase3()
        {

            int groundhit = 0;
            int getupHit = m_HealthByValue[1];

            // The lower end of the span is 0 unless m_HealthByValue has a third entry.
            if (m_HealthByValue.Length >= 3)
            {
                groundhit = m_HealthByValue[2];
            }


            // This check reads m_HealthByValue[1] without a length check, so at least two entries
            // are required.
            float fPercentage = Mathf.InverseLerp(groundhit, getupHit, Stamina);

            for (int a = 0; a < _Phase3_DoubleTeam.Length; a++)
            {
                float fValue = _Phase3_DoubleTeam[a];

                if (fValue < _Phase3_LastPercentage)
                {
                    if (fValue > fPercentage)
                    {
                        if (lastDoubleTeamAttack == 0)
                        {
                            StartAgroCircus();
                        }
                        else
                        {
                            StartDoubleTornado();
                        }
                        break;
                    }
                }
            }


            _Phase3_LastPercentage = fPercentage;
        }

        float _Phase4_LastPercentage = 1;
        void CheckAndPerformAngelSpecial_Phase4()
        {
            // The fraction is stored but does not decide anything; phase 4 is driven by hits on
            // the fallen body.
            int groundhit = 0;
            int getupHit = m_HealthByValue[2];

            float fPercentage = Mathf.InverseLerp(groundhit, getupHit, Stamina);

            bool bAngelStartLaser = false;
            // Counts only hits whose last-hit sub-boss is the fallen body. From a count of 3, the
            // fourth such hit takes it below zero, fires the laser and reloads the count from the
            // angel.
            if (_BossThatGotHitLast == _BossThatGotHitLast_Died)
            {
                _AmountLeftToGoAttackBody--;
                if (_AmountLeftToGoAttackBody < 0)
                {
                    bAngelStartLaser = true;
                    _AmountLeftToGoAttackBody = _Angel._HowManyGoundhitDeadEnemyUntilFireLaserMouth;
                }
            }

            if (bAngelStartLaser)
            {
                _AmountLeftToGoAttackBody = _Angel._HowManyGoundhitDeadEnemyUntilFireLaserMouth;
                _Angel.DoLaserMouth(true);
            }

            _Phase4_LastPercentage = fPercentage;
        }
        #endregion

        #region changehealthbar
        /// <summary>
        /// Starts at 3 and is reloaded from the angel's setting when phase 4 begins.
        /// </summary>
        private int _AmountLeftToGoAttackBody = 3;

        UI_HUD_Boss _HealthBarHud;
        /// <summary>
        /// Subscribes OnHudChange_Callback after starting the HUD animation, and the callback
        /// unsubscribes itself. Calling this twice before the HUD fires would subscribe it twice.
        /// </summary>
        public void ChangeHealthBar()
        {
            BossStaminaPercentage = 0;

            _HealthBarHud = GameObject.FindObjectOfType<UI_HUD_Boss>();
            _HealthBarHud.StartAnimationChangeToFinal();


            _Bosses[0]._TurnOffVFX_OtherDefeated();
            _Bosses[1]._TurnOffVFX_OtherDefeated();

            _HealthBarHud.OnHudChange += new System.Action(OnHudChange_Callback);
        }

        

        /// <summary>
        /// The flag must be set before DeathOnOneEnemy, which reads it to choose the phase-4
        /// branch.
        /// </summary>
        void StartPhase4()
        {
            BossStaminaPercentage = 0;
            bTransitionToPhase4 = true;

            _AmountLeftToGoAttackBody = _Angel._HowManyGoundhitDeadEnemyUntilFireLaserMouth;

            DeathOnOneEnemy();
        }

        bool bTransitionToPhase4;
        private void DeathOnOneEnemy()
        {
            // Uses the damage saved by DoDamage or DeathEvent, so at least one hit must have gone
            // through before any death.
            base.DeathEvent(_LastDamageInfoFromDoDamage);
            _BossThatGotHitLast._CanNotGetHit = true;

            // A stamina of 0 makes DoDamage ignore this sub-boss from now on.
            _BossThatGotHitLast.Stamina = 0;
            BossStaminaPercentage = 0;
            _BossThatGotHitLast.DamageEvent(_LastDamageInfoFromDoDamage);

            SubBossBaseEntity otherBoss = GetOtherBoss(_BossThatGotHitLast);
            otherBoss._CanNotGetHit = true;


            // For the phase-4 transition, only the surviving sub-boss gets the other-defeated
            // reaction. For a final knockout, both drop their anger effects.
            if (bTransitionToPhase4)
            {
                otherBoss.OtherDefeated();
            }
            else
            {
                _Bosses[0]._TurnOffAngerlyWhenAllDefeated();
                _Bosses[1]._TurnOffAngerlyWhenAllDefeated();
            }

            _Bosses[0]._CanNotGetHit = true;
            _Bosses[1]._CanNotGetHit = true;

            // Players lose control and become unhittable, and enemy AI stops. OnHudChange_Callback
            // undoes all three in phase 4.
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(false);
            CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(true);
            CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(false, true);

        }

        bool bCoDeathing;
        protected override IEnumerator CoDeathBlow()
        {
            // While set, the React overrides skip the health-phase check, so the knockout cannot
            // change phase again mid-sequence.
            bCoDeathing = true;
            BossStaminaPercentage = 0;

            Time.timeScale = _PlayKO_TimeScale_LastHit;

            // Only the first non-angel knockout is recorded, so the same body is used for the rest
            // of the fight.
            if(!(_BossThatGotHitLast is HasabeAndMamiAngel) && _BossThatGotHitLast_Died==null)
            {
                _BossThatGotHitLast_Died = _BossThatGotHitLast;
            }

            // A lie-down time of float.MaxValue keeps the knocked-out sub-boss on the ground until
            // something else moves it.
            _BossThatGotHitLast._LieDownTime = float.MaxValue;
            yield return null;



            if (!bTransitionToPhase4) //just finish that up
            {

                _BossThatGotHitLast_Died._Collider_Defense.enabled = false;
                
                _Angel._GoToLocation_EndPos = _BossThatGotHitLast_Died.transform.position;

                Singleton<UI_BossFightAnnouncer>.instance.PlayKo_ZoomInCamera();
                // Waits in real time because Time.timeScale is still slowed at this point.
                yield return new WaitForSecondsRealtime(_PlayKO_AfterLastHit_Time);

                Singleton<UI_BossFightAnnouncer>.instance.CallAnnouncer(UI_BossFightAnnouncer.enumAnnouncer.finish);

                while (Singleton<UI_BossFightAnnouncer>.instance.IsPlayingKO())
                {
                    yield return null;
                }


                SubBossBaseEntity otherBoss = GetOtherBoss(_BossThatGotHitLast_Died);
                // Each frame, once the survivor is idle it is forced into Boss_DefeatLoop_NoExit.
                // The loop ends only when that state is current.
                while (!otherBoss.Fsm.IsCurrentState<Boss_DefeatLoop_NoExit>())
                {
                    yield return null;
                    if (otherBoss.Fsm.IsCurrentState<EnemyIdle>())
                    {
                        otherBoss.Fsm.ChangeState<Boss_DefeatLoop_NoExit>(-1);
                        yield return null;
                    }
                }

            }
            else //this transitions into phase 4
            {
                // Guards the phase-4 start so it runs once even if CoDeathBlow is started again.
                if (bOnPhase4)
                    yield break;
                bOnPhase4 = true;

                yield return new WaitForSecondsRealtime(3);

                _BossThatGotHitLast_Died._LieDownTime = float.MaxValue;


                // Normal speed is restored before waiting for the body to lie down, so the wait is
                // not slowed.
                Time.timeScale = 1f;
                while (!IsCurrentlyLieState())
                {
                    yield return null;
                }
                // The refill lets DoDamage accept hits on the body again, which phase 4 relies on.
                _BossThatGotHitLast_Died.Stamina = 10000;

                Phase4Starting();
            }

            bCoDeathing = false;
        }

        public void Phase4Starting()
        {
            _Angel.transform.position = _BossThatGotHitLast_Died.transform.position;




            string whichAngel;
            // Entry 0 gets angel index 0 and the Hasabe idle animation; any other fallen body gets
            // index 1 and the Mami idle animation.
            if (_BossThatGotHitLast_Died == _Bosses[0])
            {
                _Angel._IndexOfWhichAngel = 0;
                whichAngel = "HasubeAngelIdle";
            }
            else
            {
                _Angel._IndexOfWhichAngel = 1;
                whichAngel = "MamiAngelIdle";
            }

            // The VFX are set and the object is activated before the animation plays, and
            // RefreshAnimator runs last.
            _Angel.SetVFX();

            _Angel.gameObject.SetActive(true);
            _Angel.PlayAnimation(whichAngel, 0);

            _Angel.RefreshAnimator();

            _BossThatGotHitLast_Died.TurnOnLightBeam();
        }

        public void FinishFakeDying()
        {
            StartCoroutine(CoWaitUntilOtherIsInOtherDefeatedLoop());
        }

        IEnumerator CoWaitUntilOtherIsInOtherDefeatedLoop()
        {
            // Waits one frame, then waits until the surviving sub-boss reports it is ready for the
            // HUD change.
            yield return null;

            SubBossBaseEntity bossInOtherDefeat = GetOtherBoss(_BossThatGotHitLast_Died);
            while (!bossInOtherDefeat._ReadyToChangeHud)
            {
                yield return null;
            }

            ChangeHealthBar();


        }

        void OnHudChange_Callback()
        {
            // Runs once the HUD animation reports the change. It restores what DeathOnOneEnemy
            // disabled and makes the fallen body and the survivor hittable again.
            BossStaminaPercentage = FinalBossToFinalPhaseOnGUI;

            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
            CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(false);
            CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(true, true);

            _Angel.FindAndGoToLocation();
            _Angel._CanNotGetHit = false;

            if (_BossThatGotHitLast_Died != null)
            {

                _BossThatGotHitLast_Died._CanNotGetHit = false;

                SubBossBaseEntity otherBoss = GetOtherBoss(_BossThatGotHitLast_Died);
                // The survivor can be hit but takes no damage, so in phase 4 only hits on the
                // fallen body reach the combined entity's stamina.
                otherBoss._NoDamageTaken = true;
                otherBoss._CanNotGetHit = false;

                otherBoss.Fsm.ChangeState<HAM_GetupAfterOtherDefeat>(-1);

                _BossThatGotHitLast_Died._Collider_Defense.enabled = true;
            }

            // Removal works with a new delegate instance because C# delegate equality compares
            // target and method.
            _HealthBarHud.OnHudChange -= new System.Action(OnHudChange_Callback);
        }

        bool bOnPhase4;
        #endregion



        /// <summary>
        /// Ends phase 4: the light beam on the body is turned off, the entry VFX plays, and the
        /// final defeat sequence runs.
        /// </summary>
        public void AngelReenterBody()
        {

            _BossThatGotHitLast_Died.TurnOffLightBeam();
            _BossThatGotHitLast_Died.PlayVFXAngelEnterBody();

            PlayDefeatedState();
        }

        public void SetAngelGoToLocationToTopOfBody()
        {
            _Angel._GoToLocation_EndPos = _BossThatGotHitLast_Died.transform.position;
            // Keeps the angel's current height and takes only the body's horizontal position.
            _Angel._GoToLocation_EndPos.y = _Angel.transform.position.y;
        }

        /// <summary>
        /// Lying state and defense collider are switched together. Before any sub-boss has fallen,
        /// the call does nothing.
        /// </summary>
        public void Set_CanHitLieDownDeadBoss(bool bEnable)
        {
            if(_BossThatGotHitLast_Died !=null)
            {
                _BossThatGotHitLast_Died.SetIsLying(bEnable);
                _BossThatGotHitLast_Died._Collider_Defense.enabled = bEnable;
            }
            
            
        }

        /// <summary>
        /// Clears states that would keep bossIsReady false: groggy goes to idle, puppet links are
        /// broken, and lying goes to get-up.
        /// </summary>
        private void PresetBeforeSpecialAttack()
        {
            if (_Bosses[0].Fsm.IsCurrentState<EnemyGroggy>())
                _Bosses[0].Fsm.ChangeState<EnemyIdle>(-1);

            if (_Bosses[1].Fsm.IsCurrentState<EnemyGroggy>())
                _Bosses[1].Fsm.ChangeState<EnemyIdle>(-1);

            if (_Bosses[0].Puppet.IsSlave)
            {
                _Bosses[0].Puppet.Break(false);
            }

            if (_Bosses[1].Puppet.IsSlave)
            {
                _Bosses[1].Puppet.Break(false);
            }

            if (_Bosses[0].Fsm.IsCurrentState<EnemyLie>())
                _Bosses[0].Fsm.ChangeState<EnemyGetup>(-1);
            if (_Bosses[1].Fsm.IsCurrentState<EnemyLie>())
                _Bosses[1].Fsm.ChangeState<EnemyGetup>(-1);

        }

        public bool IsOtherBossInDefeatLoop(SubBossBaseEntity inSubbossBaseEntity)
        {
            SubBossBaseEntity otherBoss = GetOtherBoss(inSubbossBaseEntity);
            // Also counts a pending transition, so the result is true on the frame the survivor is
            // queued for the defeat loop.
            if(otherBoss.Fsm.IsCurrentState<Boss_DefeatLoop_NoExit>() || (otherBoss.Fsm.IsNextState<Boss_DefeatLoop_NoExit>()))
            {
                return true;
            }

            return false;
        }

        void EnableDisableBosses(int nBossID, bool bEnable)
        {
            // Before hiding, the idle animation is played and the Animator is evaluated at once
            // with Update(0). This applies the pose while the object is still active, so it is in
            // that pose when shown again.
            if (!bEnable)
            {
                SubBossBaseEntity thisBoss = _Bosses[nBossID];
                thisBoss.PlayAnimation(thisBoss.ClassName + "Idle", 0);
                thisBoss.Animator.Update(0);
            }

            _Bosses[nBossID].gameObject.SetActive(bEnable);
        }
    }
}
