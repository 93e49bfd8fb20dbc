/*
 * Condition that always returns false, so any ComboMove listing it can never evaluate true.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "FailCondition", menuName = "Combos/Conditions/FailCondition", order = 1)]
public class FailCondition : ComboCondition
{
    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        return false;
    }
}
