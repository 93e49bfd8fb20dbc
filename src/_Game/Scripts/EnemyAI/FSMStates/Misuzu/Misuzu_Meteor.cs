/*
 * Runs the meteor attack as a chain of states that each poll in OnUpdate or OnFixedUpdate and call
 * ChangeState to hand over: a jump wind-up, a rise to a fixed height, a glide toward a predicted
 * player position, a fall, a landing, then a hit or miss branch. Progress is shared through the
 * entity: mbMeteorAttack is raised when the attack starts and lowered when the hit state or the
 * miss-end state exits, and mMetor_AttackAttemps counts misses before the dizzy branch. The three
 * reaction states handle being struck mid-attack and feed back into the landing or missed branch.
 */
using System;
using UnityEngine;

namespace VALLARIA
{
    public class Misuzu_Meteor_JumpUpStart : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuMeteorJumpUpStart"; } }

        #region State

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.antiInfinite.Reset();

            MisuzuController _oOwner = Enemy.GetComponent<MisuzuController>();

            // Raised here; among these states it is cleared only in the OnExit of
            // Misuzu_Meteor_Landing_Hit or Misuzu_Meteor_Landing_Missed_End.
            Enemy.mbMeteorAttack = true;

            Enemy.PlaySpecialMoveVO(MisuzuEntity.VO_meteor.jump_up);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (Enemy.IsAnimFinished())
            {
                // The rise starts only once the wind-up animation has fully played.
                this.ChangeState<Misuzu_Meteor_JumpUpLoop>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        #endregion
    }

    public class Misuzu_Meteor_JumpUpLoop : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuMeteorJumpUpLoop"; } }

        #region Move up
        MisuzuController mMisuzuController;

        float fJumpSpeed;
        Rigidbody mRigidbody_Enemy;

        Vector3 fStartY;
        Vector3 fEndY;
        Vector3 fCurrent;
        float fCurrentPercentage;
        float fSpeedPerpercentage;
        #endregion

        #region State

