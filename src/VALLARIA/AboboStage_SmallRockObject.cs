/*
 * Implements a small rock weapon that breaks on its first collision and applies its own gravity
 * each physics step. Its throw either defers to the base weapon throw or, with bFallingAsThrow
 * set, drops straight down at ThrowSpeed. A falling throw destroys itself after 15 seconds if it
 * hits nothing.
 */
using UnityEngine;
using NaughtyAttributes;
using System.Collections;
using quaveLia;

namespace VALLARIA
{
    public class AboboStage_SmallRockObject : Weapon
    {
        [BoxGroup("Abobo_SmallRockObject")]
        [SerializeField] GameObject _VFX_OnBreak;

        public bool bFallingAsThrow = false;

        protected override void OnCollisionEnter(UnityEngine.Collision other)
        {
            Debug.Log("OnCollision = " + other.gameObject.name);
            bool bProcess = true;

            // The flag is always true here, so every collision destroys the rock. The break effect
            // plays only when the other object is named Floor.
            if (bProcess)
            {
                _thrown = false;
                if (other.gameObject.name == "Floor")
                {
                    if (_VFX_OnBreak != null)
                    {
                        VfxManager.Get.PlayInWorld(_VFX_OnBreak, VfxManager.Flags.None, transform.position);
                    }
                }
                Destroy(gameObject);
            }
        }

        protected override void FixedUpdate()
        {
            float currentGravity = _thrown ? ThrowGravityScale : GravityScale;
            Vector3 gravity = Physics.gravity.y * currentGravity * Vector3.up;
            Rigidbody.AddForce(gravity, ForceMode.Acceleration);

            if (currentGravity == 0f)
                Rigidbody.velocity = new Vector3(Rigidbody.velocity.x, Rigidbody.velocity.y, Rigidbody.velocity.z);
        }

        /// <summary>
        /// Locks vertical position through constraints instead of changing velocity. The falling
        /// throw clears this lock.
        /// </summary>
        public void ZeroVelocity()
        {
            Rigidbody.constraints |= RigidbodyConstraints.FreezePositionY;
        }

        protected override IEnumerator _Throw()
        {
            if (bFallingAsThrow == false)
            {
                yield return base._Throw();
            }
            else
            { 
                Rigidbody.isKinematic = false;
                // Locks depth and Z spin and frees Y, undoing ZeroVelocity, so the rock falls
                // straight down.
                Rigidbody.constraints |= RigidbodyConstraints.FreezeRotationZ;
                Rigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;
                Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionY;

                Rigidbody.velocity = new Vector3(0, -ThrowSpeed, 0);
                Attached = false;
                _thrown = true;
                HitId = UniqueHitId.GetId();
                yield return new WaitForSeconds(0.1f);
                gameObject.layer = LayerMask.NameToLayer("Attack");

                // Timed removal for a falling rock that never collides.
                Destroy( gameObject, 15);

            }
        }

        public override void Drop()
        {
            if (_VFX_OnBreak != null)
            {
                VfxManager.Get.PlayInWorld(_VFX_OnBreak, VfxManager.Flags.None, transform.position);
            }

            Destroy(gameObject);

        }
    }

}
