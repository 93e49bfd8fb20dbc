/*
 * Condition that defers to CanFireForceField for a YamadaEntity and fails for every other entity
 * type.
 */
using UnityEngine;
using VALLARIA;

[System.Serializable]
[CreateAssetMenu(fileName = "Yamada_CanFireForceField_Condition", menuName = "Combos/Conditions/Yamada_CanFireForceField_Condition", order = 1)]
public class Yamada_CanFireForceField_Condition : ComboCondition
{
	public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
	{
        var yamadaEntity = combatEntity as YamadaEntity;
        if(yamadaEntity != null)
        {
            return yamadaEntity.CanFireForceField();
        }
        return false;
	}
}
