/*
 * Extends the generic hit reaction for being blown back: it also breaks any grab link and checks
 * for wall bounces on each physics step. Once the animation finishes it always ends lying on the
 * ground.
 */
namespace VALLARIA
{
    public class PlayerBlownback : PlayerGetHit
    {
        public override void OnEnter()
        {
            base.OnEnter();
            Player.Puppet.Break(false);
            Player.DropPickupObject();
            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            Player.CheckForWallBounce();
            if (!Player.IsAnimFinished())
            {
                return;
            }

            ChangeState<PlayerLie>();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
