/*
 * Attack performed while grabbing someone. If the hold is from behind, the grab is released on
 * entry and the held entity is put into its groggy state. After the animation the player returns
 * to the master idle pose while still holding someone, and otherwise follows PlayerAttack's normal
 * end.
 */
namespace VALLARIA
{
    public class PlayerMasterAttack : PlayerAttack
    {
        public override void OnEnter()
        {
            base.OnEnter();

            Input.LockStandardButtonPress = true;

            if (Player.Puppet.GrabBehind)
            {
                // Read before Break, so the code keeps the entity that was being held.
                CombatEntity hostage = Player.Puppet.Slave;
                Player.Puppet.Break(false);

                hostage.Stun._SetCountdownTimerForInvinibility = false;
                if(hostage is EnemyEnitity)
                {
                    //If is an enemy put into groggy state
                    hostage._Groggy_DoNotGoToBeg = true;
                    hostage.Fsm.ChangeState<EnemyGroggy>();
                }                
                else//If is a player put into groggy state
                    hostage.Fsm.ChangeState<PlayerGroggy>();
            }
        }

        public override void OnFixedUpdate()
        {
            if (!Player.IsAnimFinished())
            {
                return;
            }

            if (Player.Puppet.IsMaster)
            {
                ChangeState<PlayerMasterIdle>();
            }
            else
            {
                base.OnFixedUpdate();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
