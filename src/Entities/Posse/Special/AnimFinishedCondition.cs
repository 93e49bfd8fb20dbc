/*
 * A combo condition asset that reports complete only when the entity's animator state matches its
 * animation name and that animation has finished.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "AnimFinishedCondition", menuName = "Combos/Conditions/AnimFinishedCondition", order = 1)]
public class AnimFinishedCondition : ComboCondition
{
    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        bool retVal = false;

        // The && short-circuits, so IsAnimFinished runs only after the name matches. The comboMove
        // argument is ignored.
        if ((combatEntity.DoesAnimNameMatchAnimatorStateInfo() == true) &&
            (combatEntity.IsAnimFinished() == true))
            retVal = true;

        return retVal;
    }
}