        public override void OnEnter()
        {
            base.OnEnter();

            mMisuzuController = Enemy.GetComponent<MisuzuController>();

            // Get variables
            fJumpSpeed = Mathf.Abs(Enemy.mfMeteor_JumpSpeed);
            Vector3 vecMoveSpeedTemp = new Vector3(0f, fJumpSpeed, 0f);
            mRigidbody_Enemy = Enemy.GetComponent<Rigidbody>();

            // Start moving
            fCurrent = fEndY = fStartY = Enemy.transform.position;
            // All three vectors start at the current position and only the end height changes, so
            // the rise goes straight up to world y 10.64 and keeps x and z.
            fEndY.y = 10.64f;

            fCurrentPercentage = 0f;
            // Progress is a 0 to 1 fraction, so speed divided by the end height gives fraction per
            // second: a jump speed of 5.32 gives 0.5 per second, a two-second rise. It divides by
            // the end height, not the distance left to climb, so starting higher keeps the same
            // duration and covers fewer units per second.
            fSpeedPerpercentage = Enemy.mfMeteor_JumpSpeed / fEndY.y;
            // A zero or negative speed would never reach 1, so it falls back to 0.1 per second,
            // which is a ten-second rise.
            if (fSpeedPerpercentage <= 0f)
            {
                fSpeedPerpercentage = 0.1f;
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Progress can pass 1 on the last frame; Vector3.Lerp clamps its fraction, so the
            // position stops exactly at the end.
            fCurrentPercentage += fSpeedPerpercentage * Time.deltaTime;
            fCurrent = Vector3.Lerp(fStartY, fEndY, fCurrentPercentage);

            Enemy.transform.position = fCurrent;

            // The hand-off happens on the frame the end is reached, after the position has already
            // been set there.
            if (fCurrentPercentage >= 1.0f)
            {
                this.ChangeState<Misuzu_Meteor_ChaseInAir>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        #endregion
    }

    public class Misuzu_Meteor_ChaseInAir : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuMeteorJumpUpLoop"; } }

        #region Move To player
        MisuzuController mMisuzuController;
        Rigidbody mRigidbody_Enemy;

        float fJumpTime;
        float fTimeInAir;
        float fMovementSpeed;

        Vector3 vec3_Position_Start;
        Vector3 vec3_Position_End;

        AnimationCurve mAnimationCurve;
        #endregion

        #region State
        public override void OnEnter()
        {
            base.OnEnter();

            mMisuzuController = Enemy.GetComponent<MisuzuController>();

            // Get variables
            fTimeInAir = 0.0f;
            fJumpTime = Enemy.mfMeteor_AirTime;
            mAnimationCurve = Enemy.mAnimationCurve_AirMoving;

            mRigidbody_Enemy = Enemy.GetComponent<Rigidbody>();

            // Start moving
            vec3_Position_Start = Enemy.transform.position;
            vec3_Position_End = Enemy._target.transform.position;

            // A random living player is picked on each entry, so repeated meteors can aim at
            // different players.
            Player player = PlayerManager.Instance.GetRandomAlivePlayer();
            if (player != null)
            {
                // The end point is the player's predicted position, using the entity's X and Z
                // aim-ahead values, and is then clamped into the level bounds.
                vec3_Position_End = CombatEnitityMainManager.GetInstance().PredictPosition(player, Enemy.mfMeteor_AimAhead_X, Enemy.mfMeteor_AimAhead_Z);
                // Clamp with data in level
                vec3_Position_End = Helper_Level.ClampWithLevel(vec3_Position_End, new Vector2(-4.5f, 0), new Vector2(-7.5f, 7.5f), new Vector2(-12.5f, 12.5f));
                // The glide keeps the height reached by the rise, so this move is horizontal and
                // the drop is left to Misuzu_Meteor_Falling.
                vec3_Position_End.y = vec3_Position_Start.y;
            }
            else
            {
                // With nobody alive the glide ends where it began, so Misuzu hovers for the air
                // time and then falls in place.
                vec3_Position_End = vec3_Position_Start;
            }

            // fJumpTime is the glide duration in seconds, so its reciprocal is normalized time per
            // second: an air time of 2 gives 0.5 and reaches 1 after two seconds.
            fMovementSpeed = 1.0f / fJumpTime;
            // Colliders stay off for the whole glide and are switched back on in OnExit.
            Enemy.SetColliders(false);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            fTimeInAir += fMovementSpeed * Time.deltaTime;

            // The curve maps normalized time to the share of the path covered, which shapes the
            // acceleration along the way; Lerp clamps that share to 0 to 1, so curve values
            // outside that range do not overshoot.
            float fNewPosition = mAnimationCurve.Evaluate(fTimeInAir);
            Vector3 vec3_NewPostion = Vector3.Lerp(vec3_Position_Start, vec3_Position_End, fNewPosition);
            Enemy.transform.position = vec3_NewPostion;

            // The check comes after the move, so the last frame places Misuzu at the curve's value
            // for a time at or past 1.
            if (fTimeInAir >= 1.0f)
            {
                this.ChangeState<Misuzu_Meteor_Falling>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            // Colliders are back on before Misuzu_Meteor_Falling starts, and the speed caps are
            // set for whatever follows the glide.
            Enemy.SetColliders(true);
            Enemy.EntityPhysics.MaxSpeedX = 2.0f;
            Enemy.EntityPhysics.MaxSpeedZ = 1.0f;
        }
        #endregion

    }

    public class Misuzu_Meteor_Falling : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuMeteorFallingLoop"; } }

        #region Fall down
        float fFallspeed;
        MisuzuController mMisuzuController;
        Rigidbody mRigidbody_Enemy;
        #endregion

        #region State
        public override void OnEnter()
        {
            base.OnEnter();

            mMisuzuController = Enemy.GetComponent<MisuzuController>();

            // Get variables
            fFallspeed = -Mathf.Abs(Enemy.mfMeteor_FallSpeed);

            mRigidbody_Enemy = Enemy.GetComponent<Rigidbody>();

            Enemy.PlaySpecialMoveVO(MisuzuEntity.VO_meteor.falling);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Move with rigibody
            Vector3 vecWantedPosition = mRigidbody_Enemy.transform.position;
            // fFallspeed was forced negative in OnEnter whatever the sign of the setting, so y
            // only decreases; MovePosition moves the rigidbody through physics instead of writing
            // the transform.
            vecWantedPosition.y += fFallspeed * Time.deltaTime;
            mRigidbody_Enemy.MovePosition(vecWantedPosition);

            // Handle landing
            if (Enemy.mbMeteor_CollideWithFloor || Enemy.transform.position.y <= 0f)
            {
                // Adjust position
                Vector3 vecPosition = Enemy.transform.position;
                // Landing triggers on the floor flag or once y reaches 0; snapping y to 0 removes
                // overshoot from the last step, and zeroing the velocity stops leftover motion.
                vecPosition.y = 0f;
                Enemy.transform.position = vecPosition;
                Enemy.EntityPhysics.Velocity = Vector3.zero;

                // Change state
                this.ChangeState<Misuzu_Meteor_Landing>();
            }

        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy.antiInfinite.Reset();
        }
        #endregion
    }

    public class Misuzu_Meteor_Landing : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuMeteorLanding"; } }

        MisuzuController mMisuzuController;

        #region State
        public override void OnEnter()
        {
            base.OnEnter();

            mMisuzuController = Enemy.GetComponent<MisuzuController>();
            Enemy.antiInfinite.Reset();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (Enemy.IsAnimFinished())
            {
                // The hit flag is read only after the landing animation ends, so it has the whole
                // landing to be set.
                if (Enemy.mbMeteor_HitSomeoneWhileLanding)
                {
                    this.ChangeState<Misuzu_Meteor_Landing_Hit>();
                }
                else
                {
                    // Each miss uses up one attempt. Starting from 3, the first two misses call
                    // ForceMeteorAttack and the third reaches 0 and goes to
                    // Misuzu_Meteor_Landing_Missed; using <= 0 also catches a count that was
                    // already zero or below.
                    Enemy.mMetor_AttackAttemps--;
                    if (Enemy.mMetor_AttackAttemps <= 0)
                    {
                        this.ChangeState<Misuzu_Meteor_Landing_Missed>();
                    }
                    else
                    {
                        Enemy.ForceMeteorAttack();
                    }
                }
            }


        }

        public override void OnExit()
        {
            base.OnExit();
        }
        #endregion

    }

