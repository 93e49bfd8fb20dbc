/*
 * A bullet projectile type that adds no behaviour of its own.
 */
using UnityEngine;

namespace VALLARIA
{
    public class RikiCombProjectile : BulletProjectiles
    {
        void Start()
        {

        }

        void Update()
        {

        }
    }
}
