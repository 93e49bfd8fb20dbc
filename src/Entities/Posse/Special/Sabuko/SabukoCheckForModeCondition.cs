/*
 * Condition that passes when a SabukoEntity's current form equals mForm; any other entity type
 * fails whatever form is chosen.
 */
using UnityEngine;
using VALLARIA;

[System.Serializable]
[CreateAssetMenu(fileName = "SabukoCheckForModeCondition", menuName = "Combos/Conditions/SabukoCheckForModeCondition", order = 1)]
public class SabukoCheckForModeCondition : ComboCondition
{
    public SabukoEntity.Forms mForm;

	public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
	{
		var sabukoME = combatEntity as SabukoEntity;
		if (sabukoME != null)
		{
            return sabukoME._currentForm == mForm;
		}
		return false;
	}
}
