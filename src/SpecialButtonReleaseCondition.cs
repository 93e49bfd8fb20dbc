using UnityEngine;


[System.Serializable]
[CreateAssetMenu(fileName = "SpecialButtonReleaseCondition", menuName = "Combos/Conditions/SpecialButtonReleaseCondition", order = 1)]
public class SpecialButtonReleaseCondition : ComboCondition
{
    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        //This is for Player Only
        if (combatEntity.CombatInput as PlayerInput != null)
        {
            // Stays true for as long as the button is up, not only on the release frame.
            return !(combatEntity.CombatInput as PlayerInput).SpecialHold;
        }
        return false; //this is for the player only
    }
}
