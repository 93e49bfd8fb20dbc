using UnityEngine;



namespace VALLARIA
{
    public class Sabuko_Sword_Projectile : BulletProjectiles
    {
        #region MONO
        private void OnTriggerEnter(Collider other)
        {
            string _RequiredSpecialCollisionBoxName = other.name;

            // Only colliders whose name ends in "Collision" stop the projectile. Any other trigger
            // is ignored and the projectile keeps going.
            if (_RequiredSpecialCollisionBoxName.EndsWith("Collision"))
            {
                this.gameObject.SetActive(false);



                // The wall-hit effect is optional. Without a prefab the projectile just vanishes.
                // transform.position is still readable after deactivation.
                if (mPrefab_VFXWhenHitWall_Disburst != null)
                {
                    // Play a fire and forget VFX IN the world
                    quaveLia.VfxObject _VfxObject_Disburst =
                        quaveLia.VfxManager.Get.PlayInWorld(mPrefab_VFXWhenHitWall_Disburst,
                                                                quaveLia.VfxManager.Flags.None,
                                                                transform.position,
                                                                true, mCollisionShape);

                    // Now set it to the lowest priority so it does hide under terrains etc
                    _VfxObject_Disburst.SetSortProxy(int.MinValue);
                }
            }
        }
        #endregion
    }
}
