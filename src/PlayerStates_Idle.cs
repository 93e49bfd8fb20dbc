/*
 * Player movement states for standing, walking, running, jumping, falling, wall jumping and
 * hitting a wall. Grounded states poll input every frame in a fixed priority order and hand over
 * through ChangeState. Airborne states share JumpFallUpdate to pick a grounded state on landing.
 * Jump and wall jump pass into PlayerFall once vertical velocity reaches zero or below. The wall
 * intros freeze vertical motion until their animation ends in FixedUpdate, and jump, fall and wall
 * jump each enable CanAirAttack on entry and clear it on exit.
 */
using UnityEngine;
using Rewired;

namespace VALLARIA
{
    public class PlayerIdle : PlayerStates
    {
        protected override string EnterAnim { get { return Player.ClassName + "Idle"; } }

        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void OnUpdate()
        {
            // Forced stun overrides all input. The remaining checks run in priority order, with
            // climbing ahead of block and jump.
            if (Player.Stun._ForceStun)
            {
                ChangeState<PlayerGroggy>();
            }
            else
            {
                if (Player.Climb.CanClimb())
                {
                    ChangeState<PlayerClimb>();

                }

                else if (Player.Climb.CanClimbDown())
                {
                    ChangeState<PlayerClimbTopDown>();
                }

                else if (Input.Block)
                {
                    ChangeState<PlayerBlock>();
                }

                else if (Input.Jump)
                {
                    ChangeState<PlayerJump>();
                }

                else if (Player.CanRun())
                {
                    ChangeState<PlayerRun>();
                }

                else if (Input.Dodge)
                {
                    ChangeState<PlayerDodge>();
                }

                else if (Player.CanWalk())
                {
                    ChangeState<PlayerWalk>();
                }
            }

            // Runs every frame, even after a transition was requested above.
            Player.CheckFall();
        }
    }

    public class PlayerWalk : PlayerStates
    {
        float fHealthToAdd;

        protected override string EnterAnim { get { return Player.ClassName + "Walk"; } }

        public override void OnEnter()
        {
            base.OnEnter();
            // Pairs with the base OnExit, which turns ground control off again.
            Player.EnableGroundControl();
            fHealthToAdd = 0.0f;
                   Player.ResetAccessories_RingPop();  
               }

        public override void OnUpdate()
        {
            if (Player.Climb.CanClimb())
            {
                ChangeState<PlayerClimb>();
            }

            else if (Player.Climb.CanClimbDown())
            {
                ChangeState<PlayerClimbTopDown>();
            }

            else if (Input.Block)
            {
                ChangeState<PlayerBlock>();
            }

            else if (Input.Jump)
            {
                ChangeState<PlayerJump>();
            }

            else if (Player.CanRun())
            {
                ChangeState<PlayerRun>();
            }

            else if (Input.Dodge)
            {
                ChangeState<PlayerDodge>();
            }

            else if (!Player.CanWalk())
            {
                Player.ChangeStateWeaponCheckWeapon_Idle();
            }
            
            Player.CheckFall();
        }
    }

    /// <summary>
    /// Reuses every walk transition. On entry it runs the walk setup first, then spawns the dash
    /// effect.
    /// </summary>
    public class PlayerRun : PlayerWalk
    {
        float fHealthToAdd;
        protected override string EnterAnim { get { return Player.ClassName + "Run"; } }

        public override void OnEnter()
        {
            base.OnEnter();
            fHealthToAdd = 0.0f;
            Player.SpawnDashVFX();              
        }

        public override void OnUpdate()
        {
            // Vertical input with no horizontal input drops back to walking. base.OnUpdate still
            // runs after this, so its checks can also request a state in the same frame.
            if ( Mathf.Abs(Input.VerticalDir) > 0 && Mathf.Approximately((float)Input.HorizontalDir, 0.0f))
            {
                ChangeState<PlayerWalk>();
            }

            base.OnUpdate();
        }
    }

    public class PlayerJump : PlayerStates
    {
        bool _jumpRelease;
        bool _LockAirControl;