    public class Misuzu_Meteor_Landing_Hit : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuMeteorLandingHit"; } }

        MisuzuController mMisuzuController;

        #region State
        public override void OnEnter()
        {
            base.OnEnter();

            mMisuzuController = Enemy.GetComponent<MisuzuController>();

            Enemy.PlaySpecialMoveVO(MisuzuEntity.VO_meteor.landed_hit);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (Enemy.IsAnimFinished())
            {
                Enemy.EndMeteor(false);
            }

        }

        public override void OnExit()
        {
            base.OnExit();

            // Lowers the attack flag raised in Misuzu_Meteor_JumpUpStart, after OnUpdate has
            // already called EndMeteor.
            Enemy.mbMeteorAttack = false;
        }
        #endregion
    }

    public class Misuzu_Meteor_Landing_Missed : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuMeteorLandingMiss"; } }

        MisuzuController mMisuzuController;

        #region State
        public override void OnEnter()
        {
            base.OnEnter();

            mMisuzuController = Enemy.GetComponent<MisuzuController>();

            Enemy.PlaySpecialMoveVO(MisuzuEntity.VO_meteor.landed_miss);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (Enemy.IsAnimFinished())
            {
                this.ChangeState<Misuzu_Meteor_Landing_Missed_Loop>();
            }

        }

        public override void OnExit()
        {
            base.OnExit();
        }
        #endregion
    }

    public class Misuzu_Meteor_Landing_Missed_Loop : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuMeteorLandingMissLoop"; } }

        bool bExitByTimeOut;

        #region State
        public override void OnEnter()
        {
            base.OnEnter();

            bExitByTimeOut = false;

            Enemy.PlaySpecialMoveVO(MisuzuEntity.VO_meteor.butt_rubb);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // The countdown lives on the entity and this state only decrements it; the dizzy loop
            // lasts until it drops below 0, so a value already negative on entry leaves after one
            // frame.
            Enemy.mfMeteor_MissDizzyTime_Countdown -= Time.deltaTime;
            if (Enemy.mfMeteor_MissDizzyTime_Countdown < 0f)
            {
                bExitByTimeOut = true;
                this.ChangeState<Misuzu_Meteor_Landing_Missed_End>();
            }

        }

        public override void OnExit()
        {
            base.OnExit();
        }
        #endregion
    }

    public class Misuzu_Meteor_Landing_Missed_End : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuMeteorLandingMissEnd"; } }

        #region State
        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (Enemy.IsAnimFinished())
            {
                Enemy.EndMeteor(false);
            }

        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy.mbMeteorAttack = false;
        }
        #endregion
    }

    public class Misuzu_Meteor_Reaction_GetHit : MisuzuState
    {
        #region Member Variables
        ReactionType _reactionType;
        ReactionDescription _reactionDescription;
        float _oldHorizontalDrag;
        #endregion

        #region State

        public override void OnEnter()
        {
            Enemy.antiInfinite.Reset();
            _reactionType = Enemy.VictimReaction.GetReactionType();
            _reactionDescription = Enemy.GetReactionDescription(_reactionType);

            // The animation comes from the reaction description of the incoming hit rather than
            // from EnterAnim.
            string strAnim = _reactionDescription.Animation.name;
            Enemy.PlayAnimation(strAnim);
            if (Enemy.VictimReaction.ForcedFacing())
            {
                Enemy.VictimReaction.FaceAttacker(Enemy.VictimReaction.FlippedForcedFacing());
            }

            // The impulse is applied only when the victim is not meant to move along with the
            // attacker.
            if (!Enemy.VictimReaction.ShouldMoveWithAttacker())
            {
                Enemy.VictimReaction.ApplyImpulse();
            }

            _oldHorizontalDrag = Enemy.EntityPhysics.HorizontalDrag;
            // A reaction drag of -1 means keep the current drag; either way the old value is saved
            // first and restored in OnExit.
            Enemy.EntityPhysics.HorizontalDrag = !Mathf.Approximately(Enemy.VictimReaction.HorizontalDrag(), -1f)
                ? Enemy.VictimReaction.HorizontalDrag()
                : _oldHorizontalDrag;

            // Gravity is switched on so that a hit taken in the air makes Misuzu fall.
            Enemy.EntityPhysics.ApplyGravity = true;

            Enemy.IsGettingHit = true;
            Enemy.PauseOnHit.UnPause();
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished()) { return; }
            // When the hit animation ends, the attack continues in the missed branch, so being
            // struck mid-meteor ends in the dizzy sequence.
            this.ChangeState<Misuzu_Meteor_Landing_Missed>();
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy.EntityPhysics.HorizontalDrag = _oldHorizontalDrag;
            Enemy.IsGettingHit = false;
        }

        #endregion
    }

    public class Misuzu_Meteor_Reaction_Knockdown : Misuzu_Meteor_Reaction_GetHit
    {
        #region Member Variables
        float _oldGravityScale;
        #endregion

        #region State

        public override void OnEnter()
        {
            // The position is snapped to the animation tag before base.OnEnter runs the shared hit
            // setup.
            Enemy.SetToAnimTagPosition();
            base.OnEnter();
            Enemy.EntityPhysics.Gravity = new Vector3(0.0f, -9.8f, 0.0f);
            _oldGravityScale = Enemy.EntityPhysics.GravityScale;
            // The reaction's gravity scale replaces the saved one while Misuzu rises;
            // OnFixedUpdate changes it on the way down and OnExit restores it.
            Enemy.EntityPhysics.GravityScale = Enemy.VictimReaction.GravityScale();
            Enemy.Puppet.Break();
            Enemy.antiInfinite.Reset();
            Enemy.InKnockdown = true;
        }

        public override void OnFixedUpdate()
        {
            if (Enemy.EntityPhysics.Velocity.y <= 0.0f)
            {
                // Once falling and still airborne, a scale that differs from the saved one becomes
                // twice the saved one: with a saved 1 and a reaction 0.5, the fall runs at 2. The
                // check repeats every step but only ever writes that same value, and when the
                // reaction scale equals the saved one nothing changes.
                if (!Enemy.IsGrounded && Math.Abs(Enemy.EntityPhysics.GravityScale - _oldGravityScale) > float.Epsilon)
                {
                    Enemy.EntityPhysics.GravityScale = _oldGravityScale * 2;
                }
                else if (Enemy.IsGrounded)
                {
                    if (Enemy.EntityPhysics.Velocity.y <= 0f)
                    {
                        // Leaves only when grounded and not rising, going to
                        // Misuzu_Meteor_Landing, which then reads the hit flag and the attempt
                        // count; OnExit restores gravity after base OnExit has restored drag.
                        this.ChangeState<Misuzu_Meteor_Landing>();
                    }
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy.EntityPhysics.GravityScale = _oldGravityScale;
            Enemy.InKnockdown = false;
        }

        #endregion
    }

    public class Misuzu_Meteor_Reaction_Blownback : Misuzu_Meteor_Reaction_GetHit
    {

        #region State

        public override void OnEnter()
        {
            // Adds an anti-infinite reset and a puppet break on top of the shared hit setup; drag
            // is restored by the base OnExit.
            base.OnEnter();
            Enemy.antiInfinite.Reset();
            Enemy.Puppet.Break();
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished()) { return; }
            // Like the base state, the end of the animation leads into the missed branch.
            this.ChangeState<Misuzu_Meteor_Landing_Missed>();
        }
        #endregion
    }
}
