/*
 * A sub-boss entity that does not keep its own health pool: every hit it takes is passed on to one
 * HasabeAndMamiBossEntity found in Awake. Coroutines wait until the sub-boss is in EnemyIdle
 * before forcing its defeat states. When every player has zero stamina it stops its AI and
 * switches to a taunt state, which Update enters from idle. Its fields configure the tornado and
 * circus attack patterns, the fish rain, and VFX loops that run until StopEmitting is called.
 */
using UnityEngine;
using FMODUnity;
using NaughtyAttributes;
using System.Collections;
using quaveLia;

namespace VALLARIA
{
    /// <summary>
    /// Used to Control Sub boss
    /// </summary>
    public class SubBossBaseEntity : EnemyEnitity
    {
        #region General

        /// <summary>
        /// Found in Awake with FindObjectOfType; all damage this entity receives is forwarded to
        /// it.
        /// </summary>
        [HideInInspector]
        public HasabeAndMamiBossEntity _theMainBossEntity;

        public bool bAllPlayerDead { get; set; }

        [HideInInspector]
        public bool _NoDamageTaken;

        /// <summary>
        /// A public flag that this class never reads or writes itself.
        /// </summary>
        public bool _ReadyToChangeHud;

        #endregion

        #region DoubleTornado

        [BoxGroup("DoubleTornado"), SerializeField]
        public Transform _Transform_DoubleTornado;

        [BoxGroup("DoubleTornado"), SerializeField]
        public float _DoubleTornado_DurationOfStart = 3.0f;

        [BoxGroup("DoubleTornado_Hasabe")]
        public float _DoubleTornado_DurationOfEachBounceAttack = 1.0f;

        [BoxGroup("DoubleTornado"), SerializeField]
        public float _DoubleTornado_HeightMax;

        [BoxGroup("DoubleTornado_Hasabe")]
        public float _DoubleTornado_HeightMax_DuringAttack = 4.0f;

        [BoxGroup("DoubleTornado_Hasabe")]
        public int _DoubleTornado_BounceAmount = 5;

        [BoxGroup("DoubleTornado"), SerializeField]
        public AnimationCurve _DoubleTornado_AnimationCurve;

        #endregion

        #region AgroCircus

        [BoxGroup("AgroCircus"), SerializeField]
        public Transform _Transform_AgroCircus_Air;

        [BoxGroup("AgroCircus"), SerializeField]
        public float _AgroCircus_HeightMax = 5.0f;

        [BoxGroup("AgroCircus"), SerializeField]
        public int _AgroCircus_LoopAmount = 5;

        [BoxGroup("AgroCircus"), SerializeField]
        public AnimationCurve _AgroCircus_AnimationCurve;

        [BoxGroup("AgroCircus"), SerializeField]
        public Transform _Transform_AgroCircus_Land;

        [BoxGroup("AgroCircus"), SerializeField]
        public FishRainController _FishRainController;

        /// <summary>
        /// Passed to the fish rain controller each time the rain is fired.
        /// </summary>
        public float _AgroCircus_CurrentTime = 0.0f;

        /// <summary>
        /// Should be Turn On when fish rain first start (Anim value)
        /// Should be Turn Off on first anger combo (First attack after a while)
        /// Can toggle by boss state
        /// </summary>
        [BoxGroup("AgroCircus"), SerializeField]
        private GameObject _gameObject_agro_loop = null;

        /// <summary>
        /// Damage added up since the last idle reset; used as the retaliation difference.
        /// </summary>
        private int nCurrentHitToRetaliation = 0;

        [BoxGroup("Other Defeated"), SerializeField]
        private GameObject _vfx_OtherDefeatedLoop;
        private VfxObject vfxObject_OtherDefeatedLoop;

        [BoxGroup("Other Defeated"), SerializeField]
        private GameObject _vfx_TheKeepAngryUntilBossOver;
        private VfxObject vfxObject_TheKeepAngryUntilBossOver;

