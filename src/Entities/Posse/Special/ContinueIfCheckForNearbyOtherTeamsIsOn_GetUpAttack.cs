/*
 * Condition that passes only for an EnemyEnitity that has CheckForNearbyOtherTeams and
 * _CanDoGetupAttack set, no pending or forced stun, a nearby other team, and is not a recruit
 * assist. The checks run in that order, and the first failing one returns false.
 */
using UnityEngine;
using VALLARIA;

[System.Serializable]
[CreateAssetMenu(fileName = "ContinueIfCheckForNearbyOtherTeamsIsOn_GetUpAttack", menuName = "Combos/Conditions/ContinueIfCheckForNearbyOtherTeamsIsOn_GetUpAttack", order = 1)]
public class ContinueIfCheckForNearbyOtherTeamsIsOn_GetUpAttack : ComboCondition
{
	public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
	{
		var enemyME = combatEntity as EnemyEnitity;
		if (enemyME == null)
			return false;

		if (combatEntity.CheckForNearbyOtherTeams == false)
			return false;

		if (enemyME._CanDoGetupAttack == false)
			return false;

		if (enemyME.Stun.StunPending == true)
			return false;

		if (enemyME.Stun._ForceStun == true)
			return false;

		if (enemyME.IsNearOtherTeam() == false)
			return false;

		if (enemyME.IsRecruitAssistEntity())
			return false;

		return true;
	}
}
