/*
 * Brings a downed player back: stamina is set to half of StartingStamina and the death tracker is
 * revived. The dying angel and its looping VFX are cleared and a revive effect plays. After the
 * get-up animation the player goes idle through the weapon check, and on exit is reset and made
 * invincible.
 */
namespace VALLARIA
{
    public class PlayerResurrect : PlayerStates
    {
        protected override string EnterAnim
        {
            get { return Player.ClassName + "Getup"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Input.LockStandardButtonPress = true;
            Player.Stamina = Player.StartingStamina >> 1;

            Player.PlayerDeath.Revive();
            Player.PlayerDying_SetAngel(0, true);
            Player.PlayerDying_PlayVFX_Constance(false);
            Player.PlayerDying_PlayVFX_Revive();
        }

        public override void OnFixedUpdate()
        {
            if (!Player.IsAnimFinished())
            {
                return;
            }

            Player.ChangeStateWeaponCheckWeapon_Idle();
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.Reset(false);

            Player.StartInvincible();
        }
    }
}
