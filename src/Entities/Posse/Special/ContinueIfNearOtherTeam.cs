/*
 * Condition that passes whenever IsNearOtherTeam is true, with none of the flag checks the
 * CheckForNearbyOtherTeams variants add.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "ContinueIfNearOtherTeam", menuName = "Combos/Conditions/ContinueIfNearOtherTeam", order = 1)]
public class ContinueIfNearOtherTeam : ComboCondition
{
    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        return combatEntity.IsNearOtherTeam();
    }
}
