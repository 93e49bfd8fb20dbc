/*
 * Combo condition that passes exactly when the entity's Puppet reports IsMaster.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "PuppetMaster", menuName = "Combos/Conditions/PuppetMasterCondition", order = 1)]
public class PuppetMasterCondition : ComboCondition
{
    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        return combatEntity.Puppet.IsMaster;
    }
}
