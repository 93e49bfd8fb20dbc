/*
 * Plays the thrown-player animation named by the master's throw move, with gravity on and input
 * locked. The state leaves for the usual ground state only after the animation has finished and
 * the player has landed.
 */
namespace VALLARIA
{
    public class PlayerSlaveThrow : PlayerStates
    {
        public override void OnEnter()
        {
            var moveDescription = Player.Puppet.Master.CurrentMove as ThrowMoveDescription;
            // Without a throw move, no animation is started here.
            if (moveDescription != null)
            {
                Player.PlayAnimation(Player.ClassName + moveDescription.SlaveMoveName, 0);
            }

            Player.EntityPhysics.ApplyGravity = true;
            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if (!Player.IsAnimFinished())
            {
                return;
            }

            if (Player.IsGrounded)
            {
                SetOnGroundNextState();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