        protected override string EnterAnim
        {
            get
            {
                // Builds names such as ClassName + "HeavyObjectCarryJump", ClassName +
                // "LightObjectCarryJump" or ClassName + "Jump".
                string heaviness = (Player.IsCarryingPickupObject() ? (Player.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectCarry" : "");
	            return Player.ClassName + heaviness + "Jump";
            }
        }

        protected override string EnterAnim_Weapon { get { return "Jump"; } }

        public override void OnEnter()
        {
            base.OnEnter();

            Player.SpawnJumpVFX();

            Player.Jump(Player.JumpImpulse);

            _jumpRelease = false;

            // Air control is locked when the state machine reports run or carry-run as its current
            // state at this point.
            _LockAirControl = Player.Fsm.IsCurrentState<PlayerRun>() || Player.Fsm.IsCurrentState<PlayerObjectCarryRun>();

            Player.EnableAirControl(_LockAirControl, true);

            Player.CanAirAttack = true;
        }

        public override void OnUpdate()
        {
            // Variable jump height: the first release halves upward speed (for example, 10 becomes
            // 5), and the flag stops it from repeating.
            if (!_jumpRelease && Player.CombatInput.JumpRelease)
            {
                _jumpRelease = true;

                Player.EntityPhysics.SetVelocityY(Player.EntityPhysics.Velocity.y * 0.5f);
            }

            // Pickup actions take priority over movement, in this order: throw, swing, then the
            // quick heavy-special throw.
            if (Player.IsCarryingPickupObject() && Input.Heavy)
            {
                ChangeState<PlayerObjectThrow>();
            }

            else if (Player.CanSwingPickup())
            {
                ChangeState<PlayerObjectSwingInAir>();
            }

            else if (Player.QuickHeavySpecialPerformThrow())
            {
                ChangeState<PlayerObjectThrow>();
            }

            else
            {
                // A wall jump is allowed only near the top of the jump or on the way down, at
                // vertical speed 2 or less.
                if (Input.Jump && Player.SideCollision.CanWallJump() && Player.EntityPhysics.Velocity.y <= 2)
                {
                    ChangeState<PlayerWallJumpIntro>();
                }

                else if (Player.EntityPhysics.Velocity.y <= 0 && !Player.Fsm.IsNextState<PlayerJumpAttack>())
                {
                    ChangeState<PlayerFall>();
                }
                else
                {
                    if ( Player.Climb.CanClimb())
                    {
                        ChangeState<PlayerClimb>();

                    }

                    // Only acts once the player is grounded; otherwise the jump continues.
                    JumpFallUpdate();
                }
            }

            // Runs every frame, whichever branch ran above.
            Player.CheckForHitWallWhileInAirLock_JumpFall();
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.CanAirAttack = false;
        }
    }

    public class PlayerFall : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                string anim = "Fall";
                // Reading this property drops a carried heavy object, so the fall animation never
                // uses a heavy-carry name.
                if (Player.IsCarryingHeavyPickupObject())
                {
                    //Obj shouldn't be populated here, but on the off chance that the player has run the gambit and still has a heavy pickup object, it shouldn't break
                    Player.DropPickupObject();
                }

                else if (Player.IsCarryingPickupObject())
                {
                    anim = "LightObjectCarryFall";
                }

                return Player.ClassName + anim;
            }
        }

        protected override string EnterAnim_Weapon { get { return "Fall"; } }

        public override void OnEnter()
        {
            base.OnEnter();

            // Removes any leftover upward speed so that falling begins at once.
            if (Player.EntityPhysics.Velocity.y > 0f)
                Player.EntityPhysics.SetVelocityY(0f);

            // Air control stays locked after a run, a carry run or a wall jump.
            bool previousWasRun = Player.Fsm.IsPreviousState<PlayerRun>() || Player.Fsm.IsCurrentState<PlayerObjectCarryRun>() || Player.Fsm.IsPreviousState<PlayerWallJump>();

            Player.EnableAirControl(previousWasRun, false);

            Player.CanAirAttack = true;
        }

        public override void OnUpdate()
        {
            // Repairs gravity every frame before anything else, in case an earlier state left it
            // off or pointing up.
            GravityCheckAndSet();

            if (Player.IsCarryingPickupObject() && Input.Heavy)
            {
                ChangeState<PlayerObjectThrow>();
            }

            else if (Player.CanSwingPickup())
            {
                ChangeState<PlayerObjectSwingInAir>();
            }

            else if (Player.QuickHeavySpecialPerformThrow())
            {
                ChangeState<PlayerObjectThrow>();
            }

            else if (Input.Jump && Player.SideCollision.CanWallJump())
            {
                ChangeState<PlayerWallJumpIntro>();
            }

            else if (Player.Climb.CanClimb())
            {
                ChangeState<PlayerClimb>();

            }

            // Runs after the checks above, even when one of them requested a transition.
            JumpFallUpdate();
            Player.CheckForHitWallWhileInAirLock_JumpFall();
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.CanAirAttack = false;
        }

