/*
 * Plays the climb-down-from-the-top animation with gravity off and the player held still. It then
 * places the player just below the top of the climbable and hands over to PlayerClimb.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerClimbTopDown : PlayerStates
    {
        protected override string EnterAnim
        {
            get { return Player.ClassName + "ClimbTopDown"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Player.EntityPhysics.ApplyGravity = false;
            Player.EntityPhysics.Velocity = Vector3.zero;
            Player.DropPickupObject();

            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            if (Player.IsAnimFinished())
            {
                // The extra 0.1 keeps y + ClimbTopOffset below ClimableHeight, so PlayerClimb does
                // not switch straight back to climbing over the top.
                Player.Rigidbody.position = new Vector3(Player.Rigidbody.position.x, Player.Climb.ClimableHeight() - Player.Climb.ClimbTopOffset - 0.1f, Player.Climb.ClimablePos().Value.z);
                // Contact is registered before the switch, since PlayerClimb falls away when
                // TouchingClimbSurface is false.
                Player.Climb.TouchClimableSurface(Player.Climb.CurrentClimable);
                ChangeState<PlayerClimb>();
            }
        }
        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
