/*
 * Condition that passes when the entity's combat input has the button chosen by ComboInputs
 * pressed and its direction matches DirectionModifier. Forward and Back are judged against facing
 * by comparing the signs of FacingSign and HorizontalDir, while Up and Down read VerticalDir
 * alone. A zero input on the needed axis fails any directional modifier, while None and any
 * unlisted modifier always pass.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "InputCondition", menuName = "Combos/Conditions/InputCondition", order = 1)]
public class InputCondition : ComboCondition
{
    [Tooltip("Which input is required to pass condition")]
    public ComboInputs ComboInputs;
    [Tooltip("Which input direction modifer is required")]
    public InputDirectionModifier DirectionModifier;

    public InputCondition(ComboInputs comboInputs)
    {
        ComboInputs = comboInputs;
    }

    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        bool retVal = (MatchInput(combatEntity) && MatchModifier(combatEntity));
        return retVal;
    }

    private bool MatchInput(CombatEntity combatEntity)
    {
        // Only the four buttons tested here can pass, so any other ComboInputs value makes the
        // whole condition fail.
        if (ComboInputs == ComboInputs.Quick && combatEntity.CombatInput.Quick)
        {
            return true;
        }
        else if (ComboInputs == ComboInputs.Heavy && combatEntity.CombatInput.Heavy)
        {
            return true;
        }
        else if (ComboInputs == ComboInputs.Special && combatEntity.CombatInput.Special)
        {
            return true;
        }
        else if (ComboInputs == ComboInputs.BackAttack && combatEntity.CombatInput.BackAttack)
        {
            return true;
        }

        return false;
    }

    private bool MatchModifier(CombatEntity combatEntity)
    {
        switch (this.DirectionModifier)
        {
            case InputDirectionModifier.None:
                return true;
            case InputDirectionModifier.Forward:
                // For example, facing right (FacingSign 1) with HorizontalDir 0.5 passes Forward,
                // facing left (-1) needs HorizontalDir below 0, and FacingSign 0 never passes.
                if ((combatEntity.Facing.FacingSign > 0 && combatEntity.CombatInput.HorizontalDir > 0)
                    || (combatEntity.Facing.FacingSign < 0 && combatEntity.CombatInput.HorizontalDir < 0))
                {
                    return true;
                }
                break;
            case InputDirectionModifier.Back:
                // Back mirrors Forward with the input sign flipped, so FacingSign 1 with
                // HorizontalDir -1 passes.
                if ((combatEntity.Facing.FacingSign > 0 && combatEntity.CombatInput.HorizontalDir < 0)
                    || (combatEntity.Facing.FacingSign < 0 && combatEntity.CombatInput.HorizontalDir > 0))
                {
                    return true;
                }
                break;
            case InputDirectionModifier.Up:
                if (combatEntity.CombatInput.VerticalDir > 0)
                {
                    return true;
                }
                break;
            case InputDirectionModifier.Down:
                if (combatEntity.CombatInput.VerticalDir < 0)
                {
                    return true;
                }
                break;
            default:
                return true;
        }
        return false;
    }
}
