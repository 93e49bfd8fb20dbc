/*
 * Keeps a child collider pinned to its parent GrenadeProjectile and turns its collisions into
 * ground or wall events on that projectile. The ground event fires at most once between LateUpdate
 * calls, while each wall hit uses up a bounce. A contact normal with y of at least 0.5 counts as
 * ground; every other contact, ceilings included, counts as a wall.
 */
using UnityEngine;

namespace VALLARIA
{
    public class FishRainController_OnCollider : MonoBehaviour
    {
        GrenadeProjectile fishRainProjectile;
        Rigidbody _myRidgidbody;
        bool bHitGroundThisFrame;

        void Awake()
        {
            fishRainProjectile = GetComponentInParent<GrenadeProjectile>();
            _myRidgidbody = GetComponent<Rigidbody>();
        }

        void LateUpdate()
        {
            // Snapping the local position back to zero and moving the rigidbody there stops
            // physics from pushing the collider away from its parent. The per-frame ground flag is
            // cleared here.
            transform.localPosition = Vector3.zero;
            _myRidgidbody.MovePosition(this.transform.position);

            bHitGroundThisFrame = false;
        }

        void OnCollisionEnter(Collision collision)
        {
            Vector3 normals = collision.contacts[0].normal;

            bool bHitGround = false;
            bool bHitWall = false;

            if (normals.y >= 0.5f)
            {
                bHitGround = true;
            }
            else
            {
                bHitWall = true;
            }


            if (bHitGround && !bHitGroundThisFrame)
            {
                fishRainProjectile.CollideWithGround();
                bHitGroundThisFrame = true;
            }

            if (bHitWall)
            {
                // The side or front/back wall event below still fires after TurnOffGameObject when
                // the count reaches zero.
                fishRainProjectile.m_BounceCountBeforeDestroy--;
                if (fishRainProjectile.m_BounceCountBeforeDestroy <= 0)
                {
                    fishRainProjectile.TurnOffGameObject();
                }

                // check which wall
                if (Mathf.Abs(normals.x) >= 0.5f)
                {
                    fishRainProjectile.CollideWithSideWall();
                }
                else
                {
                    fishRainProjectile.CollideWithBackFrontWall();
                }
            }
        }

        void Start()
        {
        }

        void Update()
        {
        }
    }
}
