/*
 * An attack entity that is marked unblockable in Awake and takes its damage from the arrow-head
 * entry of _ThreadDamageInfo. It draws a new hit id at each enable and again on every
 * GetDamageInfo call, so each damage query carries its own id. The hit, kill and block callbacks
 * do nothing, and HitVfx supplies no effect.
 */
using UnityEngine;

namespace VALLARIA
{
    public class NeedleStich_NeedleAttack : Entity, IAttacking
    {

        #region Thread Mechanic

        [SerializeField]
        SeamstressThreadDamageInfo _ThreadDamageInfo = null;
        #endregion
        #region render and init functions
        protected override void Awake()
        {
            base.Awake();
            // Set after base.Awake, so the value holds once initialisation finishes; the public
            // setter can still change it later.
            Unblockable = true;
        }

        void OnEnable()
        {
            HitId = UniqueHitId.GetId();
        }

        #endregion

        //=============================================================================
        #region IAttacking implementation
        [SerializeField]
        DamageInfo mDamageInfo = null;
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

        public DamageInfo GetDamageInfo(Transform _victim)
        {
            HitId = UniqueHitId.GetId();
            // Throws if _ThreadDamageInfo is not assigned in the inspector.
            return _ThreadDamageInfo.mDamageInfo_ArrowHead.Get(this);
        }

        public GameObject GetGameObject()
        {
            return gameObject;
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
        #endregion
    }
}
