/*
 * Holds the player in a blocking pose while the block input stays held. IsBlocking is raised on
 * entry and cleared in OnExit, so it is cleared on every way out of the state.
 */
namespace VALLARIA
{
    public class PlayerBlock : PlayerStates
    {
        protected override string EnterAnim
        {
            get { return Player.ClassName + "Block"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Player.IsBlocking = true;
            Player.DropPickupObject();
            Player.ResetTimeSinceBlockStarted();
        }

        public override void OnFixedUpdate()
        {
            // While block is held nothing else is checked; releasing it hands over to the shared
            // ground-state choice.
            if (Input.Block)
            {
                return;
            }

            SetOnGroundNextState();
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.IsBlocking = false;
        }
    }
}
