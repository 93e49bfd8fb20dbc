/*
 * Combo condition that is met once the entity's wall-jump percent reaches 1.0; values above 1 also
 * pass, while 0.99 returns false.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "JumpToWallPercentFinishCondition", menuName = "Combos/Conditions/JumpToWallPercentFinishCondition", order = 1)]
public class JumpToWallPercentFinishCondition : ComboCondition
{
    public bool isPhaseChanging;

    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        
        if(combatEntity._WallJumpPercent >= 1.0)// I want 100 % not 99
        {
            return true;
        }
        return false;
    }
}