        [BoxGroup("Other Defeated"), SerializeField]
        private GameObject _vfx_HitspakOverride;

        #endregion

        #region Angel Defeated

        [BoxGroup("Angel Defeated"), SerializeField]
        private GameObject _vfx_AngelLightBeamConstance;
        private VfxObject vfxObject_AngelLightBeamConstance;

        [BoxGroup("Angel Defeated"), SerializeField]
        private GameObject _vfx_AngelEnterBody;

        #endregion

        #region Dizzy

        [BoxGroup("Dizzy"), SerializeField, EventRef]
        protected string _dizzy_sfx;

        #endregion

        #region Mono

        protected override void Awake()
        {
            base.Awake();
            // If several HasabeAndMamiBossEntity objects exist, only one of them is used.
            _theMainBossEntity = FindObjectOfType<HasabeAndMamiBossEntity>();
        }

        protected override void Start()
        {
            base.Start();
        }

        #endregion

        #region Override From EnemyEntity

        /// <summary>
        /// A master puppet does a master throw when its current move is a throw, and also tells the
        /// slave it is thrown; otherwise it does a master attack. Other entities do a jump attack
        /// when they can attack in the air or are climbing, and a ground attack otherwise.
        /// </summary>
        protected override void ChangeToAttackState()
        {
            if (this.Puppet.IsMaster)
            {
                if (this.CurrentMove is ThrowMoveDescription)
                {
                    this.ChangeState<EnemyMasterThrow>();
                    this.Puppet.Slave.Thrown();
                }
                else
                {
                    this.ChangeState<EnemyMasterAttack>();
                }
            }
            else if (this.CanAirAttack || this.Climb.IsClimbing)
            {
                this.ChangeState<EnemyJumpAttack>();
            }
            else
            {
                this.ChangeState<EnemyAttack>();
            }
        }

        #endregion

        #region Damages 

        /// <summary>
        /// This is when take damage
        /// </summary>
        /// <param name="damageInfo"></param>
        public override void DamageEvent(DamageInfo damageInfo)
        {
            base.DamageEvent(damageInfo);
            this.Stun.Reset();

            // if flag is on then the main boss takes no damage
            if (_NoDamageTaken == true)
            {
                // The info is cloned before the amount is zeroed, so the original DamageInfo keeps
                // its amount; the main boss still receives the event, but with zero damage.
                damageInfo = damageInfo.Clone();
                damageInfo.DamageAmount = 0;
            }

            _theMainBossEntity.DoDamage(damageInfo, this);
        }

        public void OtherDefeated()
        {
            this.Stun.Reset();
            StartCoroutine(CoOtherDefeated());
        }

        /// <summary>
        /// Waits one frame at a time until the FSM is in EnemyIdle, then forces the other-defeat
        /// state, passing 99999 as the ChangeState argument.
        /// </summary>
        private IEnumerator CoOtherDefeated()
        {
            while (!this.Fsm.IsCurrentState<EnemyIdle>())
            {
                yield return null;
            }

            this.Fsm.ChangeState<HAM_OtherDefeatState>(99999);
        }

        public void TrulyDefeated()
        {
            StartCoroutine(CoTrulyDefeated());
        }

        /// <summary>
        /// After idle is reached, it requests Boss_DefeatStart again on every frame until the FSM
        /// reports it, then records the run time if it beats the stored best.
        /// </summary>
        private IEnumerator CoTrulyDefeated()
        {
            while (!this.Fsm.IsCurrentState<EnemyIdle>())
            {
                yield return null;
            }

            while(!this.Fsm.IsCurrentState<Boss_DefeatStart>())
            {
                this.Fsm.ChangeState<Boss_DefeatStart>(99999);
                yield return null;
            }

            // Record the fastest completion time
            if (Singleton<SessionManager>.instance.TimePlayedThisRun < PersistentData.Instance.SpeedruniestCompletion)
            {
                // The cast to uint drops the fraction, so 512.8 seconds is stored as 512.
                PersistentData.Instance.SpeedruniestCompletion = (uint)Singleton<SessionManager>.instance.TimePlayedThisRun;
            }

        }

