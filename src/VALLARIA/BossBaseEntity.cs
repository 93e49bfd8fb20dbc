/*
 * Extends the enemy entity with boss behaviour: health split into phases at percentage thresholds,
 * a phase-aware health-bar value, the knockout and defeat sequence on death, and Cinemachine
 * target-group weighting between players and boss. Awake turns m_PercentageOfHealth into absolute
 * thresholds. CheckForHealthChange then compares Stamina with the threshold of m_HealthPhase,
 * clamps and advances the phase, and calls the HealthBelowChange hook that subclasses override.
 * DeathEvent freezes players, AI and input, and CoDeathBlow then runs the slowed KO and ends in
 * PlayDefeatedState. Time.timeScale is shared global state: the KO coroutines lower it and set it
 * back to 1 when they finish, and OnDestroy restores it if the Sabuko slow-down is still running.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Cinemachine;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;
using FMODUnity;

namespace VALLARIA
{
    public class BossBaseEntity: EnemyEnitity, IBoss
    {
        [BoxGroup("Stats")]
        public string _BossNameOverride;
        /// <summary>
        /// Fired by PlayDefeatedState; when it is null an error is logged instead of firing
        /// anything.
        /// </summary>
        [BoxGroup("DeathEvent")]
        [SerializeField]
        protected RCG_Event _RCGEvent_OnDeath           = null;
        /// <summary>
        /// Effect played at LastHitPosition by both DeathEvent and DeathEventSabuko_Phase4; a null
        /// prefab skips the effect.
        /// </summary>
        [SerializeField, BoxGroup("BossBaseEntity_Death")]
        protected GameObject m_Prefab_VFX_DeathHit      = null;
        /// <summary>
        /// Disabled in DeathEvent; null is allowed and skipped.
        /// </summary>
        [BoxGroup("BossBaseEntity_Death")]
        [SerializeField]
        protected Collider _Collider_Attacker           = null;
        /// <summary>
        /// Handle of the running SlowDown_WaitForSeconds_NormalSpeed coroutine, non-null only while
        /// it runs, which lets OnDestroy stop it and restore the time scale.
        /// </summary>
        private Coroutine _corutinePhaseChangeSabuko_ToLastPhase;
        /// <summary>
        /// Thresholds as percentages (0–100) of StartingStamina, one per phase;
        /// GetCurrentHealthPercentage treats index 0 as the highest threshold, reached first, and
        /// reads at most three.
        /// </summary>
        [BoxGroup("BossBaseEntity_BelowHealth"), Range(0, 100), SerializeField]
        protected float[] m_PercentageOfHealth = null;
        /// <summary>
        /// Absolute Stamina thresholds computed once in Awake from m_PercentageOfHealth.
        /// </summary>
        protected int[] m_HealthByValue = null;
        // Check at which health Phase we are at.
        public int m_HealthPhase        = 0;

        /// <summary>
        /// FMOD event paths indexed by phase for PlayPhaseChangeAudio; the last entry is also
        /// played by _ANIMATION_PlayDeathAudio.
        /// </summary>
        [BoxGroup("BossBaseEntity Phase change"), EventRef]
        public string[] sfx_PhaseChange;

        /// <summary>
        /// Counts OnAttacked_OverrideDamageInfo calls since the last reset in LateUpdate or
        /// DamageEvent; from the third call on they return false.
        /// </summary>
        private int nOverrideDamageCount = 0;

        /// <summary>
        /// If unassigned, it is looked up in the scene on the first weight change.
        /// </summary>
        [SerializeField, BoxGroup("Camera Control")]
        protected CinemachineTargetGroup mCinemachineTargetGroup = null;
        /// <summary>
        /// Weights to blend toward, one per target-group member.
        /// </summary>
        protected float[] _CinemachineTargetGroup_NewWeight = null;
        /// <summary>
        /// Bar fraction at the boundary of phases 0 and 1; ToSecondPhaseOnGUI is the boundary of
        /// phases 1 and 2, and FinalBossToFinalPhaseOnGUI is the full bar span of phase 3.
        /// </summary>
        private float ToFirstPhaseOnGUI = 0.685f;
        private float ToSecondPhaseOnGUI= 0.33f;
        protected float FinalBossToFinalPhaseOnGUI = 0.235f;
        /// <summary>
        /// Weight calls assume target-group members in the order player with ID 0, player with ID
        /// 1, boss.
        /// </summary>
        public enum CameraFollowingBase
        {
            Players = 0,
            Boss,
            Both,
        }

        [BoxGroup("BossBaseEntity_Death")]
        public float _TimeDuringDefeatLoopToPlayExitOutro = 5f;
        /// <summary>
        /// Real seconds between the KO camera zoom and the finish announcer call.
        /// </summary>
        [BoxGroup("Final Hit")]
        protected float _PlayKO_AfterLastHit_Time = 1.2f;
        /// <summary>
        /// Time.timeScale during the KO slow motion; at 0.1 the game runs at a tenth of normal
        /// speed.
        /// </summary>
        [BoxGroup("Final Hit")]
        protected float _PlayKO_TimeScale_LastHit = 0.1f;
        /// <summary>
        /// Blend length in scaled seconds; CoChangeCameraWeight advances by 1/duration per second.
        /// </summary>
        protected float _CinemachineTargetGroup_Duration = 1f;

        /// <summary>
        /// Bar fraction from 0 to 1, set to 1 in Awake and updated by CheckForHealthChange.
        /// </summary>
        public float BossStaminaPercentage { set; get; }

        protected override void Awake()
        {
            base.Awake();
            // Thresholds are derived only here, so a later change to StartingStamina does not
            // update m_HealthByValue.
            Start_CalculateHealthByValue();
            BossStaminaPercentage = 1f;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        /// <summary>
        /// Maps Stamina to a bar fraction in which each phase owns a fixed band: phase 0 spans
        /// 0.685–1, phase 1 0.33–0.685, phase 2 0–0.33 and phase 3 0–0.235. InverseLerp clamps the
        /// position inside the band to 0..1. Example with StartingStamina 1000 and thresholds 600,
        /// 300, 100: Stamina 800 in phase 0 gives InverseLerp(600, 1000, 800) = 0.5, so 0.685 + 0.5
        /// × 0.315 = 0.8425.
        /// </summary>
        public float GetCurrentHealthPercentage()
        {
            float fPercentage = 0f;
            float fStaminaPercent = 0f;

            switch (m_HealthPhase)
            {
                case 0:
                fPercentage = ToFirstPhaseOnGUI;
                fStaminaPercent = Mathf.InverseLerp(m_HealthByValue[0], StartingStamina, Stamina);
                fPercentage += fStaminaPercent * (1f - ToFirstPhaseOnGUI);
                break;

                case 1:
                {
                fPercentage = ToSecondPhaseOnGUI;

                fStaminaPercent = Mathf.InverseLerp(m_HealthByValue[1], m_HealthByValue[0], Stamina);
                fPercentage += fStaminaPercent * (ToFirstPhaseOnGUI - ToSecondPhaseOnGUI);

                break;
                }

                case 2:
                {
                fPercentage = 0;
                int nBelowStamina = 0;

                // With fewer than three thresholds, the phase-2 band runs down to 0 Stamina.
                if (m_HealthByValue.Length >= 3)
                {
                    nBelowStamina = m_HealthByValue[2];
                }

                fStaminaPercent = Mathf.InverseLerp(nBelowStamina, m_HealthByValue[1], Stamina);
                fPercentage += fStaminaPercent * ToSecondPhaseOnGUI;


                break;
                }

                // Shows 0 once Stamina is gone or while a SabukoEntity reports a phase change;
                // otherwise it maps 0 to threshold 2 onto 0–0.235, which reads a third threshold.
                case 3:
                bool bHealthLessthanZero = false;

                if (Stamina <= 0)
                {
                    bHealthLessthanZero = true;
                }

                if (this is SabukoEntity && (this as SabukoEntity).IsPhaseChanging())
                {
                    bHealthLessthanZero = true;
                }

                if(bHealthLessthanZero)
                {
                    fPercentage = 0;
                }
                else
                {
                    int nBelowStamina = 0;

                    fStaminaPercent = Mathf.InverseLerp(nBelowStamina, m_HealthByValue[2], Stamina);
                    fPercentage += fStaminaPercent * FinalBossToFinalPhaseOnGUI;
                }

                break;

                // Any other phase shows an empty bar.
                default:

                break;
            }

            return fPercentage;
        }

        #region DEATH
        /// <summary>
        /// Locks down the fight before the KO: every player and this boss become unhittable, this
        /// boss's brain and all enemy AI stop, player input is disabled and level music stops at
        /// once. CoDeathBlow then handles timing and the defeated state.
        /// </summary>
        public override void DeathEvent(DamageInfo damageInfo)
        {
            base.DeathEvent(damageInfo);

            // Make all players invulnerable
            List<CombatEntity> allPlayers = CombatEnitityMainManager.GetInstance(true).GetListOfPlayers(false);

            for (int i = 0; i < allPlayers.Count; i++)
            {
                allPlayers[i]._CanNotGetHit = true;
            }

            if (m_Prefab_VFX_DeathHit != null)
            {
                quaveLia.VfxObject vfx = quaveLia.VfxManager.Get.PlayInWorld(m_Prefab_VFX_DeathHit, quaveLia.VfxManager.Flags.None, LastHitPosition.Get(), true, CollisionShape);
            }

            FsmAIBrain.enabled = false;
            _CanNotGetHit = true;
            if (_Collider_Attacker != null)
            {
                _Collider_Attacker.enabled = false;
            }

            Debug.Log("IDied");

            // Includes inactive children, so a disabled ColorChangingAnim is found, switched on
            // and set to white.
            ColorChangingAnim changingColor = gameObject.GetComponentInChildren<ColorChangingAnim>(true);

            if(changingColor != null)
            {
                changingColor.enabled = true;
                changingColor.colorChange = Color.white;
            }


            // Disable AI over all enemies
            CombatEnitityMainManager.GetInstance(true).TurnEnableAllAIOnEnemies(false);

            // Disable Input Over All Players
            CombatEnitityMainManager.GetInstance(true).EnableControlsOnAllPlayers(false);

            MusicManager.instance.StopLevelMusic(0f);

            StartCoroutine(CoDeathBlow());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Only the Sabuko slow-down is tracked here; restoring Time.timeScale keeps its slow
            // motion from outliving this boss.
            if(_corutinePhaseChangeSabuko_ToLastPhase != null)
            {
                StopCoroutine(_corutinePhaseChangeSabuko_ToLastPhase);
                Time.timeScale = 1f;
                _corutinePhaseChangeSabuko_ToLastPhase = null;
            }
        }

        /// <summary>
        /// Death-hit feedback that does not end the fight: effect, music stop, the GetHitOnDeath
        /// sound and three real seconds of slow motion. Unlike DeathEvent, it leaves AI and
        /// invulnerability alone and does not start CoDeathBlow.
        /// </summary>
        protected void DeathEventSabuko_Phase4(DamageInfo damageInfo = null)
        {
            if (m_Prefab_VFX_DeathHit != null)
            {
                quaveLia.VfxObject vfx = quaveLia.VfxManager.Get.PlayInWorld(m_Prefab_VFX_DeathHit, quaveLia.VfxManager.Flags.None, LastHitPosition.Get(), true, CollisionShape);
            }

            MusicManager.instance.StopLevelMusic(0f);

            if (!string.IsNullOrEmpty(GetHitOnDeath))
            {
                RCGAudio.instance.PlayOneShot(GetHitOnDeath, transform.position);
            }

            // Slow down time
            _corutinePhaseChangeSabuko_ToLastPhase = StartCoroutine(SlowDown_WaitForSeconds_NormalSpeed(3f));
        }

        /// <summary>
        /// Waits in real time because scaled time is slowed: at time scale 0.1, a scaled 3-second
        /// wait would last 30 real seconds. Clearing the handle at the end leaves OnDestroy nothing
        /// to stop.
        /// </summary>
        private IEnumerator SlowDown_WaitForSeconds_NormalSpeed(float fTime)
        {
            // Disable Input Over All Players
            CombatEnitityMainManager.GetInstance(true).EnableControlsOnAllPlayers(false);

            Time.timeScale = _PlayKO_TimeScale_LastHit;
            yield return new WaitForSecondsRealtime(fTime);
            Time.timeScale = 1f;
            _corutinePhaseChangeSabuko_ToLastPhase = null;
        }

        /// <summary>
        /// Slows time, waits a frame, zooms the camera, waits _PlayKO_AfterLastHit_Time real
        /// seconds and calls the finish announcer. It then waits until the KO display ends and the
        /// boss is lying, and only then restores speed and enters the defeated state.
        /// </summary>
        protected virtual IEnumerator CoDeathBlow()
        {
            Time.timeScale = _PlayKO_TimeScale_LastHit;
            yield return null;

            UI_BossFightAnnouncer.instance.PlayKo_ZoomInCamera();
            yield return new WaitForSecondsRealtime(_PlayKO_AfterLastHit_Time);
            UI_BossFightAnnouncer.instance.CallAnnouncer(UI_BossFightAnnouncer.enumAnnouncer.finish);

            while(UI_BossFightAnnouncer.instance.IsPlayingKO())
            {
                yield return null;
            }

            // Time stays slowed, and PlayDefeatedState is not reached, until the boss is in the
            // lying state.
            while(!IsCurrentlyLieState())
            {
                yield return null;
            }

            Time.timeScale = 1f;

            PlayDefeatedState();
        }

        // Play Defeated State
        protected virtual void PlayDefeatedState()
        {
            //First Check to see if the proper event has been given

            if (_RCGEvent_OnDeath != null)
            {
                // The event fires first; the analytics event and the BossesClobbered counter
                // follow whether or not it was set.
                EventManager.instance.CallEvent(_RCGEvent_OnDeath);
            }
            else
            {
                Debug.LogError("Missing _RCGEvent_OnDeath. we need something to keep track of enemies death");
            }

            //Analytics
            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                {"bossName",ClassName}
            };
            // Sends the class name as bossName under BossDefeat.
            RCGAnalytics.instance.Event("BossDefeat", parameters);
            PersistentData.Instance.BossesClobbered++;
        }

        #endregion DEATH

        /// <summary>
        /// Return the stored arrays themselves, not copies.
        /// </summary>
        public float[] percentageOfHealth { get { return m_PercentageOfHealth; } }
        public int[] healthByValue { get { return m_HealthByValue; } }

        /// <summary>
        /// Truncates toward zero: StartingStamina 1000 and 68.5 give (int)(1000 × 0.685) = 685.
        /// </summary>
        private void Start_CalculateHealthByValue()
        {
            m_HealthByValue = new int[m_PercentageOfHealth.Length];

            for (int i = 0; i < m_HealthByValue.Length; i++)
            {
                m_HealthByValue[i] = (int)((float)StartingStamina * (0.01f * m_PercentageOfHealth[i]));
            }
        }

        /// <summary>
        /// Compares Stamina with the threshold of the current phase, or with 0 once every threshold
        /// is passed. Reaching it clamps Stamina to the threshold, so one hit cannot carry damage
        /// into the next phase. It sets the bar to the phase boundary and, while thresholds remain,
        /// advances m_HealthPhase and calls HealthBelowChange. Example: thresholds 685 and 330,
        /// phase 0, Stamina falls to 600: Stamina becomes 685, bar 0.685, phase 1.
        /// </summary>
        public void CheckForHealthChange()
        {
            if(m_PercentageOfHealth == null || m_PercentageOfHealth.Length <= 0)
            {
                return;
            }

            int nCurrentHealth = Stamina;
            int BelowHealth = 0;
            if(m_HealthPhase < m_HealthByValue.Length)
            {
                BelowHealth = m_HealthByValue[m_HealthPhase];
            }
                

            // Landing exactly on the threshold also counts as crossing it.
            if (nCurrentHealth <= BelowHealth)
            {
                Stamina = BelowHealth;
                switch (m_HealthPhase)
                {
                    case 0:
                        BossStaminaPercentage = ToFirstPhaseOnGUI;
                        break;
                    
                    case 1:
                        BossStaminaPercentage = ToSecondPhaseOnGUI;
                        break;

                    default:
                        BossStaminaPercentage = 0;
                        break;
                }

                // After the last threshold, m_HealthPhase stays at m_HealthByValue.Length, so the
                // hook is not called again.
                if (m_HealthPhase < m_HealthByValue.Length)
                {
                    ++m_HealthPhase;
                    HealthBelowChange();
                }
            }
            else
            {
                BossStaminaPercentage = GetCurrentHealthPercentage();
            }
        }

        /// <summary>
        /// Out-of-range or empty entries are logged as errors and skipped; valid sounds play at the
        /// world origin.
        /// </summary>
        public void PlayPhaseChangeAudio(int phase = 0)
        {
            if (phase < 0 || phase >= sfx_PhaseChange.Length || string.IsNullOrEmpty(sfx_PhaseChange[phase]))
            {
                Debug.LogErrorFormat("Cannot Play phase change (Posible empty string as well)\nPhase = {0}, sfx_PhaseChange.Length = {1}", phase, sfx_PhaseChange.Length);
                return;
            }

            RCGAudio.instance.PlayOneShot(sfx_PhaseChange[phase], Vector3.zero);
        }

        public void _ANIMATION_PlayDeathAudio()
        {
            // With an empty array the index is -1, so the guard logs instead of playing.
            PlayPhaseChangeAudio(sfx_PhaseChange.Length - 1);
        }

        /// <summary>
        /// Called once per threshold crossed, after m_HealthPhase is incremented; empty here.
        /// </summary>
        protected virtual void HealthBelowChange() { }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            // Resetting every frame makes the limit of two overrides apply per frame.
            nOverrideDamageCount = 0;
        }


        public override void DamageEvent(DamageInfo damageInfo)
        {
            // A new damage event also starts the count from zero before base handling runs.
            nOverrideDamageCount = 0;
            base.DamageEvent(damageInfo);
           
        }


        /// <summary>
        /// Static, so it is shared by all bosses: while one DoReaction call runs, any nested
        /// OnAttacked_OverrideDamageInfo call on any boss returns false, which stops recursion.
        /// </summary>
        static bool preventOverflow = false;
        /// <summary>
        /// Replaces the current attack's reaction type and push impulse, for both standing and
        /// in-air cases, on a Clone() of its damage info, and applies it. This happens only when
        /// the boss is grounded, alive and not lying, is not already in a hit or knockdown-bounce
        /// state, and otherCheck holds. Returns true only when the reaction was applied.
        /// </summary>
        protected bool OnAttacked_OverrideDamageInfo(ReactionType reactionType, Vector2 pushInpulse, bool otherCheck = true)
        {
            if (preventOverflow)
                return false;

            nOverrideDamageCount++;
            if (nOverrideDamageCount > 2)
            {
                return false;
            }

            if (this.Fsm.IsCurrentState<EnemyGetHit>() == false 
                && this.Fsm.IsCurrentState<EnemyKnockdownBounce>() == false 
                && IsGrounded && this.Stamina > 0 && this.IsLying == false
                && otherCheck == true)
            {
                DamageInfo damageInfo = this.VictimReaction.GetAttackDamageInfo();
                DamageInfo cloned     = damageInfo.Clone();
                cloned.StandReaction.PushImpulse = pushInpulse; 
                cloned.InAirReaction.PushImpulse = pushInpulse;
                cloned.StandReaction.ReactionType = reactionType;
                cloned.InAirReaction.ReactionType = reactionType;

                preventOverflow = true;
                this.VictimReaction.DoReaction(cloned, true);
                preventOverflow = false;

                return true;
            }

            return false;
        }


        #region CAMERA


        /// <summary>
        /// Stores weights only; CameraControl_SetWhoToFollow_base applies them. Values fill the
        /// buffer in target order, missing ones become 0 and extras are ignored: three targets and
        /// (1, 0) give 1, 0, 0. The buffer is sized once, from the target count at the first call.
        /// </summary>
        public void Set_CinemachingTargetGroupWeight(params float[] allWeights)
        {
            if(mCinemachineTargetGroup == null)
            {
                mCinemachineTargetGroup = FindObjectOfType<CinemachineTargetGroup>();
            }

            if (_CinemachineTargetGroup_NewWeight == null)
            {
                _CinemachineTargetGroup_NewWeight = new float[mCinemachineTargetGroup.m_Targets.Length];
            }

            for (int i = 0; i < _CinemachineTargetGroup_NewWeight.Length; i++)
            {
                float w = 0;

                if (i < allWeights.Length)
                {
                    w = allWeights[i];
                }

                _CinemachineTargetGroup_NewWeight[i] = w;
            }
        }

        /// <summary>
        /// Player slots get weight 1 only when a player with that PlayerID (0 or 1) exists. For
        /// example, with only player 0 present, Both gives 1, 0, 1.
        /// </summary>
        public void CameraControl_SetWhoToFollow_base(CameraFollowingBase whoToFollow)
        {
            float play1 = 0;
            float play2 = 0;

            // Get Which player are there and set the cam focus accrodingly
            List <CombatEntity> allPlayers = CombatEnitityMainManager.GetInstance(true).GetListOfPlayers(false);

            for (int i = 0; i < allPlayers.Count; i++)
            {
                PlayerInput pi = allPlayers[i].GetComponent<PlayerInput>();
                if (pi != null)
                {
                    if (pi.PlayerID == 0)
                    {
                        play1 = 1;
                    }
                    else if(pi.PlayerID == 1)
                    {
                        play2 = 1;
                    }
                }
            }

            switch (whoToFollow)
            {
                case CameraFollowingBase.Players:
                Set_CinemachingTargetGroupWeight(play1, play2, 0);
                break;

                case CameraFollowingBase.Boss:
                Set_CinemachingTargetGroupWeight(0, 0, 1);
                break;

                case CameraFollowingBase.Both:
                Set_CinemachingTargetGroupWeight(play1, play2, 1);
                break;
            }

            // An enabled component blends over _CinemachineTargetGroup_Duration; otherwise the new
            // weights are written at once.
            if (enabled)
            {
                StartCoroutine(CoChangeCameraWeight());
            }
            else
            {
                for (int i = 0; i < mCinemachineTargetGroup.m_Targets.Length; i++)
                {
                    mCinemachineTargetGroup.m_Targets[i].weight = _CinemachineTargetGroup_NewWeight[i];
                }
            }
        }

        /// <summary>
        /// Blends from the weights read at start toward the buffer using scaled Time.deltaTime, so
        /// at time scale 0.1 a 1-second blend takes 10 real seconds. Mathf.Lerp clamps, so the step
        /// taken once fPercent passes 1 lands exactly on the targets.
        /// </summary>
        protected IEnumerator CoChangeCameraWeight()
        {
            float fSpeed = 1f / _CinemachineTargetGroup_Duration;
            float[] fOldWeight = new float[mCinemachineTargetGroup.m_Targets.Length];

            for (int i = 0; i < fOldWeight.Length; i++)
            {
                fOldWeight[i] = mCinemachineTargetGroup.m_Targets[i].weight;
            }

            float fPercent = 0;
            while (fPercent <= 1f)
            {
                fPercent += Time.deltaTime * fSpeed;

                for (int i = 0; i < fOldWeight.Length; i++)
                {
                    mCinemachineTargetGroup.m_Targets[i].weight = Mathf.Lerp(fOldWeight[i], _CinemachineTargetGroup_NewWeight[i], fPercent);
                } 

                yield return null;
            }
        }
        #endregion CAMERA


        public bool bAllPlayerDead { set; get; }
        /// <summary>
        /// A player counts as alive if it has Stamina, is resurrecting, or lies in
        /// PlayerDeathLie_GetHit with _PlayerDying_Counter at or below 0; null slots are skipped.
        /// If no player is alive, the boss stops changing AI state and is forced into AI_Idle.
        /// </summary>
        public override void OnPlayerDeathCallback()
        {
            base.OnPlayerDeathCallback();
            Player[] allPlayers = PlayerManager.Instance.Players;

            bAllPlayerDead = true;
            for (int i = 0; i < allPlayers.Length; i++)
            {
                if(allPlayers[i] == null)
                {
                    continue;
                }

                if(allPlayers[i].Stamina > 0 || allPlayers[i].Fsm.IsCurrentState<PlayerResurrect>() || (allPlayers[i].Fsm.IsCurrentState<PlayerDeathLie_GetHit>() == true && allPlayers[i]._PlayerDying_Counter <= 0f))
                {
                    bAllPlayerDead = false;
                }
            }

            if(bAllPlayerDead)
            {
                SetAIChangeState(false);
                AI_ChangeState_NonStandard<AI_Idle>();
            }
        }

        protected override bool CanWallBounce()
        {
            // Only a SabukoEntity uses the base wall-bounce rule; every other boss returns false.
            if (this is SabukoEntity)
            {
                return base.CanWallBounce();
            }

            return false;
        }
    }
}
