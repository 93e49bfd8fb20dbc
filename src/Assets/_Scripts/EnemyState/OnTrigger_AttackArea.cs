/*
 * When another collider enters this trigger, it forces the parent enemy to attack with
 * mAttackType, provided both sides have a Team and the teams differ. An Abobo is held back while
 * it carries a pickup object, or while it stands within half a unit on both x and z of its closest
 * debris location. A missing entity or Team logs an error and does nothing.
 */
using UnityEngine;

namespace VALLARIA
{
    public class OnTrigger_AttackArea : MonoBehaviour
    {
        public AI_MoveToAttackRange.AttackType mAttackType;

        Team mTeam;
        EnemyEnitity mEnemyEntity;



        void Awake()
        {
            // Both are searched on this object and its parents, once. If either is missing, every
            // trigger entry logs an error.
            mEnemyEntity = GetComponentInParent<EnemyEnitity>();
            mTeam = GetComponentInParent<Team>();
        }

        void OnTriggerEnter(Collider other)
        {
            if (mEnemyEntity == null)
            {
                Debug.LogError("Missing mEnemyEntity");
                return;
            }

            if(mTeam == null)
            {
                Debug.LogError("Missing mTeam");
                return;
            }

            // Only the entering collider's own object is checked for a Team, not its parents.
            Team otherteam = other.GetComponent<Team>();
            if (otherteam == null)
            {
                Debug.LogError("Missing other Team");
                return;
            }

            if (mTeam.TeamType == otherteam.TeamType)
            {
                Debug.Log("SameTeam do not do anything");
                return;
            }
		
            if (mEnemyEntity is AboboEntity)
            {
                AboboEntity tempEntity = mEnemyEntity as AboboEntity;
                if (tempEntity.IsCarryingPickupObject())
                {
                    return;
                }
    		
                Transform tempRock = tempEntity.m_DebrisController.GetClosestLocation(tempEntity.transform.position);
                if (tempRock != null)
                {
                    if (tempEntity.transform != null)
                    {
                        Vector3 distance = tempRock.position - tempEntity.transform.position;
                        // For example, a rock 0.3 away on x and 0.4 on z blocks the attack, but
                        // 0.6 on x lets it through.
                        if (Mathf.Abs(distance.x) <= 0.5f && Mathf.Abs(distance.z) <= 0.5f)
                        {
                            return;
                        }
                    }
    			
                }
            }


            mEnemyEntity.ForceAttack(mAttackType);
        }
    }
}
