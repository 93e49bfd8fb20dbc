using UnityEngine;

namespace VALLARIA
{
    public class PlayerMasterIdle : PlayerStates
    {
        protected override string EnterAnim
        {
            // The animation name is the player's class name plus "MasterIdle", so "Mage" gives
            // "MageMasterIdle".
            get { return Player.ClassName + "MasterIdle"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Zeroing after base.OnEnter makes this zero velocity replace any velocity set during
            // base entry.
            Player.EntityPhysics.Velocity = Vector3.zero;
        }
    }
}
