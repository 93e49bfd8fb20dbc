/*
 * Condition asset with a KeyCode field whose IsComplete always returns false, so a ComboMove
 * listing it never evaluates true.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "DebugKeyupCondition", menuName = "Combos/Conditions/DebugKeyupCondition", order = 1)]
public class DebugKeyupCondition : ComboCondition
{
    public KeyCode _Keycode = KeyCode.None;

    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        return false;
    }
}
