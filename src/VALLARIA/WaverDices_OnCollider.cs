/*
 * Collision relay for a die's physics body that reports ground hits and wall bounces to the
 * WaverDie on a parent object. FixedUpdate snaps the body back to its parent's origin each step
 * and clears the once-per-step ground flag.
 */
using VALLARIA;
using UnityEngine;

namespace VALLARIA
{
    public class WaverDices_OnCollider : MonoBehaviour
    {
        WaverDie fishRainProjectile;
        Rigidbody _myRidgidbody;
        bool bHitGroundThisFrame = false;

        private void Awake()
        {
            fishRainProjectile = GetComponentInParent<WaverDie>();
            _myRidgidbody = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            transform.localPosition = Vector3.zero;
            _myRidgidbody.MovePosition(transform.position);
            bHitGroundThisFrame = false;
        }

        private void OnCollisionEnter(Collision collision)
        {
            Vector3 contactNormal = collision.contacts[0].normal;

            bool hitGround = false;
            bool hitSide = false;

            // A normal with |y| above 0.9 counts as ground, which includes ceilings; anything else
            // is a wall, e.g. (0.7, 0.7, 0) is a side hit.
            if (contactNormal.y > 0.9f || contactNormal.y < -0.9f)
            {
                hitGround = true;
            }
            else
            {
                hitSide = true;
            }

            // At most one ground report per physics step, even if several contacts arrive in that
            // step.
            if (hitGround && !bHitGroundThisFrame)
            {
                fishRainProjectile.CollideWithGround();
                bHitGroundThisFrame = true;
            }

            if (hitSide)
            {
                fishRainProjectile.m_BounceCountBeforeDestroy--;
                if (fishRainProjectile.m_BounceCountBeforeDestroy <= 0)
                {
                    fishRainProjectile.TurnOffGameObject();
                }

                // Mostly-X normals are side walls and the rest are back or front walls; e.g. (0.3,
                // 0, 0.95) reports a back/front wall. The wall callback still runs after the
                // bounce count reaches zero.
                if (Mathf.Abs(contactNormal.x) >= 0.5f)
                {
                    fishRainProjectile.CollideWithSideWall();
                }
                else
                {
                    fishRainProjectile.CollideWithBackFrontWall();
                }
            }
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
