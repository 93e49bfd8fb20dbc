/*
 * Handles bullets meeting an out-of-bounds wall. The 2D overload logs every collider and
 * deactivates those named with the Seamstress bullet prefix, while the 3D overload passes the
 * collision response's name to the bullet's own wall handler.
 */
using System;
using UnityEngine;
using VALLARIA;

namespace VALLARIA
{
    public class OutOfBoundWallForBullets : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        public void DisableBullet(Collider2D other)
        {
            Debug.LogFormat("DisableBullet 2D name = {0}", other.name);
            if (other.name.StartsWith("Seamstress_BulletHell_Projectiles"))
            {
                other.gameObject.SetActive(false);
            }
        }
        public void DisableBullet(CollisionResponse collisionResponse, Collider other)
        {
            if (other.name.StartsWith("Seamstress_BulletHell_Projectiles"))
            {
                BulletProjectiles bullet = other.GetComponent<BulletProjectiles>();
                // Objects that match the name prefix but have no BulletProjectiles component are
                // ignored.
                if (bullet != null)
                {
                    bullet.WhenColidedWithWall(collisionResponse.name);
                }
            }
        }
    }
}
