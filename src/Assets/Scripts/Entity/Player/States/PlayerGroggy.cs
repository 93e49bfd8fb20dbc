/*
 * Holds the player stunned and groggy, polling the stun each frame and returning to idle through
 * the weapon check once it ends. OnExit clears the groggy flag and resets the stun on any way out.
 */
namespace VALLARIA
{
    public class PlayerGroggy : PlayerStates
    {
        protected override string EnterAnim
        {
            get { return Player.ClassName + "Groggy"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Player.IsGroggy = true;
            Player.Stun.SetStunned();

            Input.LockStandardButtonPress = true;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            //Wait till stun is over
            if(!Player.Stun.Stunned)
            {
                Player.ChangeStateWeaponCheckWeapon_Idle();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.IsGroggy = false;
            Player.Stun.Reset();
        }
    }
}
