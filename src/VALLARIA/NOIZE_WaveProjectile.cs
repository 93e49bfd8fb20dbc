/*
 * A wave bullet that ends itself when it collides with a Default-layer object. It stops every
 * child particle system and plays an optional burst effect 1.5 units above its position by
 * default. It then destroys itself after the longest particle lifetime, so particles already
 * emitted can finish.
 */
using UnityEngine;


namespace VALLARIA
{
    public class NOIZE_WaveProjectile : BulletProjectiles
    {
        [SerializeField] private Vector3 _center = Vector3.up * 1.5f;
        void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.layer == LayerMask.NameToLayer("Default"))
            {
                // Starts at zero, so with no child particle systems the object is destroyed
                // without delay. With lifetimes of 0.8 and 1.2 s, the delay is 1.2 s.
                float lifeTime = 0;
                var ptclSyss = this.GetComponentsInChildren<ParticleSystem>();
                foreach (var ptclSys in ptclSyss)
                {
                    float thisLifeTime = ptclSys.main.startLifetime.Evaluate(ptclSys.time);
                    lifeTime = thisLifeTime > lifeTime ? thisLifeTime : lifeTime;
                    // Stopping ends emission while particles already alive keep playing until the
                    // delayed Destroy removes them.
                    ptclSys.Stop();
                }
                if (mPrefab_VFXWhenHitWall_Disburst)
                {
                    quaveLia.VfxObject burstVfx = quaveLia.VfxManager.Get.PlayInWorld(
                        mPrefab_VFXWhenHitWall_Disburst,
                        quaveLia.VfxManager.Flags.FireAndForget,
                        this.transform.position + _center);
                }
                Object.Destroy(this.gameObject, lifeTime);
            }
        }
    }
}
