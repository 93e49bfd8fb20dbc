/*
 * Describes one combo branch: a target move, its priority, an AI follow-up value and a list of
 * condition assets. Evaluate passes only when every condition passes, so an empty list always
 * passes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

[Serializable]
public class ComboMove
{
    [ReadOnly]
    public string MoveName;

    public MoveDescription ToMove;

    public int Priority = 0;

    public float AI_Followup = 0;

    public List<ComboCondition> Conditions = new List<ComboCondition>();

    public bool Evaluate(CombatEntity combatEntity)
    {
        foreach (ComboCondition condition in Conditions)
        {
            // Checking stops at the first failure, so later conditions are not run; a condition
            // with side effects, such as DodgeCondition clearing IsDodging, only fires when every
            // condition before it passed.
            if (!condition.IsComplete(combatEntity, this))
            {
                return false;
            }
        }

        return true;
    }

    public void SetName()
    {
        // MoveName is read-only in the inspector and is refreshed from ToMove here, or set empty
        // when ToMove is null.
        MoveName = ToMove != null ? ToMove.MoveName : string.Empty;
    }

    public void CopyValues(ComboMove _copy)
    {
        MoveName = _copy.MoveName;
        ToMove = _copy.ToMove;
        Priority = _copy.Priority;
        AI_Followup = _copy.AI_Followup;

        // A new list means later edits to either move's Conditions leave the other alone; the
        // condition assets themselves are shared, not cloned.
        Conditions = new List<ComboCondition>();

        for (int i = 0; i < _copy.Conditions.Count; ++i)
        {
            Conditions.Add(_copy.Conditions[i]);
        }
    }
}
