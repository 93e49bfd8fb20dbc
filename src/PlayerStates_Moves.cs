/*
 * Two player states for attack moves, a ground attack and an air attack that builds on it. The
 * ground attack plays the current move's animation on entry and lets a Jump or Direction breakout
 * cancel it on any update. Its fixed update waits for the animation to finish, then one extra
 * call, before moving to fall or the grounded next state. The air attack reuses that entry and
 * then sets up air control from the move's JumpMoveDescription. It handles the end of its
 * animation in OnUpdate instead, and _delayAnimFinished is reset to true on every entry.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerAttack : PlayerStates
    {
        /// <summary>
        /// The first call that finds the animation finished only clears this flag, so the state
        /// change happens on the next call.
        /// </summary>
        protected bool _delayAnimFinished = true;

        public override void OnEnter()
        {
            Player.PlayAnimation(Player.CurrentMove.MoveName);

            Player.EntityPhysics.ApplyGravity = true;

            _delayAnimFinished = true;
        }

        public override void OnUpdate()
        {
            // This check runs before any animation check, so a breakout can end the attack at any
            // point.
            NavigationBreakout.BreakoutType breakoutType = Player.NavigationBreakout.GeBreakoutType();

            if (breakoutType == NavigationBreakout.BreakoutType.Jump)
            {
                ChangeState<PlayerJump>();
            }
            else if (breakoutType == NavigationBreakout.BreakoutType.Direction)
            {
                ChangeState<PlayerWalk>();
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if (!Player.IsAnimFinished())
                return;

            // Moves that opt out of the standard end never leave the state from here.
            if (!Player.CurrentMove._UseStandardEndOfAnimation)
                return;
            
            // Delay this by one frame to give vfx time to get spawned before the next animation.
            if (_delayAnimFinished)
            {
                _delayAnimFinished = false;
                return;
            }

            // If the player is airborne when the animation ends, it falls, and otherwise the
            // shared grounded choice picks the next state.
            if (!Player.IsGrounded)
            {
                ChangeState<PlayerFall>();
                return;
            }

            SetOnGroundNextState();
        }
    }

    public class PlayerJumpAttack : PlayerAttack
    {
        float _velocityX;
#pragma warning disable 649
        JumpMoveDescription _jumpMoveDescription;
#pragma warning restore

        public override void OnEnter()
        {
            base.OnEnter();

            // Apply velocity and gravity changes.
            Player.AirAttack();

            // This is null when the current move is not a JumpMoveDescription, and the null
            // branches then fall after a one-call delay and always run JumpFallUpdate.
            _jumpMoveDescription = Player.CurrentMove as JumpMoveDescription;

            if (_jumpMoveDescription != null && _jumpMoveDescription.AirControl_ZeroVelocity)
            {
                Player.SetAirControlLockedVelocity(Vector3.zero);
            }

            if (_jumpMoveDescription != null && _jumpMoveDescription.AllowAirControl)
            {
                // Do not lock the air control, but allow it.
                Player.EnableAirControl(false, true);
            }

            Player.CanAirAttack = true;
        }

        public override void OnUpdate()
        {
            if (Player.IsAnimFinished())
            {
                if (_jumpMoveDescription != null)
                {
                    if (!_jumpMoveDescription._UseStandardEndOfAnimation)
                        return;

                    if (!_jumpMoveDescription.HoldLastAttackFrame)
                    {
                        Player.PlayAnimation(Player.ClassName + "Fall");
                    }

                    if (_jumpMoveDescription.ToFallStateAfterAnimation)
                    {
                        ChangeState<PlayerFall>();
                    }

                    // When both flags are set, both calls run, fall first and then idle.
                    if (_jumpMoveDescription.ToIdleStateAfterAnimation)
                    {
                        ChangeState<PlayerIdle>();
                    }
                }
                else
                {
                    // To give vfx time to get created before changing states.
                    if(_delayAnimFinished)
                    {
                        _delayAnimFinished = false;
                    }
                    else
                    {
                        ChangeState<PlayerFall>();
                    }
                }
            }

            // Gravity is switched back on in every update where no hit pause is active.
            if (!Player.PauseOnHit.IsPaused)
            {
                if (!Player.EntityPhysics.ApplyGravity)
                {
                    Player.EntityPhysics.ApplyGravity = true;
                }
            }

            if (_jumpMoveDescription == null || _jumpMoveDescription.UseJumpFallUpdate)
            {
                JumpFallUpdate();
            }

            Player.CheckForHitWallWhileInAirLock_JumpFall();
        }

        /// <summary>
        /// This empty override keeps the base end-of-animation check from running for air attacks.
        /// </summary>
        public override void OnFixedUpdate()
        {
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.CanAirAttack = false;
        }
    }
}
