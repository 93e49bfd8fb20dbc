/*
 * Base condition asset whose default IsComplete returns false, so a subclass must override it to
 * ever pass.
 */
using System;
using UnityEngine;

[Serializable]
public class ComboCondition : ScriptableObject
{
    public virtual bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        return false;
    }
}
