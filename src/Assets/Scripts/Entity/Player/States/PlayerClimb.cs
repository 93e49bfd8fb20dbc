/*
 * Keeps the player on a climbable surface with gravity off, snapping depth to the surface on
 * entry. Input is read in OnUpdate (step off when grounded, or jump away) and physics checks run
 * in OnFixedUpdate (contact lost, or top reached). OnExit ends the climb and undoes the depth lock
 * and the nav-mesh obstacle change made on entry.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerClimb : PlayerStates
    {
        protected override string EnterAnim
        {
            get { return Player.ClassName + "Climb"; }
        }
        
        public override void OnEnter()
        {
            // Jump sounds when regular climbing
            if(!Player.IsGrounded)
                RCGAudio.instance.PlayOneShot(Player.JumpClimbSfx, new Vector3());

            base.OnEnter();
            Player.Climb.Start();
            Player.EntityPhysics.ApplyGravity = false;
            // ClimablePos must have a value here, because Value on an empty nullable throws; only
            // z is snapped, and x and y are kept.
            Player.Rigidbody.position = new Vector3(Player.Rigidbody.position.x,Player.Rigidbody.position.y,Player.Climb.ClimablePos().Value.z);
            Player.DropPickupObject();
            if(Player.Climb.CurrentClimable != null)
                if(Player.Climb.CurrentClimable.LockPlayerX)
                    Player.EnableNavMeshobsticle(false);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (Player.IsGrounded && Player.CombatInput.VerticalDir == -1)
            {
                ChangeState<PlayerWalk>();
            }
            else if (Player.CombatInput.Jump)
            {
                // Both exits to PlayerFall, by jump or by lost contact, set FallNoClimb first.
                Player.Climb.FallNoClimb = true;
                ChangeState<PlayerFall>();
            }

        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            if (Player.Climb.TouchingClimbSurface == false)
            {
                Player.Climb.FallNoClimb = true;
                ChangeState<PlayerFall>();
            }
            else if (Player.transform.position.y + Player.Climb.ClimbTopOffset >= Player.Climb.ClimableHeight())//Reached Top of Climable
            {
                // Example: y 4.2 with ClimbTopOffset 0.8 against ClimableHeight 5 gives 5.0 >= 5,
                // so the climb-over starts. PlayerClimbTopDown places the player at 5 - 0.8 - 0.1
                // = 4.1, where 4.9 < 5 does not retrigger it.
                ChangeState<PlayerClimbTopUp>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.Climb.End();
            Player.ZNavLock.Disable();

            if (Player.Fsm.IsNextState<PlayerJumpAttack>()) // Jump Attack hijacks the physics
            {
                Player.EntityPhysics.Velocity = Vector3.zero;
                Player.EntityPhysics.PredragVelocity = Vector3.zero;
                Player.ResetAirControlLockedVelocity();
            }
            // Re-enabled on every exit, whether or not OnEnter turned it off.
            Player.EnableNavMeshobsticle(true);

        }

    }
}
