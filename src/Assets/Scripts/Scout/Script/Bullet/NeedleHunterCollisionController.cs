/*
 * Attack component on a needle collider that forwards its work to the BulletReflectiveController
 * found on itself or a parent. Damage comes from that controller's projectile setting, and every
 * hit, kill or block plays the controller's player-hit sound and sends the needle back to its
 * start. Each FixedUpdate moves its rigidbody to the position it already has.
 */
using UnityEngine;
using RalleLio;
using VALLARIA;
namespace VALLARIA
{
    public class NeedleHunterCollisionController : MonoBehaviour, IAttacking
    {

        #region render and init functions

        BulletReflectiveController mBulletReflectController;
        Rigidbody myRidgidBody;
        void Awake()
        {
            // Found in Awake; every later member depends on it, so a missing controller makes them
            // throw.
            mBulletReflectController = GetComponentInParent<BulletReflectiveController>();

            myRidgidBody = GetComponent<Rigidbody>();
        }

        void FixedUpdate()
        {
            myRidgidBody.MovePosition(myRidgidBody.position);
        }

       
        #endregion

        //=============================================================================
        #region IAttacking implementation

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public DamageInfo GetDamageInfo(Transform _victim)
        {
            // A new hit id is taken before each damage query, so repeated queries carry different
            // ids.
            HitId = UniqueHitId.GetId();
            return mBulletReflectController.GetProjectileSetting().mDamageInfo.Get(this);
        }

        public void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {
            mBulletReflectController.PlayHitPlayerSFXAndVFX();
        }

        public void KilledSomething(IDamageable victim, DamageInfo damageInfo)
        {
            mBulletReflectController.PlayHitPlayerSFXAndVFX();
        }

        public void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
        {
            mBulletReflectController.PlayHitPlayerSFXAndVFX();
        }

        public bool Unblockable
        {
            get;
            set;
        }

        public int HitId
        {
            get;
            set;
        }

        public bool CheckZPosition
        {
            get { return true; }
        }

        public GameObject HitVfx()
        {
            // Uses the same player-hit prefab the controller returns from its own HitVfx.
            return mBulletReflectController.GetVFXHitPlayer();
        }
        #endregion
    }
}
