/*
 * Data asset holding two damage settings, one for the arrow head and one for the burst, grouped
 * under one inspector box.
 */
using UnityEngine;

namespace VALLARIA
{
    [CreateAssetMenu(fileName = "SeamstressThreadDamageInfo", menuName = "Data/SeamstressThreadDamageInfo", order = 1)]
    public class SeamstressThreadDamageInfo : ScriptableObject
    {
        [NaughtyAttributes.BoxGroup("Projectile Settings")]
        public DamageInfo mDamageInfo_ArrowHead;

        [NaughtyAttributes.BoxGroup("Projectile Settings")]
        public DamageInfo mDamageInfo_OnBurst;


    }
}
