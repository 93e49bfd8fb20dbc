/*
 * Pluggable effects applied when a player picks up a dropped entity. The abstract base answers
 * CanApply with true and does nothing on Apply, so subclasses override only what they need. The
 * health drop refuses a missing or full-stamina player and restores a fraction of starting
 * stamina. The quest-item drop resolves its item by name once the inventory database exists, gives
 * it to a random alive player, fires a pickup event and may later grant a quest reward.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{
    public abstract class InteractEntity_DropBehavior : MonoBehaviour
    {
        public virtual bool CanApply(int _playerID, bool _makeSound = false) { return true; }

        public virtual void Apply(int _playerID) { }
    }

    public class InteractEntity_DropHealth : InteractEntity_DropBehavior
    {
        [BoxGroup("Behavior")]
        [SerializeField]
        [Range(0f, 1f)]
        private float m_healPercentage;

        [SerializeField]
        [FMODUnity.EventRef]
        private string m_noPickupSFX;

        private void ApplyHeal(Player _player)
        {
            // Example: StartingStamina 100 and m_healPercentage 0.25 give 25 before equip effects
            // adjust it.
            float healAmount = _player.StartingStamina * m_healPercentage;

            // Passed by ref so an active earring effect can change the amount before it is
            // applied.
            PlayerEquipEffectManager.Instance.SafetyPinEarringsEffect(_player.ClassNameToPlayerCharacter, ref healAmount);

            // The result is clamped to 0..StartingStamina and truncated to int; e.g. Stamina 90
            // plus 25 becomes 100.
            _player.Stamina = (int)Mathf.Clamp((_player.Stamina) + healAmount, 0f, _player.StartingStamina);
        }

        public override bool CanApply(int _playerID, bool _makeSound = false)
        {
            Player player = PlayerManager.Instance.Players[_playerID];

            if (player == null || player.StaminaPercent == 1f)
            {
                if (_makeSound)
                {
                    // The no-pickup sound plays at the world origin, and only when the caller asks
                    // for it.
                    RCGAudio.instance.PlayOneShot(m_noPickupSFX, new Vector3());
                }
                return false;
            }

            return true;
        }

        public override void Apply(int _playerID)
        {
            Player player = PlayerManager.Instance.Players[_playerID];

            if (player == null)
            {
                return;
            }

            ApplyHeal(player);

            UI_HUDManager.Instance.UpdatePlayerHUD();
        }
    }

    public class InteractEntity_DropQuestItem : InteractEntity_DropBehavior
    {
        [SerializeField]
        private string _itemName;

        [ReadOnly][SerializeField]
        private Data_Item _item;

        [SerializeField]
        private RCG_Event _eventOnPickup;

        [SerializeField]
        private bool _tryGiveReward;
        [SerializeField]
        private Quest_GivePlayerReward _rewardGiver;

        [SerializeField]
        private bool _2SecondWait = true;

        public override void Apply(int _playerID)
        {
            // The _playerID argument is not used; the item goes to a random alive player instead.
            Player player = PlayerManager.Instance.GetRandomAlivePlayer();

            if (player)
            {
                 PlayerGlobalInventory.instance.ReceiveItem(player.ClassNameToPlayerCharacter, _item);
            }

            // The pickup event and the reward check run even when no player is alive to receive
            // the item.
            EventManager.instance.CallEvent(_eventOnPickup);

            StartCoroutine(CoCheckGiveReward());
        }

        protected IEnumerator CoCheckGiveReward()
        {
            // Waits use unscaled real time, so a paused or slowed timeScale does not delay the
            // reward.
            if(_2SecondWait)
            {
                yield return new WaitForSecondsRealtime(2.0f);
            }
            else
            {
                yield return new WaitForSecondsRealtime(0.25f);
            }

            if (_tryGiveReward)
            {
                _rewardGiver.TryGiveReward(false);
            }
        }

        protected IEnumerator CoWaitForInventoryDatabase()
        {
            while (InventoryDatabase.instance == null)
            {
                // Polls once per frame until the database singleton appears, then resolves the
                // item.
                yield return new WaitForEndOfFrame();
            }

            _item = InventoryDatabase.instance.GetItem(_itemName);
        }

        protected void OnEnable() 
        {
            // Until the database exists _item keeps its serialized value, so an Apply before then
            // gives whatever that holds.
            if (InventoryDatabase.instance == null)
            {
                StartCoroutine(CoWaitForInventoryDatabase());
            }
            else
            {
                _item = InventoryDatabase.instance.GetItem(_itemName);
            }
        }
    }
}
