/*
 * Condition that passes only for a Player. It passes at once if DebugIgnoreSpecialValue is set,
 * and otherwise needs a given ComboMove plus either an active infinite-SP equip or usable effect,
 * or enough Special meter.
 */
using UnityEngine;
using VALLARIA;

[System.Serializable]
[CreateAssetMenu(fileName = "HasSpecialMeter", menuName = "Combos/Conditions/HasSpecialMeter", order = 1)]
public class HasSpecialMeter : ComboCondition
{
    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        var player = combatEntity as Player;
        if (!player)
        {
            return false;
        }

        if (combatEntity.DebugIgnoreSpecialValue)
        {
            return true;
        }

        var playchar = combatEntity.ClassNameToPlayerCharacter;
        var infiniteSP = PlayerEquipEffectManager.Instance.IsInEffect(playchar, EquipEffect.InfiniteSP) ||
            PlayerUseableEffectManager.Instance.IsInEffectSpecial(playchar, UseableSpecialEffect.InfiniteSP20Seconds);
        Debug.LogFormat("infiniteSP {0}", infiniteSP);
        // The comparison is strict: with a SpecialCost of 20, Special 20 fails and 21 passes. A
        // null comboMove fails even with infinite SP.
        return (comboMove != null && (infiniteSP || player.Special > comboMove.ToMove.SpecialCost));
    }
}
