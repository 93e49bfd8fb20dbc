/*
 * Runs the Seamstress boss entity: it sets up her input and controller, routes every hit reaction
 * either to an in-air handler or to a ground reaction state, and stages her death. While the
 * controller is not in its damage-ground phase, each hit is treated as an in-air hit, and enough
 * stamina lost since the last fall knocks her out of the air. Death slows time, waits for her fall
 * and lie-down states to finish, restores time and then raises a configured event. It also owns
 * two lazily created shadow-trail effects, one per facing, which are paused rather than destroyed
 * and are only killed when the entity is destroyed.
 */
namespace VALLARIA
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using NaughtyAttributes;
    using quaveLia;

    /// <summary>
    /// Stamina is used as her health throughout: fall thresholds, knockdown checks and defeat all
    /// read it.
    /// </summary>
    public class SeamstressEnitity : BossBaseEntity
    {
        /// <summary>
        /// TurnOffHurtBox disables both colliders at once, so neither can take hits once death or
        /// defeat begins.
        /// </summary>
        [BoxGroup("Seamstress Objects")]
        [SerializeField] private Collider m_hurtBox;
        [SerializeField] private Collider m_hurtBox_WhenUnattackable;
        [BoxGroup("Seamstress Objects")]
        [SerializeField] private GameObject m_Prefab_VFX_Shadow_Trail;
        [BoxGroup("Seamstress Objects")]
        [SerializeField] private GameObject m_Prefab_VFX_Shadow_Trail_FaceLeft;
        public SeamstressController seamstressController;
        /// <summary>
        /// Trail handles start null and are created on first use by SetShadowTrail; a non-null
        /// handle means the effect already exists and only needs unpausing.
        /// </summary>
        private VfxObject mVFX_ShadowTrail;
        private VfxObject mVFX_ShadowTrail_FaceLeft;
        [SerializeField] DoorData _doorData_WhenDefeated;
        [BoxGroup("Seamstress Objects")]
        [SerializeField] private GameObject m_GameObject_OpenAfterDefeated;
        [BoxGroup("Seamstress Objects")]
        [SerializeField] protected RCG_Event mRCG_EventToCallWhenDead;

        public bool _ChangingPhase;
        public bool _LastHitwasStillInAir { get; set; }
        /// <summary>
        /// Starts true and makes CanGetHit refuse every hit until it is set to false.
        /// </summary>
        public bool _StartOfFight_CanNotBeHit = true;

        [BoxGroup("SeamstressEntity_HitInAir 2-8-19")]
        [SerializeField] private int _HP_LeftUntilFall_Inital = 30;
        /// <summary>
        /// Baseline for the fall threshold; the 999 default is overwritten in Start with the
        /// current stamina.
        /// </summary>
        public int _HP_LastFall = 999;

        protected override void Awake()
        {
            base.Awake();
            this.CombatInput = GetComponent<SeamstressInput>();

            // Basically, if she's on the ground, then shouldn't attempt to block..
            // If I do block for some reason, then she gets stuck in a weird animation
            this._DoNotAttemptToBlock = true;
            seamstressController = GetComponent<SeamstressController>();
        }

        protected override void Start()
        {
            base.Start();

            // Runs after base.Start, which is where stamina is expected to be set up, so the first
            // fall is counted from her starting stamina.
            _HP_LastFall = Stamina;

            this.ChangeState<SeamstressIdle>();
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // Movement is advanced once per physics step, after the base update has run.
            this.Move();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The trails were played with NoAutoKill, so they must be killed here or they would
            // outlive the boss.
            if (mVFX_ShadowTrail != null)
            {
                VfxManager.Get.KillVfxObject(mVFX_ShadowTrail);
            }
            if (mVFX_ShadowTrail_FaceLeft != null)
            {
                VfxManager.Get.KillVfxObject(mVFX_ShadowTrail_FaceLeft);
            }
        }


        protected override void ChangeToAttackState()
        {
            this.ChangeState<SeamstressAttack>();
        }

        public override bool ValidateHit(Collider attackCollider, Collider defenseCollider, IAttacking attacker, IDamageable damagerable)
        {
            return base.ValidateHit(attackCollider, defenseCollider, attacker, damagerable);
        }

        public override void ReactGetHit()
        {
            CheckForHealthChange();
            this.seamstressController.HitStart();

            Debug.Log("Seamstress ReactGetHit()");

            // When the in-air handler returns true it has already picked the state, so the ground
            // reaction below is skipped; priority 10 lets the hit state take over from
            // lower-priority states.
            if (DoReactionWhenShesInAir()) { } else {
                this.ChangeState<SeamstressGetHit>(10);
            }
        }

        public override void ReactKnockdown()
        {
            CheckForHealthChange();
            this.seamstressController.HitStart();

            Debug.Log("Seamstress ReactKnockdown()");

            if (DoReactionWhenShesInAir()) { } else {
                this.ChangeState<SeamstressKnockdown>(10);
            }
        }

        public override void ReactBlownback()
        {
            CheckForHealthChange();
            this.seamstressController.HitStart();

            if (DoReactionWhenShesInAir()) { } else
            {
                Debug.Log("Seamstress ReactBlownback()");
                this.ChangeState<SeamstressBlownback>(10);
            }
        }

        /// <summary>
        /// Ground and held hits only record the health change and notify the controller; they never
        /// change state.
        /// </summary>
        public override void ReactGroundhit()
        {
            CheckForHealthChange();
            this.seamstressController.HitStart();
        }

        public override void ReactHeldhit()
        {
            CheckForHealthChange();
            this.seamstressController.HitStart();
        }

        bool DoReactionWhenShesInAir()
        {
            this.seamstressController.HitStart();
            this.seamstressController.HitStart_StopCorutine();

            // The in-air path applies only before the damage-ground phase; once
            // SeamstressGetHit_HitInAirToFall sets that flag, this returns false and callers fall
            // back to ground reactions.
            if (!this.seamstressController._InDamageGroundPhase)
            {
                bool wasKnockedDown = false;
                // Example: baseline 200 and current stamina 165 give 35 lost, which meets the
                // default threshold of 30, so she is knocked down unless _CanNotGetHit is set.
                int HP_LostSince_LastFall = _HP_LastFall - Stamina;

                if (HP_LostSince_LastFall >= _HP_LeftUntilFall_Inital && !this._CanNotGetHit)
                {
                    wasKnockedDown = true;
                }

                // Reaching zero stamina always forces the knockdown path, even while _CanNotGetHit
                // is set.
                if (Stamina <= 0)
                {
                    wasKnockedDown = true;
                }

                // Runs for both outcomes, so projectile firing and the shadow trail stop on every
                // in-air hit.
                GetHitStart_Functions();

                if (!wasKnockedDown)
                {
                    this.ChangeState<SeamstressGetHit_InAir>(10);
                }
                else
                {
                    // The knockdown itself is handed to the controller instead of entering a state
                    // here.
                    this.seamstressController.HitByBulletReflect_OnCall();
                }

                // DeathEvent reads this flag to decide whether it still needs a ground knockdown.
                _LastHitwasStillInAir = true;
                return true; // if we've already done it..
            }

            _LastHitwasStillInAir = false;

            return false;
        }

        public override void DamageEvent( DamageInfo damageInfo )
        {
            base.DamageEvent( damageInfo );
        }

        public override void DeathEvent( DamageInfo damageInfo )
        {
            // Set before base.DeathEvent so the base logic sees the longer lie-down time.
            _LieDownTime = 60;

            base.DeathEvent( damageInfo );
            CheckForHealthChange();

            if (m_Prefab_VFX_DeathHit != null)
            {
                VfxManager.Get.PlayInWorld(m_Prefab_VFX_DeathHit, VfxManager.Flags.None, LastHitPosition.Get(), true, CollisionShape);
            }

            // Player controls stay off for the rest of the death sequence; nothing in this class
            // turns them back on.
            CombatEnitityMainManager.GetInstance(true).EnableControlsOnAllPlayers(false);

            // An in-air death has already chosen its fall reaction, so only a grounded death is
            // forced into a knockdown here.
            if (!_LastHitwasStillInAir)
            {
                ReactKnockdown();
            }

            TurnOffHurtBox();

            // The coroutine runs on this component, so the event at its end is raised only if the
            // object is still active.
            StartCoroutine(this.CoDeathBlow());
        }

        IEnumerator CoDeathBlow()
        {
            const float kStopDurationSec = 1.0f;

            // Slows the game to one third speed for the death blow.
            Time.timeScale = 0.3333f;

            yield return null;

            // WaitForSeconds uses scaled time, so at a scale of 0.3333 this one-second wait takes
            // about three real seconds.
            yield return new WaitForSeconds( kStopDurationSec );

            // Holds the slow motion until she has finished falling, landing, being knocked down
            // and lying down.
            while ( this.Fsm.IsCurrentState<SeamstressGetHit_HitInAirToFall>() || this.Fsm.IsCurrentState<SeamstressGetHit_HitInAirToFall_Landing>() || this.Fsm.IsCurrentState<SeamstressKnockdown>() || this.Fsm.IsCurrentState<SeamstressLie>() )
            {
                yield return null;
            }

            Time.timeScale = 1;

            // Time is back to normal here, so this waits about five real seconds before the death
            // event is raised.
            yield return new WaitForSeconds( 5 );

            EventManager.instance.CallEvent( mRCG_EventToCallWhenDead );
        }

        public void SetShadowTrail(bool bEnable, float fDirection = 0)
        {
            if (bEnable)
            {
                // A positive direction uses the right-facing trail; zero or negative uses the
                // left-facing one.
                if (fDirection > 0)
                {
                    if (mVFX_ShadowTrail == null)
                    {
                        // NoAutoKill keeps the effect alive when it is paused or stops emitting,
                        // so it can be reused through UnpauseVfx.
                        mVFX_ShadowTrail = VfxManager.Get.Play(m_Prefab_VFX_Shadow_Trail, transform, VfxManager.Flags.NoAutoKill | VfxManager.Flags.InheritParentPosition);

                        GameObject obj = null;

                        if (CharacterSprite != null)
                        {
                            obj = CharacterSprite.gameObject;
                        }

                        // With no sprite, a null proxy object is passed and only the -5 offset
                        // applies.
                        mVFX_ShadowTrail.SetSortProxy(int.MinValue, obj, -5);
                    }
                    else
                    {
                        mVFX_ShadowTrail.UnpauseVfx();
                    }
                }
                else
                {
                    if (mVFX_ShadowTrail_FaceLeft == null)
                    {
                        mVFX_ShadowTrail_FaceLeft = VfxManager.Get.Play(m_Prefab_VFX_Shadow_Trail_FaceLeft, transform, VfxManager.Flags.NoAutoKill | VfxManager.Flags.InheritParentPosition);

                        GameObject obj = null;

                        if(CharacterSprite != null)
                        {
                            obj = CharacterSprite.gameObject;
                        }

                        mVFX_ShadowTrail_FaceLeft.SetSortProxy(int.MinValue, obj, -5);
                    }
                    else
                    {
                        mVFX_ShadowTrail_FaceLeft.UnpauseVfx();
                    }
                }
            }
            else
            {
                // Disabling stops emission on both trails regardless of direction, but keeps them
                // for later reuse.
                if (mVFX_ShadowTrail != null)
                {
                    mVFX_ShadowTrail.StopEmitting();
                }

                if (mVFX_ShadowTrail_FaceLeft != null)
                {
                    mVFX_ShadowTrail_FaceLeft.StopEmitting();
                }
            }
        }

        public void GetHitStart_Functions()
        {
            // Stops the controller's projectile coroutine so no more bullets are fired while she
            // reacts to a hit.
            BulletHellController _BulletHellCntrl = this.seamstressController.GetBulletHellController();
            _BulletHellCntrl.StopCorutine_FireProjectile();

            this.seamstressController.HitStart();

            this.SetShadowTrail(false, 0);
        }

        protected override void HealthBelowChange()
        {
            base.HealthBelowChange();

            // Seamstress..
            this._CanNotGetHit = true;

            // Stop the bullet hell stuff..
            this.seamstressController = GetComponent<SeamstressController>();
            // The controller is fetched again before use, then its ground stun is reset for the
            // phase change.
            this.seamstressController.SetGroundStundToZero();

            this._ChangingPhase = true;
        }

        public void FinishHitReaction()
        {
            this.seamstressController.HitFinish();
        }

        public void TurnOffHurtBox()
        {
            m_hurtBox.enabled = false;
            m_hurtBox_WhenUnattackable.enabled = false;
        }

        public override bool CanGetHit()
        {
            // This check comes first, so while the flag is set the base rules are never consulted.
            if (this._StartOfFight_CanNotBeHit)
            {
                return false;
            }

            return base.CanGetHit();
        }
    }
}