        #endregion

        #region SpecialMoves

        public void Mami_FireWaterRain()
        {
            if (_FishRainController != null)
            {
                _FishRainController.FireFishRain_HAM(_AgroCircus_CurrentTime, gameObject.transform.position);
            }
        }

        /// <summary>
        /// Hook up using anim
        /// </summary>
        public void Mami_AgroCircus_StartLoop_sfx()
        {
            if (_gameObject_agro_loop != null)
            {
                _gameObject_agro_loop.SetActive(true);
            }
        }

        /// <summary>
        /// Hook up using anim
        /// </summary>
        public void Mami_AgroCircus_StopLoop_sfx()
        {
            if (_gameObject_agro_loop != null)
            {
                _gameObject_agro_loop.SetActive(false);
            }
        }
        #endregion

        #region Update

        /// <summary>
        /// Does nothing more when this entity's stamina is at zero or below; while all players are
        /// dead it moves from idle to the taunt state, which returns to idle once a player is
        /// alive.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (this.Stamina <= 0)
            {
                return;
            }

            // if all player status is dead
            if (bAllPlayerDead)
            {
                if (this.Fsm.IsCurrentState<EnemyIdle>())
                {
                    this.Fsm.ChangeState<BossTauntAfterAllPlayerDeath>(999);
                }
                return;
            }
        }

        public override void DeathEvent(DamageInfo damageInfo)
        {
            base.DeathEvent(damageInfo);
        }

        #endregion

        #region Extends 

        // all alive status
        public override void OnPlayerDeathCallback()
        {
            base.OnPlayerDeathCallback();

            // All players are counted as dead unless at least one has stamina above zero, so an
            // empty list also counts as all dead.
            var currentPlayers = CombatEnitityMainManager.GetInstance().GetListOfPlayers(true);

            bAllPlayerDead = true;
            for (int a = 0; a < currentPlayers.Count; ++a)
            {
                if (currentPlayers[a].Stamina > 0)
                {
                    bAllPlayerDead = false;
                }
            }

            // what to do when all player status is down
            // because boss need still alive even all player is down
            if (bAllPlayerDead)
            {
                // Blocks AI state changes and sets the AI to idle, so the sub-boss stays alive but
                // idle while no player can fight.
                SetAIChangeState(false);
                AI_ChangeState_NonStandard<AI_Idle>();
            }
        }

        /// <summary>
        /// Adds up damage across hits: hits of 10 and then 15 return 10 and then 25, until
        /// SetRetaliate_StaminaAtIdle resets the total to zero.
        /// </summary>
        public override int GetRetaliate_Difference(int currentDamage)
        {
            nCurrentHitToRetaliation += currentDamage;
            return nCurrentHitToRetaliation;
        }

        public override int GetRetaliate_StaminaAtIdle()
        {
            return 0;
        }

        public override int GetRetaliate_CurrentStamina()
        {
            return 0;
        }

        /// <summary>
        /// The argument is ignored; this call only resets the running damage total.
        /// </summary>
        public override void SetRetaliate_StaminaAtIdle(int currentIdle)
        {
            nCurrentHitToRetaliation = 0;
        }

        #endregion

        #region Other Defeated

