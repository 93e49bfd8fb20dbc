/*
 * Moves the player along the vertical input direction captured on entry for DodgeTime seconds. It
 * then falls if airborne or picks the usual ground state. OnExit zeroes DodgeVelocity so no dodge
 * movement carries over.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerDodge : PlayerStates
    {
        private float _timer;
        private int _direction;

        protected override string EnterAnim
        {
            get { return Player.ClassName + "Dodge"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            _timer = Player.DodgeTime;
            // Captured once, so changing input mid-dodge has no effect; a direction of 0 gives
            // zero DodgeVelocity.
            _direction = Input.VerticalDir;
            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // Example: a DodgeTime of 0.3 with 0.02 s steps ends after 15 steps.
            _timer -= Time.fixedDeltaTime;
            Player.DodgeVelocity = _direction * Player.DodgeSpeed;
            
            if (_timer > 0)
            {
                return;
            }

            if (!Player.IsGrounded)
            {
                ChangeState<PlayerFall>();
            }
            else
            {
                SetOnGroundNextState();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.DodgeVelocity = 0;
        }
    }
}
