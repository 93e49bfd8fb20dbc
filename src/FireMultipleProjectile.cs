/*
 * Spawns one projectile for each configured entry that has a prefab set, at that entry's spawn
 * transform or at this object's, and launches it with the entry's velocity turned into this
 * object's orientation.
 */
using UnityEngine;

public class FireMultipleProjectile : MonoBehaviour
{
    [System.Serializable]
    public class ProjectileData
    {
        public VALLARIA.BulletProjectiles projectilePrefab;

        public Transform spawnPosition;
        public Vector3 velocity;
    }

    [SerializeField] private ProjectileData[] spawnData;

    public void FireProjectiles()
    {
        for (int i = 0; i < spawnData.Length; i++)
        {
            if (spawnData[i].projectilePrefab != null)
            {
                Transform spawnTransform = spawnData[i].spawnPosition ? spawnData[i].spawnPosition : transform;

                VALLARIA.BulletProjectiles projectile =
                    Instantiate(spawnData[i].projectilePrefab, spawnTransform.position, spawnTransform.rotation);

                // Uses this object's rotation, not the spawn point's, so a velocity of (0,0,5)
                // moves along this object's forward axis.
                projectile.SetVelocity(transform.rotation * spawnData[i].velocity);

                projectile.m_BounceCountBeforeDestroy = 2;
                projectile.bInit = true;
                projectile.TurnOnVFXBody(true, false);
            }
        }
    }
}
