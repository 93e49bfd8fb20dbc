/*
 * Idle pose for a player held by another entity, with no logic.
 */
namespace VALLARIA
{
    public class PlayerSlaveIdle : PlayerStates
    {
        protected override string EnterAnim
        {
            get { return Player.ClassName + "SlaveIdle"; }
        }
    }
}
