/*
 * Condition that passes when a BossBaseEntity's m_HealthPhase equals nAtPhaseIndex, or exceeds it
 * if CheckThisIsBossPhaseIsGreaterThan is set; any other entity fails.
 */
using UnityEngine;
using VALLARIA;

[System.Serializable]
[CreateAssetMenu(fileName = "BossPhaseCondition", menuName = "Combos/Conditions/BossPhaseCondition", order = 1)]
public class BossPhaseCondition : ComboCondition
{
    public int nAtPhaseIndex = 0;
    public bool CheckThisIsBossPhaseIsGreaterThan = false;

    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
	{
		var bossBaseME = combatEntity as BossBaseEntity;
		if (bossBaseME != null)
		{
            // For example, with nAtPhaseIndex 1, phase 1 passes, phase 2 passes only with the flag
            // set, and phase 0 fails.
            if (bossBaseME.m_HealthPhase == nAtPhaseIndex)
                return true;
            if(CheckThisIsBossPhaseIsGreaterThan && bossBaseME.m_HealthPhase > nAtPhaseIndex)
                return true;
		}
		return false;
	}
}
