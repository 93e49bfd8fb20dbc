/*
 * Launches the player into a knockdown using the reaction's gravity scale, breaking any grab and
 * marking the player airborne. Once the player is descending, gravity is raised to twice the
 * normal scale if the reaction had changed it. Landing plays a sound and moves to the bounce, and
 * OnExit restores the saved gravity scale.
 */
using System;
using UnityEngine;

namespace VALLARIA
{
    public class PlayerKnockdown : PlayerGetHit
    {
        private float _oldGravityScale;

        public override void OnEnter()
        {
            base.OnEnter();
            _oldGravityScale = Player.EntityPhysics.GravityScale;
            Player.EntityPhysics.GravityScale = Player.VictimReaction.GravityScale();
            // The state starts airborne, so the landing branch needs IsGrounded to become true
            // again first.
            Player.IsGrounded = false;
            Player.Puppet.Break(false);
            Player.InKnockdown = true;
            Player.DropPickupObject();
            Input.LockStandardButtonPress = true;
            Rumble.RumbleController(Player.PlayerID, Singleton<RumbleDefs>.instance.PlayerKnockdown);
        }

        public override void OnFixedUpdate()
        {
            Player.CheckForWallBounce();
            Player.Facing.CheckForSignCorrection();
            // Nothing else is checked while the player is rising.
            if(Player.EntityPhysics.Velocity.y > 0)
            {
                return;
            }

            if (!Player.IsGrounded && 
                Math.Abs(Player.EntityPhysics.GravityScale - _oldGravityScale) > float.Epsilon)
            {
                // Example: a normal scale of 1 with a reaction scale of 0.5 falls at scale 2 after
                // the peak; if the reaction scale equals the normal one, gravity is left alone.
                Player.EntityPhysics.GravityScale = _oldGravityScale * 2;
            }
            else if (Player.IsGrounded)
            {
                if (Player.EntityPhysics.Velocity.y <= 0)
                {
                    RCGAudio.instance.PlayOneShot(Player.KnockdownLandSfx, Vector3.zero);
                    ChangeState<PlayerKnockdownBounce>();
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.EntityPhysics.GravityScale = _oldGravityScale;
            Player.InKnockdown = false;
        }
    }
}
