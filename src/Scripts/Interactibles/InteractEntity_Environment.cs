/*
 * Implements a world object that, when interacted with, either gives a quest requirement item or
 * completes a finished quest, then shows a replacement sprite and stops accepting interaction.
 * Start resolves the object to give by name from _itemDatabase, Interact branches on its runtime
 * type, and ResetInteract makes the item available again.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace VALLARIA
{
    public class InteractEntity_Environment : InteractEntity
    {
        public enum EnvironmentInteractTypes
        {
            VendingMachine,
            Poster,
            Ball,
            Box
        }

        [Header("Environment Entity Values")]
        [SerializeField] private EnvironmentInteractTypes _interactType;
        [SerializeField] private Sprite _replacementSprite;
        [SerializeField] private Data_InventoryDatabase _itemDatabase;
        [SerializeField] private string _objectToGiveName;
        [SerializeField] private bool _useItemPickupUI;

        /// <summary>
        /// Allows the requirement item to be handed out; ResetInteract sets it back to true.
        /// </summary>
        private bool _canPickup = true;
        private Data_Item _objectToGive;

        public System.Action<EnvironmentInteractTypes> OnEnvironmentInteractedWith;

        public EnvironmentInteractTypes InteractType => _interactType;

        public override void ResetInteract()
        {
            base.ResetInteract();

            _canPickup = true;
        }


        public override void Interact(int _player, out bool _successfulInteract)
        {

            if (_canInteract)
            {
                // The requirement item goes to the player's inventory and its result is kept in
                // _canPickup. Either way the object stops accepting interaction and reports
                // success, overwriting the value from base.Interact.
                if (_objectToGive is Data_QuestItemRequirement)
                {
                    if (_canPickup)
                    {
                        _canPickup = PlayerGlobalInventory.instance.ReceiveItem(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter, _objectToGive);

                        if (OnEnvironmentInteractedWith != null)
                            OnEnvironmentInteractedWith(_interactType);

                        base.Interact(_player, out _successfulInteract);

                        EventManager.instance.CallEvents(_onInteractEvents);
                        RCGAudio.instance.PlayOneShot(_onInteractSound, Vector3.zero);

                        if (_useItemPickupUI)
                        {
                            var itemPickupList = new List<UI_ItemPickup.ItemPickupDisplay>();
                            itemPickupList.Add(new UI_ItemPickup.ItemPickupDisplay(_objectToGive, 0, UI_ItemPickup.ItemPickupDisplayType.Image));
                            UI_ItemPickup.Instance.ShowItemPickupMenu(null, itemPickupList);
                        }

                        _avatarSprite.sprite = _replacementSprite;
                        _canInteract = false;
                        _successfulInteract = true;
                        return;
                    }
                }
                else if (_objectToGive is Data_QuestItem)
                {
                    // The quest is completed only if QuestManager reports it done; success is
                    // reported either way, but only completion swaps the sprite and locks
                    // interaction.
                    if (QuestManager.instance.CheckQuestDone(_objectToGive as Data_QuestItem))
                    {
                        QuestManager.instance.FullCompleteQuest(_objectToGive as Data_QuestItem);
                        EventManager.instance.CallEvents(OnInteractEvents);
                        RCGAudio.instance.PlayOneShot(_onInteractSound, Vector3.zero);
                        _avatarSprite.sprite = _replacementSprite;
                        _canInteract = false;
                    }
                    _successfulInteract = true;
                    return;
                }
            }
            // Reached when interaction is off, the requirement item is already taken, or the
            // object to give is neither type, including when Start found no match.
            _successfulInteract = false;
        }

        /// <summary>
        /// Replaces the base update without calling it: the symbol alpha fades in or out over one
        /// second through a timer clamped to 0–1, e.g. half a second of showing gives 0.5, or snaps
        /// to 0 or 1 when fading is off.
        /// </summary>
        protected override void Update()
        {
            if (_interactSymbol || _promptText)
            {
                var _symbolColor = Color.white;
                _showInteractSymbolTimer += _showInteractSymbol ? Time.deltaTime : -Time.deltaTime;
                _showInteractSymbolTimer = Mathf.Clamp(_showInteractSymbolTimer, 0f, 1f);

                _symbolColor.a = Mathf.Lerp(0f, 1f, _showInteractSymbolTimer);

                if (!_fadeInteractSymbol)
                {
                    _symbolColor.a = _showInteractSymbol ? 1f : 0f;
                }

                SetInteractSymbolColor(_symbolColor);
            }
        }

        /// <summary>
        /// The first database entry whose asset name equals _objectToGiveName becomes the object to
        /// give; with no match it stays null and Interact reports failure.
        /// </summary>
        protected void Start()
        {
            _shadowSprite.enabled = false;

            for (int i = 0; i < _itemDatabase.ItemList.Count; i++)
            {
                if (_itemDatabase.ItemList[i].name.Equals(_objectToGiveName))
                {
                    _objectToGive = _itemDatabase.ItemList[i];
                    break;
                }
            }
        }
    }
}
