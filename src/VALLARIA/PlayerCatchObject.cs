/*
 * Runs the player's carry cycle for a picked-up object as a set of states: catching it, standing,
 * walking or running while holding it, throwing it, and swinging it on the ground or in the air,
 * plus a recovery state for when the object is lost mid-swing. Each state builds its body clip
 * from the player's class name, Heavy or Light from the held object's weight, and a suffix, and it
 * gives a short weapon clip name alongside. The carry states poll input each frame in a fixed
 * priority order and request the first transition that matches. Catch, throw and swing states wait
 * for their clip to finish in the fixed step before moving on to carrying, idle or falling.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerCatchObject : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                // For a class name X holding a heavy object this gives XHeavyObjectCatch.
                // PickupObject must be set whenever the name is read, because it is dereferenced
                // here without a check.
                return Player.ClassName + (Player.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectCatch";
            }
        }

        protected override string EnterAnim_Weapon
        {
            get
            {
                return "Catch";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // The player cannot be hit for the whole catch. OnExit clears the flag, so every way
            // out of the state restores hits.
            Player._CanNotGetHit = true;

            // These input locks are set on entry and are not released anywhere in this state.
            Input.LockStandardButtonPress = true;
            Input.LockBlockUntilRelease();
            if (Player.PickupObject != null)
            {
                // The held object must be a Weapon, since this explicit cast throws for any other
                // type.
                var w = (Weapon)Player.PickupObject;
                if (w.GetWeaponData().enumWeapon == enumWeapon.Boomerang)
                {
                    // Catching any boomerang completes this achievement outright.
                    AchievementTracker.Instance.SetAchievementPercentComplete( AchievementTracker.AchievementList.Backatme, 1.0f); 
                }
                if(w.GetWeaponData().enumWeapon == enumWeapon.Dodgeball)
                { 
                    // This counts only when the dodgeball's last owner is a Player other than the
                    // catcher, so catching your own throw does not qualify.
                    if (Player.PickupObject.GetLastOwner() is Player &&  Player.PickupObject.GetLastOwner() != Player)
                    {
                        AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.Youreout, 1.0f);  
                    }
                }
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            // The fixed step waits for the catch clip to end, and there is no early breakout from
            // a catch.
            if (Player.IsAnimFinished() == false) return;
            // Go to carry idle
            ChangeState<PlayerObjectCarryIdle>(100);
        }

        public override void OnExit()
        {
            base.OnExit();
            Player._CanNotGetHit = false;
        }
    }


    /// <summary>
    /// Holding an object while standing still.
    /// </summary>
    public class PlayerObjectCarryIdle : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                return Player.ClassName + (Player.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectCarryIdle";
            }
        }

        protected override string EnterAnim_Weapon
        {
            get
            {
                return "Idle";
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Losing the object returns to plain idle and skips the rest of the frame, including
            // the fall check.
            if (Player.IsCarryingPickupObject() == false)
            {
                ChangeState<PlayerIdle>();
                return;
            }

            // Only the first matching branch requests a change. A heavy press always throws, even
            // when a swing or a jump would also be possible.
            if (Player.CombatInput.Heavy)
            {
                ChangeState<PlayerObjectThrow>();
            }
            else if (Player.CanSwingPickup())
            {
                ChangeState<PlayerObjectSwing>();
            }
            else if ( Player.QuickHeavySpecialPerformThrow())
            {
                ChangeState<PlayerObjectThrow>();
            }            
            else if (Player.PickupObject.IsHeavy == false && Input.Jump)
            {
                // This is reached only for light objects. A jump press while holding a heavy one
                // falls through to the block and walk checks.
                ChangeState<PlayerJump>();
            }
            else if (Input.Block)
            {
                ChangeState<PlayerBlock>();
            }
            else if (Player.CanWalk())
            {
                ChangeState<PlayerObjectCarryWalk>();
            }
            else if( Player.Climb.CanClimb() )
            {
                ChangeState<PlayerClimb>();
            }
            else if( Player.Climb.CanClimbDown() )
            {
                ChangeState<PlayerClimbTopDown>();
            }

            // The fall check runs after the chain on every frame the object is still held, even
            // when a transition was just requested.
            Player.CheckFall();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }


    /// <summary>
    /// Moving while holding an object. It keeps the same priority order as idle, with the
    /// stop-walking and start-running checks placed before climbing.
    /// </summary>
    public class PlayerObjectCarryWalk : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                return Player.ClassName + (Player.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectCarryWalk";
            }
        }

        protected override string EnterAnim_Weapon
        {
            get
            {
                return "Walk";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Ground control is switched on every time a carry walk or carry run starts.
            Player.EnableGroundControl();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Dropping the object mid-walk goes to the plain walk state, not to idle.
            if (Player.IsCarryingPickupObject() == false)
            {
                ChangeState<PlayerWalk>();
                return;
            }

            if (Player.CombatInput.Heavy)
            {
                ChangeState<PlayerObjectThrow>();
            }
            else if (Player.CanSwingPickup())
            {
                ChangeState<PlayerObjectSwing>();
            }
            else if (Player.QuickHeavySpecialPerformThrow())
            {
                ChangeState<PlayerObjectThrow>();
            }
            else if (Player.PickupObject.IsHeavy == false && Input.Jump)
            {
                ChangeState<PlayerJump>();
            }
            else if (Input.Block)
            {
                ChangeState<PlayerBlock>();
            }
            else if (Player.CanWalk() == false)
            {
                // Stopping goes back to carry idle, which also holds the climb checks.
                ChangeState<PlayerObjectCarryIdle>();
            }
            else if (Player.CanRun())
            {
                ChangeState<PlayerObjectCarryRun>();
            }
            else if (Player.Climb.CanClimb())
            {
                ChangeState<PlayerClimb>();
            }
            else if (Player.Climb.CanClimbDown())
            {
                ChangeState<PlayerClimbTopDown>();
            }

            Player.CheckFall();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }


    /// <summary>
    /// This class inherits the walk state, so base.OnEnter and base.OnUpdate run the full walk
    /// logic first. The checks here run after it in the same frame and can request a further
    /// change.
    /// </summary>
    public class PlayerObjectCarryRun : PlayerObjectCarryWalk
    {
        protected override string EnterAnim
        {
            get
            {
                return Player.ClassName + (Player.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectCarryRun";
            }
        }

        protected override string EnterAnim_Weapon
        {
            get
            {
                return "Run";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Player.EnableGroundControl();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // The walk logic has already handled the lost-object case, so this line only stops the
            // run checks.
            if (Player.IsCarryingPickupObject() == false)
            {
                return;
            }

            // Purely vertical input drops back to walking. VerticalDir 0.6 with HorizontalDir 0
            // gives walk, while any horizontal component skips this branch.
            if (Mathf.Abs(Input.VerticalDir) > 0 && Mathf.Approximately(Input.HorizontalDir, 0) )
            {
                ChangeState<PlayerObjectCarryWalk>();
            }
            else if (Player.CombatInput.Heavy)
            {
                ChangeState<PlayerObjectThrow>();
                return;
            }
            else if (Player.CanSwingPickup())
            {
                ChangeState<PlayerObjectSwing>();
                return;
            }
            else if (Player.QuickHeavySpecialPerformThrow())
            {
                ChangeState<PlayerObjectThrow>();
                return;
            }
            else if (Input.Jump)
            {
                ChangeState<PlayerJump>();
                return;
            }
        }
    }


    /// <summary>
    /// Plays the throw clip and leaves once the clip ends or the player breaks out into a run.
    /// </summary>
    public class PlayerObjectThrow : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                return Player.ClassName + (Player.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectThrow";
            }
        }

        protected override string EnterAnim_Weapon
        {
            get
            {
                return "Throw";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Input.LockStandardButtonPress = true;

        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // When the throw started from a carry run, forward speed is added again every frame to
            // keep momentum. WalkRunSpeed 5 while facing left (sign -1) adds (-5, 0, 0).
            if( Player.Fsm.IsPreviousState<PlayerObjectCarryRun>())
            {
                Player.AddAdditionalVelocity(new Vector3(Player.WalkRunSpeed * Player.Facing.FacingSign, 0f, 0f));
            }

            // A grounded run press can cancel the throw only once the animation marks breakout as
            // allowed.
            if (Player.AnimBreakoutEnabled && Player.IsGrounded && Input.Run )
            {
                ChangeState<PlayerRun>();
                return;
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            if (Player.IsAnimFinished() == false) return;
            // After the clip ends, grounded players go to the weapon-aware idle and airborne ones
            // fall.
            if (Player.IsGrounded)
            {
                Player.ChangeStateWeaponCheckWeapon_Idle();
            }
            else
            {
                ChangeState<PlayerFall>();
            }
        }
    }


    /// <summary>
    /// Swinging the held object while airborne. All of its checks run in the fixed step, and it
    /// also drives jump or fall motion each tick through JumpFallUpdate.
    /// </summary>
    public class PlayerObjectSwingInAir : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                return Player.ClassName + (Player.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectSwingInAir";
            }
        }

        protected override string EnterAnim_Weapon
        {
            get
            {
                return "Attack";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();            
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // This gives the same momentum carry-over as the throw when the swing follows a carry
            // run.
            if (Player.Fsm.IsPreviousState<PlayerObjectCarryRun>())
            {
                Player.AddAdditionalVelocity(new Vector3(Player.WalkRunSpeed * Player.Facing.FacingSign, 0f, 0f));
            }

            bool bStillCarryingState = false;

            // Auomatically check for weapon state changes
            if (Player.IsCarryingPickupObject())
            {
                bStillCarryingState = true;
            }

            // If we no longer are in the carry state, 
            if (bStillCarryingState == false)
            {
                // Remove the obj carry animation state
                Player.SetAnimationForWeapon(string.Empty);

                Player.RefreshAnimator();

                // If the object is lost on the ground, the break recovery plays; in the air the
                // player just falls.
                if (Player.IsGrounded)
                {
                    ChangeState<PlayerObjectBreakWeaponAtSwing>(100);
                }
                else
                {
                    ChangeState<PlayerFall>(100);
                }
            }

            // This runs even when a change was just requested, so air movement continues for this
            // tick.
            JumpFallUpdate();

            if (Player.IsAnimFinished() == false) return;
            // Only a swing that ends with the object still held goes back to carrying or falling,
            // because the lost-object branch above has already picked a state.
            if (bStillCarryingState)
            {
                if (Player.IsGrounded)
                {
                    ChangeState<PlayerObjectCarryIdle>();
                }
                else
                {
                    ChangeState<PlayerFall>();
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            // Force gravity if we exit before the animation finishes
            if (Player.IsGrounded == false)
            {
                Player.EntityPhysics.ApplyGravity = true;
            }
        }
    }


    /// <summary>
    /// Ground swing. The lost-object check runs every frame in OnUpdate, while the return at the
    /// end of the clip runs in the fixed step.
    /// </summary>
    public class PlayerObjectSwing : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                return Player.ClassName + (Player.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectSwing";
            }
        }

        protected override string EnterAnim_Weapon
        {
            get
            {
                return "Attack";
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (Player.Fsm.IsPreviousState<PlayerObjectCarryRun>())
            {
                Player.AddAdditionalVelocity(new Vector3(Player.WalkRunSpeed * Player.Facing.FacingSign, 0f, 0f));
            }

            bool bStillCarryingState = false;

            // Auomatically check for weapon state changes
            if (Player.IsCarryingPickupObject())
            {
                bStillCarryingState = true;
            }

            // If we no longer are in the carry state, 
            if (bStillCarryingState == false)
            {
                // Remove the obj carry animation state
                Player.SetAnimationForWeapon(string.Empty);

                if (Player.IsGrounded)
                {
                    ChangeState<PlayerObjectBreakWeaponAtSwing>(100);
                }
                else
                {
                    ChangeState<PlayerFall>(100);
                }
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            if (Player.IsAnimFinished() == false) return;
            bool bStillCarryingState = false;
            // Auomatically check for weapon state changes
            if (Player.IsCarryingPickupObject())
            {
                bStillCarryingState = true;
            }
            // A still-held object goes back to carry idle on the ground, or to falling if the
            // player is airborne.
            if (bStillCarryingState)
            {
                if (Player.IsGrounded)
                {
                    ChangeState<PlayerObjectCarryIdle>();
                }
                else
                {
                    ChangeState<PlayerFall>();
                }
            }
        }
    }


    /// <summary>
    /// Recovery after the object is lost during a swing. It always plays the light-object break
    /// clip whatever the object's weight, then returns to weapon idle.
    /// </summary>
    public class PlayerObjectBreakWeaponAtSwing : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                return Player.ClassName +"LightObjectBreakAtSwing";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Locks standard presses for the recovery; this state does not unlock them.
            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            if (Player.IsAnimFinished() == false) return;
            Player.ChangeStateWeaponCheckWeapon_Idle();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
