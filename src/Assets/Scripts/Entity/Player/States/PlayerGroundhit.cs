/*
 * Hit reaction for a player who is lying down: GroundReactionTracker counts each hit. After the
 * animation, the tracker decides between getting up and lying longer.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerGroundhit : PlayerGetHit
    {
        public override void OnEnter()
        {
            base.OnEnter();
            Player.SetIsLying(true);
            Player.GroundReactionTracker.Hit();
            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            if (!Player.IsAnimFinished())
                return;

            if (Player.GroundReactionTracker.IsReadyToGetup())
            {
                ChangeState<PlayerGetup>();
            }
            else
            {
                ChangeState<PlayerLie>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.SetIsLying(false);
            // The count carries over only into PlayerLie, so repeated hits while down accumulate;
            // any other next state starts a fresh count.
            if (!Player.Fsm.IsNextState<PlayerLie>())
                Player.GroundReactionTracker.ResetCount();
        }
    }
}
