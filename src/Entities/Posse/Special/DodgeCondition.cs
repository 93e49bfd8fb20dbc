/*
 * Condition that passes once per dodge: when IsDodging is set it clears the flag and returns true,
 * so the next check fails until the flag is set again.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "DodgeCondition", menuName = "Combos/Conditions/DodgeCondition", order = 1)]
public class DodgeCondition : ComboCondition
{
    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        if (combatEntity.IsDodging)
        {            
            combatEntity.IsDodging = false;
            return true;
        }
        return false;
    }
}
