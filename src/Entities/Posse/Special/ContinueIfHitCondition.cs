/*
 * Condition that passes exactly when the entity's HasHitDuringCurrentMove reports true.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "ContinueIfHit", menuName = "Combos/Conditions/ContinueIfHitCondition", order = 1)]
public class ContinueIfHitCondition : ComboCondition
{
    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        return combatEntity.HasHitDuringCurrentMove();
    }
}