        void GravityCheckAndSet()
        {
            // Each correction applies only when its value is out of range. For example, a scale of
            // 0 becomes 5, and gravity (0, 0, 0) becomes (0, -9.8, 0).
            if( Player == null || Player.EntityPhysics == null )
                return;
                
            if( Player.EntityPhysics.ApplyGravity == false )
            {
                Player.EntityPhysics.ApplyGravity = true;
            }

            if( Player.EntityPhysics.Gravity.y >= 0.0f )
            {
                Player.EntityPhysics.Gravity = new Vector3(0, -9.8f, 0.0f);
            }
            
            if( Player.EntityPhysics.GravityScale <= 0.0f )
            {
                Player.EntityPhysics.GravityScale = 5.0f;
            }
        }
    }

    public class PlayerWallJumpIntro : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                string heaviness = (Player.IsCarryingPickupObject() ? (Player.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectCarry" : "");
	            return Player.ClassName + heaviness + "WallJump";
            }
        }

        protected override string EnterAnim_Weapon { get { return "WallJump"; } }

        public override void OnEnter()
        {
            base.OnEnter();

            // Holds the player on the wall with gravity off and vertical speed zero until the wall
            // jump itself.
            Player.EntityPhysics.ApplyGravity = false;
            Player.EntityPhysics.SetVelocityY(0);

            // Faces by the sign of the wall normal's x component, the same sign WallJump uses for
            // its horizontal push.
            Player.Facing.SetFacingFromSign((int)Mathf.Sign(Player.SideCollision.Normal.x));

            Player.DisableAirControl();
            if (Player.IsCarryingHeavyPickupObject())
            {
                Player.DropPickupObject();
            }

            // Standard buttons stay locked during the intro, and the base OnExit unlocks them.
            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // Transition to jump on animation complete.
            if (!Player.IsAnimFinished())
                return;

            ChangeState<PlayerWallJump>();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class PlayerWallJump : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                string heaviness = (Player.IsCarryingPickupObject() ? (Player.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectCarry" : "");
	            return Player.ClassName + heaviness + "Jump";
            }
        }

        protected override string EnterAnim_Weapon { get { return "Jump"; } }

        public override void OnEnter()
        {
            // The base entry turns gravity back on, since this state has an entry animation, which
            // undoes the intro's freeze.
            base.OnEnter();

            Player.Jump(Player.WallJumpImpulse.y);

            // The horizontal push uses only the normal's sign; for example, normal x -0.9 with
            // WallJumpImpulse.x 8 gives -8 on x.
            Player.SetAirControlLockedVelocity(new Vector3(Mathf.Sign(Player.SideCollision.Normal.x) * Player.WallJumpImpulse.x, 0, 0));
            Player.EnableAirControl(true, true);
            Player.CanAirAttack = true;
        }

        public override void OnUpdate()
        {
            // Another wall jump can chain once upward speed falls to 2 or less. The return stops
            // the fall check below from replacing it.
            if (Input.Jump && Player.SideCollision.CanWallJump())
            {
                if (Player.EntityPhysics.Velocity.y <= 2)
                {
                    ChangeState<PlayerWallJumpIntro>();
                    return;
                }
            }

            if (Player.EntityPhysics.Velocity.y <= 0 && !Player.Fsm.IsNextState<PlayerJumpAttack>())
            {
                ChangeState<PlayerFall>();
            }
            else
            {
                if (Player.Climb.CanClimb())
                {
                    ChangeState<PlayerClimb>();

                }

                JumpFallUpdate();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.CanAirAttack = false;
        }
    }

    public class PlayerWallHitIntro : PlayerStates
    {
        protected override string EnterAnim { get { return Player.ClassName + "WallHit"; } }
        /// <summary>
        /// Makes the knockdown run only once, since FixedUpdate keeps firing while the finished
        /// animation holds.
        /// </summary>
        bool bDone;

        public override void OnEnter()
        {
            base.OnEnter();

            // The wall-bounce flag is cleared first, then vertical motion is frozen and air
            // control disabled, as in the wall-jump intro.
            Player._CanWallBounce = false;

            Player.EntityPhysics.ApplyGravity = false;
            Player.EntityPhysics.SetVelocityY(0);
            Player.DisableAirControl();
            if (Player.IsCarryingHeavyPickupObject())
            {
                Player.DropPickupObject();
            }
            Input.LockStandardButtonPress = true;
            bDone = false;
            Player.PlayWallHitVFX();
			
            Rumble.RumbleController(Player.PlayerID, Singleton<RumbleDefs>.instance.PlayerWallhit);
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if (!Player.IsAnimFinished())
                return;

            if (bDone) return;

            bDone = true;

            // The knockdown starts only after the wall-hit animation has finished.
            Player.DoWallKnockdown(true);
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
