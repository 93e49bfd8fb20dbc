/*
 * Combo condition that passes for a Player when the global unlock-all tweak is on, or when that
 * player's move inventory holds an acquired item whose name matches the configured move; any
 * non-player entity fails.
 */
using UnityEngine;
using VALLARIA;

[System.Serializable]
[CreateAssetMenu(fileName = "MoveUnlockedCondition", menuName = "Combos/Conditions/MoveUnlockedCondition", order = 1)]
public class MoveUnlockedCondition : ComboCondition {

    [SerializeField]
    private string _moveName;


	public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        Player player = combatEntity as Player;
        if (player == null)
            return false;

        if(Singleton<GameplayTweaks>.instance.UnlockAllMoves)
        {
            return true;
        }
        else
        {
            // The inventory is picked by the player's character enum, and Find gives null when no
            // item has this name.
            var move = PlayerGlobalInventory.instance.PlayerInventories[(int)player.ClassNameToPlayerCharacter].MoveInventory.Items.Find(x => x.ItemName == _moveName);
            // A missing item counts as locked.
            return move != null && ((Data_MovesItem)move).Acquired;
        }
    }
}
