/*
 * Moves a ground projectile that bounces off named wall triggers and destroys itself when a
 * countdown runs out. Side walls mirror its yaw and X velocity, while front and far-back walls
 * force the sign of its Z velocity. Every wall hit spawns the wall-hit effect facing the new
 * heading. The base FixedUpdate is replaced, so the only per-step work here is the lifetime
 * countdown.
 */
using NaughtyAttributes;
using UnityEngine;
using quaveLia;

namespace VALLARIA
{
    public class AboboGroundProjectile : BulletProjectiles
    {
        [BoxGroup("AboboGroundProjectile")]
        public GameObject mPrefab_VFXWhenHitWall;

        /// <summary>
        /// Seconds left before destruction. FixedUpdate counts it down, and bounces never reset it.
        /// </summary>
        public float fTimerBeforeDisburse = 10.0f;

        public bool CheckZPosition => false;

        protected override void FixedUpdate()
        {
            fTimerBeforeDisburse -= Time.fixedDeltaTime;
            if (fTimerBeforeDisburse <= 0)
            {
                Destroy(gameObject);
            }
        }

        protected void OnTriggerEnter(Collider inCollider)
        {
            bool bTriggered = false;
            // Walls are matched by collider name only. Colliders with any other name produce no
            // bounce and no effect.
            if (inCollider.name == "LeftCollision" || inCollider.name == "RightCollision")
            {
                ReverseDirection();
                bTriggered = true;
            }
            else if (inCollider.name == "FrontCollision")
            {
                ChangeDirectionZ(true);
                bTriggered = true;
            }
            else if (inCollider.name == "FarBackCollision")
            {
                ChangeDirectionZ(false);
                bTriggered = true;
            }

            if (bTriggered)
            {
                Vector3 pos = transform.position;
                if (mPrefab_VFXWhenHitWall != null)
                {
                    // The effect copies the rotation after the direction change above, so it faces
                    // the new heading.
                    VfxObject fx = VfxManager.Get.PlayInWorld(mPrefab_VFXWhenHitWall, VfxManager.Flags.FireAndForget, pos);
                    fx.Vfx.transform.rotation = transform.rotation;
                }
            }
        }

        void ReverseDirection()
        {
            // Adds 180 to the yaw and drops pitch and roll, so a yaw of 90 becomes 270.
            transform.rotation = Quaternion.Euler(0, (transform.rotation.eulerAngles.y + 180), 0);
            if (mVFXObject_Body != null) mVFXObject_Body.Vfx.transform.rotation = transform.rotation;

            Vector3 velocity = myRigidbody.velocity;
            velocity.x = -velocity.x;
            myRigidbody.velocity = velocity;
        }

        void ChangeDirectionZ(bool bUpBack)
        {
            Vector3 vVelocity = myRigidbody.velocity;
            // Only the sign of Z is forced and its size is kept, so a second hit on the same wall
            // does not flip it back. A Z of -4 becomes 4 on a front hit and stays 4 on another.
            float fNeededSpeed = Mathf.Abs(vVelocity.z);

            //pos z move back
            if (bUpBack)
            {
                vVelocity.z = fNeededSpeed;
            }
            else
            {
                vVelocity.z = -(fNeededSpeed);
            }

            myRigidbody.velocity = vVelocity;
        }

        protected void OnCollisionEnter(Collision inCollision)
        {
        }
    }

}
