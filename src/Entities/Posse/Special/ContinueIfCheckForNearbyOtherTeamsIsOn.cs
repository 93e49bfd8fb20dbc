/*
 * Condition that passes exactly when the entity's CheckForNearbyOtherTeams flag is set, without
 * measuring any distance itself.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "ContinueIfCheckForNearbyOtherTeamsIsOn", menuName = "Combos/Conditions/ContinueIfCheckForNearbyOtherTeamsIsOn", order = 1)]
public class ContinueIfCheckForNearbyOtherTeamsIsOn : ComboCondition
{
	public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
	{
		if (combatEntity.CheckForNearbyOtherTeams)
		{
			return true;
		}
		return false;
	}
}
