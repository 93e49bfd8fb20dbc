/*
 * Runs a bouncing projectile that keeps a ground shadow under itself and reacts to ground and wall
 * hits by reversing velocity. Each ground hit uses up one bounce and removes 10% of the vertical
 * speed; when the bounces run out, the object is hidden and a burst effect plays. Side and back or
 * front wall hits mirror one horizontal axis and randomise the other.
 */
using System;
using UnityEngine;
using NaughtyAttributes;
using quaveLia;

namespace VALLARIA
{
    public class WaverDie : BulletProjectile_OtherCollisionAndTimer {
        [SerializeField][BoxGroup("FishRainProjectile")]
        private GameObject _VFX_Bounce;

        private bool _LastRaycastShadowHit;
        [BoxGroup("For Shadow")]
        public Collider Collider;

        RaycastHit _raycastHit_Shadow = new RaycastHit();

        protected override void LateUpdate()
        {
            // The shadow is only updated when a shadow transform is set.
            if(mShadow)
            {
                TempShadow();
            }
        }

        private void TempShadow()
        {
            // The shadow search reaches at most 20 units below the collider.
            int DistToShow = 20;
            // For Shadow shit
            if (this.Collider == null) { this.Collider = this.GetComponent<Collider>(); }
            if (this.Collider == null) { return; }

            Vector3 _BoxCastOrigin = Collider.bounds.center;
            Vector3 _BoxCastExtents = Collider.bounds.extents;

            // To Ensure that we aren't hitting shit we shouldn't be hitting...
            _BoxCastExtents.x -= 0.01f;
            _BoxCastExtents.y -= 0.01f;
            _BoxCastExtents.z -= 0.01f;

            // Only the Default layer is tested and trigger colliders are ignored.
            _LastRaycastShadowHit = Physics.BoxCast(_BoxCastOrigin, _BoxCastExtents, Vector3.down, out _raycastHit_Shadow,
                        base.transform.rotation, DistToShow, 1 << LayerMask.NameToLayer("Default"), QueryTriggerInteraction.Ignore);

            // With no collider below, the shadow is hidden; otherwise it follows the projectile
            // and sits at the hit point's height.
            if (_raycastHit_Shadow.collider == null)
            {
                mShadow.gameObject.SetActive(false);
            }
            else
            {
                mShadow.gameObject.SetActive(true);

                mShadow.position = transform.position;

                mShadow.SetY(_raycastHit_Shadow.point.y);
            }
        }

        public void CollideWithGround() {
            m_BounceCountBeforeDestroy--;
            // When this hit uses the last bounce, the projectile is hidden instead of bouncing.
            if (m_BounceCountBeforeDestroy <= 0) {
                TurnOffGameObject();
                return;
            }
            
            Vector3 velocityy = myRigidbody.velocity;
            // Keeps 90% of the speed and reverses it, for example -10 becomes 9.
            velocityy.y = -(velocityy.y * 0.9f);
            myRigidbody.velocity = velocityy;

            if (_VFX_Bounce != null)
            {
                VfxManager.Get.PlayInWorld(_VFX_Bounce, VfxManager.Flags.FireAndForget, transform.position);
            }
        }

        public void TurnOffGameObject() {
            gameObject.SetActive(false);
            if (mPrefab_VFXWhenHitWall_Disburst != null) {
                VfxObject vfxobjectEnitity = VfxManager.Get.PlayInWorld(mPrefab_VFXWhenHitWall_Disburst, VfxManager.Flags.None, transform.position, true, mCollisionShape);
                // The burst effect is given no sort proxy object and a zero offset.
                vfxobjectEnitity.SetSortProxy(int.MinValue, null, 0);
            }
            
        }

        public void CollideWithSideWall() {
            Vector3 velocityy = myRigidbody.velocity;
            velocityy.x = -velocityy.x;
            // Adds a small random drift of about a quarter unit along z.
            velocityy.z = UnityEngine.Random.Range(-0.25f, 0.251f);
            myRigidbody.velocity = velocityy;
        }

        public void CollideWithBackFrontWall() {
            Vector3 velocityy = myRigidbody.velocity;
            velocityy.z = -velocityy.z;
            // The x velocity becomes a random value of about -1.5 to 1.5, so bounces off the back
            // and front walls scatter sideways.
            velocityy.x = UnityEngine.Random.Range(-1.5f, 1.51f);
            myRigidbody.velocity = velocityy;
        }

        private void OnTriggerEnter() {
        }
    }
}