        public void _TurnOnVFX_OtherDefeated()
        {
            // NoAutoKill keeps both loops alive until StopEmitting, and the inherit flags make
            // them follow this transform.
            var flagsOtherDefeatedLoop = VfxManager.Flags.None;
            flagsOtherDefeatedLoop |= VfxManager.Flags.NoAutoKill;
            flagsOtherDefeatedLoop |= VfxManager.Flags.InheritParentPosition;
            flagsOtherDefeatedLoop |= VfxManager.Flags.InheritParentRotation;

            vfxObject_OtherDefeatedLoop = VfxManager.Get.Play(_vfx_OtherDefeatedLoop, this.transform,
                flagsOtherDefeatedLoop, Vector3.zero, true);
            // The loop is sorted at -10 relative to the character sprite and the anger effect at
            // +10, so one appears behind the sprite and the other in front.
            VfxHelper.SetSortProxy(vfxObject_OtherDefeatedLoop, -10, CharacterSprite.gameObject, -10);

            vfxObject_TheKeepAngryUntilBossOver = VfxManager.Get.Play(_vfx_TheKeepAngryUntilBossOver, this.transform,
                flagsOtherDefeatedLoop, Vector3.zero, true);
            VfxHelper.SetSortProxy(vfxObject_TheKeepAngryUntilBossOver, 10, CharacterSprite.gameObject, 10);
        }

        public void _TurnOffVFX_OtherDefeated()
        {
            if (vfxObject_OtherDefeatedLoop != null)
            {
                vfxObject_OtherDefeatedLoop.StopEmitting();
            }
        }

        /// <summary>
        /// This should be triggered when All players are down
        /// </summary>
        public void _TurnOffAngerlyWhenAllDefeated()
        {
            if (vfxObject_TheKeepAngryUntilBossOver != null)
            {
                vfxObject_TheKeepAngryUntilBossOver.StopEmitting();
            }
        }

        /// <summary>
        /// Returns the override hit spark once the anger effect has been started; stopping it does
        /// not clear the reference, so the override stays in use afterward.
        /// </summary>
        public override GameObject GetVFX_HitSpeckAtVictim_Override()
        {
            // if we found the vfx
            if (vfxObject_TheKeepAngryUntilBossOver != null)
            {
                return _vfx_HitspakOverride;
            }

            return null;
        }

        #endregion

        #region Angel Defeated

        public void TurnOnLightBeam()
        {
            var flagsOtherDefeatedLoop = VfxManager.Flags.None;
            flagsOtherDefeatedLoop |= VfxManager.Flags.NoAutoKill;
            flagsOtherDefeatedLoop |= VfxManager.Flags.InheritParentPosition;
            flagsOtherDefeatedLoop |= VfxManager.Flags.InheritParentRotation;

            if (_vfx_AngelLightBeamConstance != null)
            {
                vfxObject_AngelLightBeamConstance = VfxManager.Get.Play(_vfx_AngelLightBeamConstance, this.transform,
                flagsOtherDefeatedLoop, Vector3.zero, true);
                // The beam is sorted behind the character sprite, so it shows behind the body.
                VfxHelper.SetSortProxy(vfxObject_AngelLightBeamConstance, -10, CharacterSprite.gameObject, -30);
            }
        }

        // Slower turn off, as it is constance
        public void TurnOffLightBeam()
        {
            // if we found the vfx
            if (vfxObject_AngelLightBeamConstance != null)
            {
                vfxObject_AngelLightBeamConstance.StopEmitting();
            }
        }

        public void PlayVFXAngelEnterBody()
        {
            if (_vfx_AngelEnterBody != null)
            {
                // Unlike the loops above, this effect is played without NoAutoKill.
                var flagsOtherDefeatedLoop = VfxManager.Flags.None;
                flagsOtherDefeatedLoop |= VfxManager.Flags.InheritParentPosition;
                flagsOtherDefeatedLoop |= VfxManager.Flags.InheritParentRotation;

                var vfx =  VfxManager.Get.Play(_vfx_AngelEnterBody, this.transform,
                flagsOtherDefeatedLoop, Vector3.zero, true);
                VfxHelper.SetSortProxy(vfx, 10, CharacterSprite.gameObject, -10);
            }
        }

        #endregion

        #region Dizzy

        public void PlayDizzySfx()
        {
            // An empty event reference plays no sound; a set one plays once at the world origin.
            if (!string.IsNullOrEmpty(_dizzy_sfx))
            {
                RCGAudio.instance.PlayOneShot(_dizzy_sfx, Vector3.zero);
            }
        }

        #endregion
    }
}
