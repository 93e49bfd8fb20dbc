/*
 * Hit reaction while held by another entity. After the hit animation the player returns to the
 * held idle pose instead of taking the usual hit exits.
 */
namespace VALLARIA
{
    public class PlayerHeldhit : PlayerGetHit
    {
        public override void OnEnter()
        {
            base.OnEnter();
            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            if (!Player.IsAnimFinished())
            {
                return;
            }

            ChangeState<PlayerSlaveIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
