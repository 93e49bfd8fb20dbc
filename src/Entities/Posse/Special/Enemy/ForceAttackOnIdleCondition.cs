/*
 * Condition that passes when an EnemyEnitity's IsForceAttackOnIdle result equals
 * _IsForceAttackOnIdleCondition, so with the field left false it passes while forcing is off; any
 * other entity type fails.
 */
using UnityEngine;

namespace VALLARIA
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "ForceAttackOnIdleCondition", menuName = "Combos/Conditions/ForceAttackOnIdleCondition", order = 1)]
    public class ForceAttackOnIdleCondition : ComboCondition
    {
        public bool _IsForceAttackOnIdleCondition = false;

        public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
        {
            EnemyEnitity enemyME = combatEntity as EnemyEnitity;
            if (enemyME != null)
            {
                return enemyME.IsForceAttackOnIdle() == _IsForceAttackOnIdleCondition;
            }

            return false;
        }
    }
}
