/*
 * Condition that passes when the current enemy target is lying, can be ground hit and cannot die,
 * and is within Tolerance of this entity on X and Z, each checked on its own. Tolerance.y is not
 * read.
 */
using UnityEngine;

namespace VALLARIA
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "EnemyLie", menuName = "Combos/Conditions/EnemyLieCondition", order = 1)]
    public class EnemyLieCondition : ComboCondition
    {
        public Vector3 Tolerance = new Vector3(0.4f, 0, 0.2f);

        public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
        {
            var enemyTarget = combatEntity.GetEnemyTarget();

            if (enemyTarget != null)
            {
                if (enemyTarget.IsLying && enemyTarget.CanBeGroundhit && !enemyTarget.CanDie())
                {

                    // X is tested first and Z only if X passes, with both limits inclusive. With
                    // the default Tolerance of 0.4 and 0.2, a target 0.3 away on X and 0.25 away
                    // on Z fails on Z.
                    float fDistX = Mathf.Abs(combatEntity.transform.position.x - enemyTarget.transform.position.x);
                    if (fDistX <= Tolerance.x)
                    {

                        float fDistZ = Mathf.Abs(combatEntity.transform.position.z - enemyTarget.transform.position.z);
                        if (fDistZ <= Tolerance.z)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
