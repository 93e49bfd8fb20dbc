/*
 * Data asset bundling a projectile's damage info with a list of offset positions used for multiple
 * hits.
 */
using UnityEngine;

namespace VALLARIA
{
    [CreateAssetMenu(fileName = "ProjectileSetting", menuName = "Data/ProjectileSetting", order = 1)]
    public class ProjectileSetting : ScriptableObject
    {
        [NaughtyAttributes.BoxGroup("Projectile Settings")]
        public DamageInfo mDamageInfo;

        [NaughtyAttributes.BoxGroup("Projectile Settings")]
        public Vector3[] MultiHitOffsetLocation;



    }
}
