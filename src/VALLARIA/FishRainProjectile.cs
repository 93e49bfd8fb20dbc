/*
 * Moves a falling fish bullet under its own gravity and bounces it off triggers, which it tells
 * apart by collider name. A collider named "Floor" flips the fish's vertical speed and uses up a
 * bounce. Colliders whose names end in "Collision" count as walls: they mirror one horizontal axis
 * and randomize the other. When the bounce count runs out, the fish deactivates itself and plays a
 * burst effect. An optional shadow transform is kept on the ground directly below the fish.
 */
using UnityEngine;

namespace VALLARIA
{
    public class FishRainProjectile : BulletProjectiles
    {
        [SerializeField] Transform mShadow;
        [SerializeField, NaughtyAttributes.BoxGroup("FishRainProjectile")] private GameObject _VFX_Bounce;
        [SerializeField] private float fGravity = -9.8f;
        [SerializeField] private float raycastDistance = 25f;
        [SerializeField] private float raycastStartHeight = 0.5f;

        /// <summary>
        /// Left empty so the base class's fixed-step update does not run for this projectile.
        /// </summary>
        protected override void FixedUpdate()
        {
        }
        protected override void LateUpdate()
        {
            base.LateUpdate();

            Vector3 velomp = myRigidbody.velocity;
            // Gravity is added once per rendered frame using Time.deltaTime, so the fall depends
            // on frame timing rather than physics steps. At 60 fps with -9.8, vertical speed drops
            // by about 0.163 each frame.
            velomp.y += fGravity * Time.deltaTime;

            myRigidbody.velocity = velomp;

            if (mShadow)
            {
                Vector3 shadowPosMp = transform.position;
                RaycastHit raycastHit;
                // The ray starts raycastStartHeight above the fish so ground at the fish's own
                // height is still found. It ignores triggers and reaches raycastDistance below the
                // fish. On a miss the shadow stays at the fish's position.
                if (Physics.Raycast(
                    transform.position + Vector3.up * raycastStartHeight,
                    Vector3.down,
                    out raycastHit,
                    raycastDistance + raycastStartHeight,
                    GlobalSettings.instance.groundLayers,
                    QueryTriggerInteraction.Ignore))
                {
                    shadowPosMp = new Vector3(transform.position.x, raycastHit.point.y, transform.position.z);
                }
                mShadow.position = shadowPosMp;
            }
        }


        void OnTriggerEnter(Collider other)
        {
            Debug.Log("FishRainProjectile: " + other.name);
            if (other.name == "Floor")
            {
                // Only floor hits use up a bounce; wall hits below just check the current count.
                m_BounceCountBeforeDestroy--;
                if (m_BounceCountBeforeDestroy <= 0)
                {
                    gameObject.SetActive(false);
                    if (mPrefab_VFXWhenHitWall_Disburst != null)
                    {
                        quaveLia.VfxObject vfxMp = quaveLia.VfxManager.Get.PlayInWorld(
                            mPrefab_VFXWhenHitWall_Disburst,
                            quaveLia.VfxManager.Flags.None,
                            this.transform.position);
                        VfxHelper.SetSortProxy(vfxMp, int.MinValue);
                    }
                }
                else
                {
                    Vector3 velomp = myRigidbody.velocity;
                    // Reverses the vertical speed and keeps 90 percent of it. A fish falling at
                    // -10 leaves the floor at 9.
                    velomp.y = -(velomp.y * 0.9f);
                    myRigidbody.velocity = velomp;

                    if (_VFX_Bounce != null)
                    {
                        quaveLia.VfxManager.Get.PlayInWorld(_VFX_Bounce, quaveLia.VfxManager.Flags.FireAndForget, transform.position);
                    }
                }
            }
            else if (other.name.EndsWith("Collision"))
            {
                // A wall destroys the fish only when earlier floor bounces have already brought
                // the count to zero or below.
                if (m_BounceCountBeforeDestroy <= 0)
                {
                    gameObject.SetActive(false);
                    if (mPrefab_VFXWhenHitWall_Disburst != null)
                    {
                        quaveLia.VfxObject vfxMp = quaveLia.VfxManager.Get.PlayInWorld(
                            mPrefab_VFXWhenHitWall_Disburst,
                            quaveLia.VfxManager.Flags.None,
                            this.transform.position);

                        VfxHelper.SetSortProxy(vfxMp, int.MinValue);
                    }
                }
                else
                {
                    Vector3 velomp = myRigidbody.velocity;
                    // The first letter of the wall's name picks the axis. B and F flip z and set x
                    // randomly between -1.5 and 1.51. L and R flip x and set z to a small random
                    // value. Any other first letter leaves the velocity unchanged.
                    switch (other.name[0])
                    {
                        case 'B':   // back
                            velomp.z = -velomp.z;
                            velomp.x = Random.Range(-1.5f, 1.51f);
                            break;
                        case 'F':   // front
                            velomp.z = -velomp.z;
                            velomp.x = Random.Range(-1.5f, 1.51f);
                            break;
                        case 'L':   // left
                            velomp.x = -velomp.x;
                            velomp.z = Random.Range(-0.25f, 0.251f);
                            break;
                        case 'R':   // right
                            velomp.x = -velomp.x;
                            velomp.z = Random.Range(-0.25f, 0.251f);
                            break;
                    }

                    myRigidbody.velocity = velomp;
                }
            }
        }
    }
}
