/*
 * Acts as the attacker for the thread's damage. It is always unblockable and requires the Z
 * position check, and it takes a new hit id on each enable and on each damage query, with damage
 * built from the burst entry of _ThreadDamageInfo. Its hit and kill callbacks do nothing, and it
 * supplies no hit effect.
 */
using UnityEngine;
using DG.Tweening;
using VALLARIA;

namespace VALLARIA
{
    public class NeedleStich_TreadAttack : Entity, IAttacking
    {
        [SerializeField]
        private SeamstressThreadDamageInfo _ThreadDamageInfo;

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
            get
            {
                return true;
            }
        }

        [SerializeField]
        private DamageInfo mDamageInfo;

        protected override void Awake()
        {
            base.Awake();
            Unblockable = true;
        }

        private void OnEnable()
        {
            HitId = UniqueHitId.GetId();
        }

        public DamageInfo GetDamageInfo(Transform _victim)
        {
            // Each query takes a new id from UniqueHitId instead of reusing the one taken in
            // OnEnable.
            HitId = UniqueHitId.GetId();
            return _ThreadDamageInfo.mDamageInfo_OnBurst.Get(this);
        }

        public GameObject GetGameObject()
        {
            return base.gameObject;
        }

        public void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {
        }

        public void KilledSomething(IDamageable victim, DamageInfo damageInfo)
        {
        }

        public void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
        {
        }

        public GameObject HitVfx()
        {
            return null;
        }
    }
}
