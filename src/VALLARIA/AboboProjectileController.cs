/*
 * Spawns projectile prefabs for the CombatEntity found above it in the hierarchy and sets each
 * bullet's team, shooter, velocity and body effect. A facing of -1 mirrors the bullet's X
 * velocity. FireProjectile uses the serialized prefab, offset and velocity and remembers the
 * bullet. FireProjectile_Input takes all of these from the caller instead. Both play the optional
 * muzzle effect at the controller's own position.
 */
using UnityEngine;
using NaughtyAttributes;
using quaveLia;

namespace VALLARIA
{

    public class AboboProjectileController : MonoBehaviour
    {
        CombatEntity _Owner;
        [SerializeField] GameObject m_Prefab_Projectile;
        [SerializeField] private Vector3 vec3_Offset;
        [SerializeField] private bool _reverseOffsetBaseOnFacing = false;
        [SerializeField] public Vector3 vec3_velocity;
        [SerializeField] GameObject m_Prefab_MuzzleWhenFired_OneTime;
        /// <summary>
        /// Only FireProjectile sets this; FireProjectile_Input leaves it unchanged.
        /// </summary>
        public GameObject _MyCreatedBullet { get; set; }

        void Awake()
        {
            // Looked up once, and every bullet fired is credited to this owner.
            _Owner = GetComponentInParent<CombatEntity>();
        }

        public virtual GameObject FireProjectile(int nFacing = 1, TeamType inTeamType = TeamType.Enemy)
        {
            Vector3 spawnPos = transform.position;
            Vector3 offset = vec3_Offset;
            // With mirroring on, X is multiplied by the facing: a facing of -1 turns (2,1,0) into
            // (-2,1,0), and 1 leaves it unchanged.
            if (_reverseOffsetBaseOnFacing == true)
            {
                offset.x = offset.x * nFacing;
            }
            spawnPos += offset;

            // A missing prefab logs an error and returns null before anything is spawned.
            if (m_Prefab_Projectile == null)
            {
                Debug.LogError("Missing Projectile prefab for " + name);
                return null;
            }
            _MyCreatedBullet = Instantiate(m_Prefab_Projectile, spawnPos, transform.rotation);
            // The prefab must carry Team and BulletProjectiles components, because neither lookup
            // is checked.
            Team project_Team = _MyCreatedBullet.GetComponent<Team>();
            project_Team.TeamType = inTeamType;
            BulletProjectiles spawnedItem = _MyCreatedBullet.GetComponent<BulletProjectiles>();
            spawnedItem.SetFiredBy(_Owner);
            spawnedItem.bInit = true;
            Vector3 del = vec3_velocity;
            // Only exactly -1 flips the X velocity. Any other value fires with the configured
            // velocity.
            if (nFacing == -1)
            {
                del.x *= -1;
            }
            spawnedItem.SetVelocity(del);
            spawnedItem.TurnOnVFXBody(true, true);

            //blink
            if (m_Prefab_MuzzleWhenFired_OneTime != null)
            {
                // The muzzle effect sits at the controller, not at the offset spawn point. For
                // left facing its first child is turned 180 degrees about Y, so the effect prefab
                // needs at least one child.
                VfxObject vfxObj = VfxManager.Get.PlayInWorld(m_Prefab_MuzzleWhenFired_OneTime, VfxManager.Flags.None, transform.position);
                if (nFacing == -1)
                    vfxObj.Vfx.transform.GetChild(0).rotation = Quaternion.Euler(0f, 180f, 0f);
                else
                    vfxObj.Vfx.transform.GetChild(0).rotation = Quaternion.identity;
            }
            return _MyCreatedBullet;
        }

        public GameObject FireProjectile_Input(Vector3 vec3_offset, Vector3 vec3_velocity, int nFacing = 1, TeamType inTeamType = TeamType.Enemy, GameObject bulletToCreate = null)
        {
            Vector3 spawnPos = transform.position;
            // The caller's offset is used as given and is not mirrored by facing.
            spawnPos += vec3_offset;

            // bulletToCreate has no fallback to the serialized prefab, so the caller must supply
            // it.
            GameObject bullet = Instantiate(bulletToCreate, spawnPos, transform.rotation);
            Team project_Team = bullet.GetComponent<Team>();
            project_Team.TeamType = inTeamType;
            BulletProjectiles spawnedItem = bullet.GetComponent<BulletProjectiles>();
            spawnedItem.bInit = true;
            spawnedItem.SetFiredBy(_Owner);
            Vector3 del = vec3_velocity;
            if (nFacing == -1)
            {
                del.x *= -1;
            }
            spawnedItem.SetVelocity(del);
            spawnedItem.TurnOnVFXBody(true, true);

            //blink
            if (m_Prefab_MuzzleWhenFired_OneTime != null)
            {
                VfxObject vfxObj = VfxManager.Get.PlayInWorld(m_Prefab_MuzzleWhenFired_OneTime, VfxManager.Flags.None, transform.position);
                if (nFacing == -1)
                    vfxObj.Vfx.transform.GetChild(0).rotation = Quaternion.Euler(0f, 180f, 0f);
                else
                    vfxObj.Vfx.transform.GetChild(0).rotation = Quaternion.identity;
            }
            return bullet;
        }
    }

}
