/*
 * Plays the bounce after a knockdown landing, with a ground-hit rumble and input locked, then
 * always moves to lying on the ground.
 */
namespace VALLARIA
{
    public class PlayerKnockdownBounce : PlayerStates
    {
        protected override string EnterAnim
        {
            get { return Player.ClassName + "BlownbackBounce"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Input.LockStandardButtonPress = true;
            Rumble.RumbleController(Player.PlayerID, Singleton<RumbleDefs>.instance.PlayerGroundhit);
        }

        public override void OnFixedUpdate()
        {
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
