/*
 * Condition that passes while the entity's ForcePlayEndAnimation flag is set; unlike
 * DodgeCondition, it only reads the flag and never clears it.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "ForcePlayEndingAnimationSetCondition", menuName = "Combos/Conditions/ForcePlayEndingAnimationSetCondition", order = 1)]
public class ForcePlayEndingAnimationSetCondition : ComboCondition
{
    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        return combatEntity.ForcePlayEndAnimation;
    }
}
