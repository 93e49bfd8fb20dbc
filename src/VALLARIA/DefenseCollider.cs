/*
 * Handles attacks that reach this defensive collider. Awake caches this object's collider and
 * several components from its parents. On trigger enter, a collider with an IAttacking in its
 * parents is accepted unless it is tagged Throw or KnockDown, and the hit is then passed to the
 * parent IDamageable's ValidateHit. A second handler adds more checks. It drops hits from the same
 * team and throws, then counts hits down. When the count runs out it calls the controller's
 * reflect reaction; until then it plays a no-damage effect and sound.
 */
using UnityEngine;
using quaveLia;

namespace VALLARIA
{
    public class DefenseColliderSeamstressFlying : MonoBehaviour
    {
        /// <summary>
        /// Chooses the second handler's response. Only NeedleHunterDamage counts hits; None and
        /// HurtHP always give the no-damage feedback.
        /// </summary>
        private enum WhatToDoOnHit
        {
            None,
            HurtHP,
            NeedleHunterDamage,
        }

        private SeamstressController _SeamstressController;
        [SerializeField]
        private WhatToDoOnHit _whatToDoOnHit = WhatToDoOnHit.NeedleHunterDamage;
        [SerializeField]
        private int _HitUntilNeedleHunterReactionMax = 5;
        /// <summary>
        /// Counts down once per accepted hit in the second handler. With the default of 5, hits one
        /// to four give feedback and the fifth calls the reflect reaction.
        /// </summary>
        private int _HitUntilNeedleHunterReaction = 5;

        [SerializeField]
        GameObject mPrefab_VFX_HitByPlayer_NoDamage = null;
        [SerializeField]
        [FMODUnity.EventRef]
        string mSFX_HitByPlayer_NoDamage = null;
        RalleLio.CollisionShape mCollisionShape;
        SeamstressEnitity mSeamstressEntity;
        CombatEntity mCombatEntity;
        private void Awake()
        {
            mCollisionShape = GetComponentInParent<RalleLio.CollisionShape>();
            mSeamstressEntity = GetComponentInParent<SeamstressEnitity>();
            mCombatEntity = GetComponentInParent<CombatEntity>();
            // Starts the counter from the inspector value instead of the field's initializer.
            _HitUntilNeedleHunterReaction = _HitUntilNeedleHunterReactionMax;
            _SeamstressController = GetComponentInParent<SeamstressController>();
            _myCollider = GetComponent<Collider>();
            // The damageable comes from the parents, but the collider is taken from this object
            // only.
            _myDamagable = GetComponentInParent<IDamageable>();
        }

        IDamageable _myDamagable;
        Collider _myCollider;

        private void OnTriggerEnter(Collider other)
        {
            IAttacking otherAttacker = other.GetComponentInParent<IAttacking>();
            // Colliders with no attacker in their parents are ignored before any tag check.
            if (otherAttacker == null)
            {
                return;
            }

            // Throw and KnockDown tags drop the hit. Every other tag, including untagged, goes to
            // validation.
            switch (other.tag)
            {
                case "Throw":
                    break;
                case "KnockDown":
                    break;
                default:
                    {
                        bool bResult = Attemp_Hit(other, otherAttacker);
                    }
                    break;
            }
        }
        private void OnTriggerEnter_Legacy(Collider other)
        {
            IAttacking otherAttacker = other.GetComponentInParent<IAttacking>();
            if (otherAttacker == null)
            {
                return;
            }

            Team x_otherTeam = other.GetComponentInParent<Team>();
            Team x_EntityTeam = GetComponentInParent<Team>();

            // A missing Team on either side drops the hit rather than treating it as hostile.
            if (x_otherTeam == null || x_EntityTeam == null)
            {
                return;
            }
            if (x_otherTeam.TeamType == x_EntityTeam.TeamType)
            {
                return;
            }

            if (other.CompareTag("Throw"))
            {
                return;
            }

            // BUT we are not doing damage, instead we are hitting the thread
            mCombatEntity.LastHitPosition.SetPositionFromColliders(other, GetComponent<Collider>());

            //Note: This script will work in conjuction w/needle hunter and also will work w/o needle hunter
            bool bIfOverrideHit = true;
            // Override means play the no-damage feedback. Hitting the thread means call the
            // reflect reaction. The two are mutually exclusive here.
            bool bIfHitThread = false;

            switch (_whatToDoOnHit)
            {
                case WhatToDoOnHit.None:
                    break;
                case WhatToDoOnHit.HurtHP:
                    break;
                case WhatToDoOnHit.NeedleHunterDamage:
                    {
                        _HitUntilNeedleHunterReaction--;
                        if (_HitUntilNeedleHunterReaction <= 0)
                        {
                            bIfOverrideHit = false;
                            bIfHitThread = true;
                        }
                    }
                    break;
            }

            if (bIfOverrideHit == true)
            {
                // Plays at the hit point recorded just above from both colliders.
                VfxManager.Get.PlayInWorld(mPrefab_VFX_HitByPlayer_NoDamage, VfxManager.Flags.None, mCombatEntity.LastHitPosition.Get(), true);
                RCGAudio.instance.PlayOneShot(mSFX_HitByPlayer_NoDamage, transform.position);
            }

            if (bIfHitThread == true)
            {
                _SeamstressController.HitByBulletReflect_OnCall();
            }
        }

        /// <summary>
        /// Asks this object's own damageable to validate the hit. It passes the other collider,
        /// this collider, the attacker, and itself as the target, and returns that verdict.
        /// </summary>
        private bool Attemp_Hit(Collider other, IAttacking inOtherIAttacker)
        {
            IDamageable iOtherDamagable = _myDamagable;
            IAttacking iOtherAttacker = inOtherIAttacker;
            bool bHitResult = iOtherDamagable.ValidateHit(other, _myCollider, iOtherAttacker, _myDamagable);
            return bHitResult;
        }
    }//end class

}//end namespace
