/*
 * Handles a successful parry: it counts the parry, plays its effect, and keeps blocking until the
 * block input is released or the animation ends. The perfect-parry achievement is marked complete
 * once ten or more parries are counted.
 */
namespace VALLARIA
{
    public class PlayerParry : PlayerStates
    {
        protected override string EnterAnim
        {
            get { return Player.ClassName + "Parry"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Player.IsBlocking = true;
            Player.PlayVFX_Parry();
            // Performs the same block-timer reset as PlayerBlock.
            Player.ResetTimeSinceBlockStarted();
            Player.AddSuccessfulParry();

            if (Player.SuccessfulParries >= 10)
            {
                AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.PerfectParry, 1);
            }
        }

        public override void OnFixedUpdate()
        {
            if (!Input.Block || Player.IsAnimFinished())
            {
                SetOnGroundNextState();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.IsBlocking = false;
        }
    }
}
