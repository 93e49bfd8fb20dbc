/*
 * Moves the player onto the top of a climbable. On entry it caches the surface position, height
 * and z-lock flag, places the player slightly above and in front of the top, and turns off
 * gravity, air control and the depth lock. When the animation ends it reapplies the same spot and
 * goes idle through the weapon check. On exit the depth lock is re-enabled at the new z if the
 * climbable asked for it.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerClimbTopUp : PlayerStates
    {
        /// <summary>
        /// Read once on entry, so the final placement and OnExit use the climbable data as it was
        /// when the climb-over began.
        /// </summary>
        private Vector3 _climablePos;
        private float _climableHeight;
        private bool _lockZPos;

        protected override string EnterAnim
        {
            get { return Player.ClassName + "ClimbTop"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Player.EntityPhysics.ApplyGravity = false;
            Player.EntityPhysics.Velocity = Vector3.zero;
            _climablePos = Player.Climb.ClimablePos().Value;
            _climableHeight = Player.Climb.ClimableHeight();
            _lockZPos = Player.Climb.CurrentClimable.LockZPos;
            // Offsets are 0.05 above the top and 0.2 in z; for example, height 5 and surface z 2
            // give (x, 5.05, 2.2).
            Player.transform.position =
                new Vector3(Player.Rigidbody.position.x, _climableHeight + 0.05f, _climablePos.z + 0.2f);
            Player.DisableAirControl();
            Player.ZNavLock.Disable();
            Player.DropPickupObject();
            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            if (Player.IsAnimFinished())
            {
                Player.Rigidbody.position = new Vector3(Player.Rigidbody.position.x, _climableHeight + 0.05f, _climablePos.z + 0.2f);
                Player.EntityPhysics.Velocity = Vector3.zero;
                Player.ChangeStateWeaponCheckWeapon_Idle();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if (_lockZPos)
            {
                Player.ZNavLock.Enable(Player.Rigidbody.position.z);
            }
        }

    }
}
