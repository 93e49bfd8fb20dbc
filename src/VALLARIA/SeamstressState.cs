/*
 * Holds the finite-state machine states for the Seamstress boss; each state reaches the entity
 * through Owner and moves on by calling the entity's Fsm. Most states play an entry animation,
 * wait for it to finish in OnFixedUpdate and then hand over to the next state. Ground hits go
 * through GetHit, Blownback or Knockdown into Lie, then Getup, and finally StandingDazed or the
 * boss defeat states. An in-air knockdown goes from HitInAirToFall through Falling, Landing and
 * Getup into StandingDazed, unless her stamina is gone at landing, in which case Lie leads to
 * defeat. Stamina decides between recovery and defeat in Lie, Getup and Falling.
 */
namespace VALLARIA
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public abstract class SeamstressState : IState
    {
        public MonoBehaviour Owner { get; set; }
        /// <summary>
        /// A null result here means the owner is not a SeamstressEnitity, and every state member
        /// that uses it would then throw.
        /// </summary>
        protected SeamstressEnitity SeamstressEnitity => this.Owner as SeamstressEnitity;

        protected virtual string EnterAnim => string.Empty;

        /// <summary>
        /// When EnterAnim is empty nothing happens, including the gravity reset, so states with no
        /// entry animation keep whatever physics settings they entered with.
        /// </summary>
        public virtual void OnEnter()
        {
            if( this.EnterAnim == string.Empty )
            {
                return;
            }

            this.SeamstressEnitity.PlayAnimation( this.EnterAnim );
            this.SeamstressEnitity.EntityPhysics.ApplyGravity = true;
        }
        public virtual void OnUpdate() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnExit() { }

        /// <summary>
        /// The default priority of -1 is lower than the 10 used by the entity's hit reactions.
        /// </summary>
        protected void ChangeState<T>( int priority = -1 ) where T : IState, new()
        {
            this.SeamstressEnitity.Fsm.ChangeState<T>( priority );
        }

        /// <summary>
        /// Does nothing while she is airborne, so callers that run every physics step keep retrying
        /// until she lands.
        /// </summary>
        protected void SetOnGroundNextState()
        {
            if(!this.SeamstressEnitity.IsGrounded)
            {
                return;
            }

            this.ChangeState<SeamstressStandingDazed>();
        }
    }

    public class SeamstressIdle : SeamstressState
    {
        protected override string EnterAnim
        {
            get => "idle";
        }

        public override void OnUpdate()
        {
        }

    }

    public class SeamstressGetHit : SeamstressState
    {
        private ReactionType _reactionType;
        private ReactionDescription _reactionDescription;

        public override void OnEnter()
        {
            // The reaction type is read once on entry and cached, because OnFixedUpdate uses it
            // later to choose between lying down and recovering.
            this._reactionType = this.SeamstressEnitity.VictimReaction.GetReactionType();

            Debug.LogFormat("ReactionType = {0}", this._reactionType);

            this._reactionDescription = this.SeamstressEnitity.GetReactionDescription( this._reactionType );

            this.SeamstressEnitity.PlayAnimation( this._reactionDescription.Animation.name );

            // She turns to face the attacker only when the reaction requires it.
            if( this.SeamstressEnitity.VictimReaction.ForcedFacing() )
            {
                this.SeamstressEnitity.VictimReaction.FaceAttacker( this.SeamstressEnitity.VictimReaction.FlippedForcedFacing() );
            }

            // The impulse is skipped when she is meant to move with the attacker.
            if (!this.SeamstressEnitity.VictimReaction.ShouldMoveWithAttacker())
            {
                this.SeamstressEnitity.VictimReaction.ApplyImpulse();
            }
        }

        public override void OnFixedUpdate()
        {
            if( !this.SeamstressEnitity.IsAnimFinished() )
            {
                return;
            }

            // A slam sends her straight to the ground state; any other reaction waits for a
            // landing before she recovers.
            if(this._reactionType == ReactionType.Slammed)
            {
                this.ChangeState<SeamstressLie>();
            }
            else
            {
                this.SetOnGroundNextState();
            }
        }
    }

    public class SeamstressGetHit_InAir : SeamstressGetHit
    {
        private ReactionType _reactionType;
        private ReactionDescription _reactionDescription;

        public override void OnEnter()
        {
            this._reactionType = this.SeamstressEnitity.VictimReaction.GetReactionType();
            // Only Normal, Medium and Heavy have in-air animations here; any other type, for
            // example Slammed, is played as Heavy.
            switch (this._reactionType)
            {
                case ReactionType.Normal:
                case ReactionType.Medium:
                case ReactionType.Heavy:
                    break;

                default:
                    this._reactionType = ReactionType.Heavy;
                    break;
            }

            Debug.LogFormat("ReactionType = {0}", this._reactionType);

            this._reactionDescription = this.SeamstressEnitity.GetReactionDescription(this._reactionType);

            this.SeamstressEnitity.PlayAnimation(this._reactionDescription.Animation.name);
         
            // Unlike the ground hit, she always faces the attacker and always takes the impulse.
            this.SeamstressEnitity.VictimReaction.FaceAttacker(this.SeamstressEnitity.VictimReaction.FlippedForcedFacing());

            this.SeamstressEnitity.VictimReaction.ApplyImpulse();
        }

        public override void OnFixedUpdate()
        {
            if (!this.SeamstressEnitity.IsAnimFinished())
            {
                return;
            }

            // After an in-air flinch she goes straight back to Idle without landing.
            this.ChangeState<SeamstressIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();

            // Every exit, including being interrupted, tells the controller the hit reaction is
            // over.
            this.SeamstressEnitity.FinishHitReaction();
        }
    }

    public class SeamstressGetHit_Air_DuringBulletHell : SeamstressGetHit
    {
        protected override string EnterAnim
        {
            get => "SeamstressGetHit_InAir";
        }

        public override void OnEnter()
        {
            // Stops projectile firing and the shadow trail, then turns her toward the attacker.
            this.SeamstressEnitity.GetHitStart_Functions();

            this.SeamstressEnitity.VictimReaction.FaceAttacker(this.SeamstressEnitity.VictimReaction.FlippedForcedFacing());
        }

        public override void OnFixedUpdate()
        {
            if (!this.SeamstressEnitity.IsAnimFinished())
            {
                return;
            }
        }
    }

    public class SeamstressBlownback : SeamstressGetHit
    {
        public override void OnFixedUpdate()
        {
            // She is only knocked flat once her horizontal speed drops to 0.1 or less, for example
            // when a wall stops her.
            if( Mathf.Abs( this.SeamstressEnitity.EntityPhysics.Velocity.x ) <= 0.1f )
            {
                // This is here, for Seamstresses momentum against the wall..
                this.ChangeState<SeamstressLie>();
            }
        }
    }

    public class SeamstressKnockdown : SeamstressGetHit
    {
        private float _oldGravityScale;

        public override void OnEnter()
        {
            base.OnEnter();

            // The original scale is saved so the fall can be sped up relative to it later.
            this._oldGravityScale = this.SeamstressEnitity.EntityPhysics.GravityScale;
            this.SeamstressEnitity.EntityPhysics.GravityScale = this.SeamstressEnitity.VictimReaction.GravityScale();
        }

        public override void OnFixedUpdate()
        {
            // Nothing changes while she is still rising.
            if( this.SeamstressEnitity.EntityPhysics.Velocity.y > 0)
            {
                return;
            }

            // Once falling, the scale is set to twice the original, for example from 1 to 2, so
            // she drops faster than she rose.
            if ( !this.SeamstressEnitity.IsGrounded && Math.Abs( this.SeamstressEnitity.EntityPhysics.GravityScale - this._oldGravityScale ) > float.Epsilon )
            {
                this.SeamstressEnitity.EntityPhysics.GravityScale = this._oldGravityScale * 2;
            }
            else if( this.SeamstressEnitity.IsGrounded )
            {
                if(this.SeamstressEnitity.EntityPhysics.Velocity.y <= 0)
                {
                    this.ChangeState<SeamstressLie>();
                }
            }
        }
    }

    public class SeamstressLie : SeamstressState
    {
        private float _lieTimer;

        protected override string EnterAnim => "gethitfloating_landing";

        public override void OnEnter()
        {
            base.OnEnter();

            // A defeated Seamstress lies for 1.5 seconds, otherwise for 1.0 second.
            if( this.SeamstressEnitity.Stamina <= 0 )
            {
                this._lieTimer = 1.5f;
            }
            else
            {
                this._lieTimer = 1.0f;
            }
        }

        public override void OnFixedUpdate()
        {
            // Counts fixed steps; with a 0.02 s step, 1.0 second lasts 50 steps.
            this._lieTimer -= Time.fixedDeltaTime;

            if( this._lieTimer <= 0 )
            {
                this.ChangeState<SeamstressGetup>();
            }
        }
    }

    public class SeamstressGetup : SeamstressState
    {
        protected override string EnterAnim => "gethitfloating_getup";

        public override void OnFixedUpdate()
        {
            if( !this.SeamstressEnitity.IsAnimFinished() )
            {
                return;
            }

            // This is the point where the ground path splits between recovery and the boss defeat.
            if( this.SeamstressEnitity.Stamina > 0 )
            {
                this.ChangeState<SeamstressStandingDazed>();
            }
            else
            {
                this.ChangeState<SeamstressBoss_DefeatStart>();
            }
        }
    }

    public class SeamstressDefeat_start : SeamstressState
    {
        protected override string EnterAnim => "defeat_start";

        public override void OnEnter()
        {
            base.OnEnter();

            // The hurt boxes go off as the defeat begins, so she can no longer be hit.
            this.SeamstressEnitity.TurnOffHurtBox();
        }

        public override void OnFixedUpdate()
        {
            if( !this.SeamstressEnitity.IsAnimFinished() )
            {
                return;
            }

            this.ChangeState<SeamstressDefeat_loop>();
        }
    }

    public class SeamstressDefeat_loop : SeamstressState
    {
        /// <summary>
        /// Final state with no exit; it only plays its looping animation.
        /// </summary>
        protected override string EnterAnim => "defeat_loop";
    }

    public class SeamstressStandingDazed : SeamstressState
    {
        private SeamstressController mSeamstressController;
        private bool bDoAttack;

        protected override string EnterAnim => "standingdazed";

        public override void OnEnter()
        {
            base.OnEnter();
            // Reset on every entry, so each dazed spell can start one attack.
            this.bDoAttack = false;
            mSeamstressController = this.SeamstressEnitity.GetComponent<SeamstressController>();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // The needle cyclone starts on the first update after her stun ends, and only once per
            // entry.
            if (!this.bDoAttack && !mSeamstressController.bStunned)
            {
                mSeamstressController.DoNeedleCycloneAttack();
                this.bDoAttack = true;
            }
        }
    }

    public class SeamstressFall : SeamstressState
    {
        protected override string EnterAnim => "MisakoFall";

        public override void OnEnter()
        {
            base.OnEnter();

            // Any upward speed is cleared so she starts falling at once; downward speed is kept.
            if ( this.SeamstressEnitity.EntityPhysics.Velocity.y > 0)
            {
                this.SeamstressEnitity.EntityPhysics.SetVelocityY( 0 );
            }
        }

        public override void OnUpdate()
        {
        }
    }

    public class SeamstressAttack : SeamstressState
    {
        public override void OnEnter()
        {
            // The animation comes from the current move instead of EnterAnim, so the gravity reset
            // is done here directly.
            this.SeamstressEnitity.PlayAnimation( this.SeamstressEnitity.CurrentMove.MoveName );

            this.SeamstressEnitity.EntityPhysics.ApplyGravity = true;
        }

        public override void OnUpdate()
        {
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if( !this.SeamstressEnitity.IsAnimFinished() )
            {
                return;
            }

            // After the attack she goes to StandingDazed once she is on the ground.
            SetOnGroundNextState();
        }
    }

    

    public class SeamstressBoss_DefeatStart : SeamstressState
    {
        protected override string EnterAnim => "SeamstressDefeatStart";

        public override void OnEnter()
        {
            base.OnEnter();

            // Disable other enemies...
            List<CombatEntity> _TempCombatEntityList = CombatEnitityMainManager.GetInstance(true).GetListOfCombatEntity(TeamType.Enemy);
            for (int CombatEntityCount = 0; CombatEntityCount < _TempCombatEntityList.Count; CombatEntityCount++)
            {
                EnemyEnitity _EnemyEnitity = _TempCombatEntityList[CombatEntityCount] as EnemyEnitity;
                if (_EnemyEnitity != null)
                {
                    _EnemyEnitity.SetAIChangeState(false);
                }
            }

            // Ensure that the players can't get hit
            List<CombatEntity> _TempCombatEntityList2 = CombatEnitityMainManager.GetInstance(true).GetListOfPlayers(false);
            for (int CombatEntityCount = 0; CombatEntityCount < _TempCombatEntityList2.Count; CombatEntityCount++)
            {
                // Every player is made immune to hits for the rest of the defeat.
                _TempCombatEntityList2[CombatEntityCount]._CanNotGetHit = true;
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if (!this.SeamstressEnitity.IsAnimFinished())
            {
                return;
            }

            this.ChangeState<SeamstressBoss_DefeatLoop>();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class SeamstressBoss_DefeatLoop : SeamstressState
    {
        private bool bPlayPortrat;
        private float fTimeUntilPlayPortrait = 3.0f;

        protected override string EnterAnim => "SeamstressDefeatLoop";

        public override void OnEnter()
        {
            base.OnEnter();

            if(this.Owner is BossBaseEntity)
            {
                // A boss owner supplies its own delay; otherwise the 3-second default is kept.
                this.fTimeUntilPlayPortrait = ((BossBaseEntity)this.Owner)._TimeDuringDefeatLoopToPlayExitOutro;
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (!this.bPlayPortrat)
            {
                // Uses scaled time, so slow motion stretches this delay in real seconds.
                this.fTimeUntilPlayPortrait -= Time.deltaTime;

                if(this.fTimeUntilPlayPortrait <= 0)
                {
                    // The flag makes the portraits fire once, even though the update keeps
                    // running.
                    this.bPlayPortrat = true;

                    Singleton<UI_BossFightAnnouncer>.instance.ForcePortraits();
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class SeamstressGetHit_HitInAirToFall : SeamstressState
    {
        protected override string EnterAnim => "gethitfloating_base";

        public override void OnEnter()
        {
            base.OnEnter();

            // This flag turns off the entity's in-air hit path, so later hits go through the
            // ground reactions.
            this.SeamstressEnitity.seamstressController._InDamageGroundPhase = true;

            this.SeamstressEnitity.seamstressController.GoingIntoGetHitBeforeFalling();

            this.SeamstressEnitity.EntityPhysics.Gravity = new Vector3(0f, -9.8f, 0f);
            // With zero gravity scale and zeroed velocity she hangs in place while the hit
            // animation plays.
            this.SeamstressEnitity.EntityPhysics.GravityScale = 0f;
            this.SeamstressEnitity.EntityPhysics.Velocity = Vector3.zero;

            // She cannot be hurt from here on; the controller is told the reflected-projectile hit
            // has finished.
            this.SeamstressEnitity.seamstressController.SetCanBeHurt(false);

            this.SeamstressEnitity.seamstressController.m_AI_FireReflector_finish_Hit = true;
        }

        public override void OnFixedUpdate()
        {
            if (!this.SeamstressEnitity.IsAnimFinished())
            {
                return;
            }

            this.ChangeState<SeamstressGetHit_HitInAirToFall_Falling>();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class SeamstressGetHit_HitInAirToFall_Falling : SeamstressState
    {
        protected override string EnterAnim => "gethit_falling";

        public override void OnEnter()
        {
            base.OnEnter();

            this.SeamstressEnitity.seamstressController.GoingIntoFallingState();

            this.SeamstressEnitity.EntityPhysics.Gravity = new Vector3(0f, -9.8f, 0f);
            this.SeamstressEnitity.EntityPhysics.ApplyGravity = true;
            // Gravity is restored at scale 1 so she drops from where she was held.
            this.SeamstressEnitity.EntityPhysics.GravityScale = 1f;
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // Safety hacks..
            if (this.SeamstressEnitity.EntityPhysics.Gravity.y >= 0)
            {
                this.SeamstressEnitity.EntityPhysics.Gravity = new Vector3(0f, -9.8f, 0f);
            }
            if(!this.SeamstressEnitity.EntityPhysics.ApplyGravity)
            {
                this.SeamstressEnitity.EntityPhysics.ApplyGravity = true;
            }

            if( this.SeamstressEnitity.EntityPhysics.GravityScale <= 0 )
            {
                this.SeamstressEnitity.EntityPhysics.GravityScale = 1f;
            }


            if (this.SeamstressEnitity.IsGrounded)
            {
                // A landing with no stamina goes to Lie, which leads through Getup into defeat;
                // otherwise she plays the landing animation and recovers.
                if ( this.SeamstressEnitity.Stamina <= 0 )
                {
                    this.ChangeState<SeamstressLie>();
                }
                else
                {
                    this.ChangeState<SeamstressGetHit_HitInAirToFall_Landing>();
                }
            }
        }
    }

    public class SeamstressGetHit_HitInAirToFall_Landing : SeamstressState
    {
        protected override string EnterAnim => "gethitfloating_landing";

        public override void OnFixedUpdate()
        {
            if (!this.SeamstressEnitity.IsAnimFinished())
            {
                return;
            }

            this.ChangeState<SeamstressGetHit_HitInAirToFall_Getup>();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class SeamstressGetHit_HitInAirToFall_Getup : SeamstressState
    {
        protected override string EnterAnim => "gethitfloating_getup";

        public override void OnEnter()
        {
            base.OnEnter();

            // The controller enters its ground-stun mode as she starts getting up, before she
            // reaches StandingDazed.
            this.SeamstressEnitity.seamstressController.StartCurrentlyInGroundStundMode();
        }

        public override void OnFixedUpdate()
        {
            if (!this.SeamstressEnitity.IsAnimFinished())
            {
                return;
            }

            this.ChangeState<SeamstressStandingDazed>();
        }
    }

}
