/*
 * Combo condition that compares the configured flag with a SabukoEntity's current phase-change
 * state; for any other entity type it logs an error and returns false.
 */
using UnityEngine;
using VALLARIA;

[System.Serializable]
[CreateAssetMenu(fileName = "PhaseChangeCondition", menuName = "Combos/Conditions/PhaseChangeCondition", order = 1)]
public class PhaseChangeCondition : ComboCondition
{
    public bool isPhaseChanging;

    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        SabukoEntity sabuko = combatEntity as SabukoEntity;
        if(sabuko!=null)
        {
            return (isPhaseChanging == sabuko.IsPhaseChanging());
        }
        Debug.LogError("This is for Sabuko Only");
        return false;
    }
}
