/*
 * Applies a consumable item to one character. The stamina heal is a percentage of that character's
 * Stamina stat, after the equip effect manager has had a chance to adjust it. The matching player
 * slot gets any timed special effect and the heal. The item's attribute bonuses are added only the
 * first time that character consumes it. The result is true only when that first-time attribute
 * step ran.
 */
using UnityEngine;

public class Helper_ApplyItemToPlayer : MonoBehaviour
{
    //----------------------------------------------------------------------------------------
    public static bool ApplyItemToPlayer(PlayerCharacters _player, Data_Item itemToUse)
    {
        Data_InventoryItem item = itemToUse as Data_InventoryItem;

        // StaminaRegen is a percentage of the Stamina stat, which is truncated to int.
        // SafetyPinEarringsEffect may change it through ref first. For example, 25 with a stat of
        // 200 heals 25 * 0.01 * 200 = 50.
        float staminaToHeal = item.StaminaRegen;
        VALLARIA.PlayerEquipEffectManager.Instance.SafetyPinEarringsEffect(_player, ref staminaToHeal);
        staminaToHeal = staminaToHeal * 0.01f * (int)VALLARIA.PlayerAttributes.Instance.GetStatValue(VALLARIA.PlayerAttributeEnum.Stamina, (int)_player);

        // Only the first two player slots are searched for the one whose character matches
        // _player. If none matches, the method returns false and nothing is applied.
        for (int i = 0; i < 2; ++i)
        {
            if (PlayerManager.Instance.Players[i] != null
                && PlayerManager.Instance.Players[i].ClassNameToPlayerCharacter == _player)
            {
                UseableSpecialEffect special = item.SpecialEffect;
                float specialEffectDuration = 0f;

                switch (special)
                {
                    case UseableSpecialEffect.InfiniteSP20Seconds:
                        specialEffectDuration = 20f;
                        break;
                    case UseableSpecialEffect.MaxAG20Seconds:
                        specialEffectDuration = 20f;
                        break;
                    case UseableSpecialEffect.SlowBy10Levels30Seconds:
                        specialEffectDuration = 30f;
                        break;
                    // This effect discards the computed heal and uses StartingStamina instead. It
                    // also fills Special to MaxSpecial at once rather than registering a timed
                    // effect.
                    case UseableSpecialEffect.ReplenishStaminaAndSpecial:
                        staminaToHeal = PlayerManager.Instance.Players[i].StartingStamina;
                        PlayerManager.Instance.Players[i].Special = PlayerManager.Instance.Players[i].MaxSpecial;
                        break;
                    default:
                        break;
                }

                //--- apply special effects ---
                if (specialEffectDuration > 0f)
                {
                    // Only the three timed effects reach this call, with 20 or 30 seconds.
                    // Replenish and any other value leave the duration at 0.
                    VALLARIA.PlayerUseableEffectManager.Instance.AddUseableSpecialEffect(PlayerManager.Instance.Players[i].ClassNameToPlayerCharacter, special, specialEffectDuration);
                }

                //--- apply regular item effects ---
                PlayerManager.Instance.Players[i].Stamina += (int)staminaToHeal;

                // The stamina heal and the special effect above apply on every use. Attribute
                // bonuses apply only when this class name has not consumed the item before, and
                // that use is then recorded.
                if (!PlayerGlobalInventory.instance.HaveYouConsumedThis(itemToUse, PlayerManager.Instance.Players[i].ClassName))
                {
                    //----- apply useable attribute effects -----
                    VALLARIA.PlayerAttributes.Instance.Players[(int)_player].AddAttributes(itemToUse as Data_InventoryItem);

                    //----- apply OneTimeUseItem effect and save -----
                    PlayerGlobalInventory.instance.AddToConsumedItems(itemToUse, PlayerManager.Instance.Players[i].ClassName);

                    return true;
                }

                // Reaching this line means the item was consumed before, so false is returned even
                // though stamina was already added.
                return false;
            }
        }

        return false;
    }
}
