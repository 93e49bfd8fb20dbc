/*
 * Runs a paged outfit screen where a player takes equipment from an inventory shown eight items
 * per page and places it in a left or right equip slot. Selecting an unworn item holds it and
 * moves the cursor to the left equip slot, and selecting an equip slot then places it there.
 * Selecting an item already worn opens a dialog whose confirmation clears its slot, and
 * deselecting cancels either state. After every accepted selection both slots are written to the
 * character's attributes and to persistent data, which Reset reads back. Pushing past the edge
 * slots turns pages, and a page turn redraws through a staggered coroutine instead of the
 * immediate UpdateDisplay pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class UI_PhoneScreen_OutfitsV2 : UI_MenuScreen_Phone
{
    [Header("Outfits V2")]
    [SerializeField]
    private UI_OutfitSlot[] _outfitSlots;
    [SerializeField]
    private UI_OutfitDescription _outfitDescription = null;

    [SerializeField]
    private UI_InputSelectable _equipSlotLeft = null;
    [SerializeField]
    private UI_InputSelectable _equipSlotRight = null;
    [SerializeField]
    private UI_OutfitEquipDialog _equipDialogBox = null;
    [SerializeField]
    private UI_OutfitPageNumber _pageNumbers;

    /// <summary>
    /// Inventory of the current character; entries are expected to be packed at the front, since
    /// counting stops at the first null.
    /// </summary>
    private PlayerInventory _equipsInventory;
    private UI_OutfitEquipSlot _leftSlotDisplay;
    private UI_OutfitEquipSlot _rightSlotDisplay;

    #region SFX Override

    [FMODUnity.EventRef]
    [BoxGroup("Override SFX")]
    [SerializeField]
    protected string _equipItemSFX;
    [FMODUnity.EventRef]
    [BoxGroup("Override SFX")]
    [SerializeField]
    protected string _unequipItemSFX;
    [FMODUnity.EventRef]
    [BoxGroup("Override SFX")]
    [SerializeField]
    protected string _emptySlotSFX;

    #endregion

    /// <summary>
    /// Count of leading non-null equips, refreshed by GetEquipsCount; page count and the
    /// description panel both test against it.
    /// </summary>
    private int _equipsCount;

    private int _currentPage;
    private int _pageCount;

    private UI_InputSelectable _currentSelectable;
    private UI_InputSelectable _lastSelectable;
    private int _currentSelectableIndex;

    /// <summary>
    /// Inventory index of the hovered slot: slot index plus eight per page, e.g. slot 2 on page 1
    /// is 10.
    /// </summary>
    private int _currentAdjustedEquipIndex;
    /// <summary>
    /// Non-null while an item has been picked up and waits either to be placed in an equip slot or
    /// to have its removal confirmed.
    /// </summary>
    private Data_EquipItem _heldEquip;
    private Data_EquipItem _leftSlotEquipped;
    private Data_EquipItem _rightSlotEquipped;

    /// <summary>
    /// True while the unequip dialog is open for _heldEquip; movement is blocked in this state.
    /// </summary>
    private bool _unequipping;
    private bool _changedPages;
    private bool _justChangedPages; //Flag that prevents HandleSelectableHover from being called when we just moved pages, as it helps prevent lag

    private PlayerCharacters _playerCharacter;

    public override void LocalizeStaticTexts()
    {
        base.LocalizeStaticTexts();
        // The equip dialog's text is localized along with the screen's own static texts.
        _equipDialogBox.Localize();

    }
    
    public override void Reset()
    {
        base.Reset();

        // References are resolved only once, on the first reset.
        if(_firstEnable)
        {
            InitializeReferences();
            _firstEnable = false;
        }

        // Clears selection for both player indices and hover on every selectable, then hovers the
        // first, so the screen opens with one highlighted slot.
        for (int ii = 0; ii < _selectables.Count; ++ii)
        {
            _selectables[ii].Deselect(0);
            _selectables[ii].Deselect(1);
            _selectables[ii].Hovering = false;
        }

        _selectables[0].Hovering = true;
        _screenManager.SetCurrentSelectable(_selectables[0]);

        _currentPage = 0;
        _currentAdjustedEquipIndex = 0;

        // The character must be set before RefreshInventory, which uses it to choose the
        // inventory.
        _playerCharacter = PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter;
        RefreshInventory();

        _equipDialogBox.ToggleEquipDialogBox(false);

        // Saved keys are stored under the character's name, the first for the left slot and the
        // second for the right; a missing or empty entry leaves that slot empty.
        List<string> equippedKeys = PersistentData.Instance.EquippedItems.Get(_playerCharacter.ToString());

        if(equippedKeys.Count > 0 && string.IsNullOrEmpty(equippedKeys[0]) == false)
        {
            _leftSlotEquipped = InventoryDatabase.instance.Equips.GetItem(equippedKeys[0]) as Data_EquipItem;
            _leftSlotDisplay.UpdateSlotDisplay(_leftSlotEquipped.Sprite, 
                Singleton<Localizer>.instance.GetTranslatedKey(_leftSlotEquipped.ItemName, FontType.OdinRounded_Blackoutline, ref _leftSlotDisplay.ItemTitle));
        }
        else
        {
            _leftSlotEquipped = null;
            _leftSlotDisplay.ClearDisplay();
        }

        if (equippedKeys.Count > 1 && string.IsNullOrEmpty(equippedKeys[1]) == false)
        {
            _rightSlotEquipped = InventoryDatabase.instance.Equips.GetItem(equippedKeys[1]) as Data_EquipItem;
            _rightSlotDisplay.UpdateSlotDisplay(_rightSlotEquipped.Sprite, 
                Singleton<Localizer>.instance.GetTranslatedKey(_rightSlotEquipped.ItemName, FontType.OdinRounded_Blackoutline, ref _rightSlotDisplay.ItemTitle));
        }
        else
        {
            _rightSlotEquipped = null;
            _rightSlotDisplay.ClearDisplay();
        }

        // Held and unequip state are cleared so a screen closed mid-choice reopens with nothing
        // held.
        _currentSelectable = _startSelectable;
        _heldEquip = null;
        _unequipping = false;
        _inputSystem.SetPlayerSelectable(_playerID, _startSelectable, false);
        UpdateDisplay();
    }

    /// <summary>
    /// Page-turn variant of UpdateDisplay: switches the eight slots one after another with a short
    /// real-time wait between them, then refreshes the description and the page marker.
    /// </summary>
    private IEnumerator CoUpdateDisplay()
    {
        // A start past the last equip falls back to the first page: page 1 with 6 equips gives 8,
        // which resets to 0.
        int startIndex = 8 * _currentPage;
        if (startIndex >= _equipsCount)
        {
            startIndex = 0;
        }
        startIndex = Mathf.Clamp(startIndex, 0, 100);

        int ii = 0;
        while (ii < 8)
        {
            // WaitForSecondsRealtime ignores Time.timeScale, so the stagger still runs while the
            // game is paused.
            yield return new WaitForSecondsRealtime(0.0125f);
            if (ii < _equipsInventory.Items.Count)
            {
                if (_equipsInventory.Items[ii] == null) { break; }
                // A slot gets the equipped mark when its item is worn in either equip slot.
                bool _equipped = _equipsInventory.Items[ii + startIndex] == _leftSlotEquipped || _equipsInventory.Items[ii + startIndex] == _rightSlotEquipped;

                if (_equipsInventory.Items[ii + startIndex] != null)
                {
                    _outfitSlots[ii].DoDelayedItemSwitch(_equipsInventory.Items[ii + startIndex].Sprite,
                        true, false, _equipped);
                }
                else
                {
                    _outfitSlots[ii].DoDelayedItemSwitch();
                }
            }
            else
            {
                _outfitSlots[ii].DoDelayedItemSwitch();
            }
            ii++;
        }

        GetEquipsCount();

        int slot = _currentAdjustedEquipIndex;

        // Description rules: an index within the equips shows name and description, an index at or
        // past _equipsCount (an empty slot) clears the panel, and during the unequip dialog only
        // the name is shown.
        if (slot < _equipsCount && _unequipping == false)
        {
            string _titleString = Singleton<Localizer>.instance.GetTranslatedKey(_equipsInventory.Items[slot].ItemName, FontType.KOMTITA_BlueOutline, ref _outfitDescription.ItemName);
            string _desc = Singleton<Localizer>.instance.GetTranslatedKey(_equipsInventory.Items[slot].ItemDescription, FontType.OdinRounded, ref _outfitDescription.ItemDescription);
            _outfitDescription.UpdateDisplay(_titleString, _desc,
                _equipsInventory.Items[slot].Sprite);
        }
        else if (slot >= _equipsCount)
        {
            _outfitDescription.UpdateDisplay(string.Empty, string.Empty, null);
        }
        else if (_unequipping)
        {
            string _titleString = Singleton<Localizer>.instance.GetTranslatedKey(_equipsInventory.Items[slot].ItemName, FontType.KOMTITA_BlueOutline, ref _outfitDescription.ItemName);
            _outfitDescription.UpdateDisplay(_titleString, string.Empty,
                _equipsInventory.Items[slot].Sprite);
        }

        _pageNumbers.TogglePageOn(_currentPage);
    }

    private void UpdateDisplay()
    {
        // Initializes on demand if this is reached before Reset has done so.
        if (_firstEnable)
        {
            InitializeReferences();
            RefreshInventory();
            _firstEnable = false;
        }

        // A page turn hands off to the coroutine and sets _justChangedPages, so the hover callback
        // from the same move does not redraw over the staggered switch.
        if(_changedPages)
        {
            _changedPages = false;
            _justChangedPages = true;
            StartCoroutine(CoUpdateDisplay());
            return;
        }

        int startIndex = 8 * _currentPage;

        if(startIndex >= _equipsCount)
        {
            startIndex = 0;
        }
        startIndex = Mathf.Clamp(startIndex, 0, 100);

        // Immediate pass over the eight slots: a null entry hides the slot and its marks, and a
        // present item shows its sprite plus the equipped mark when it is worn.
        for (int ii = 0; ii < 8; ++ii)
        {
            if (_equipsInventory.Items[ii + startIndex] == null)
            {
                _outfitSlots[ii].ToggleItemDisplay(false);
                _outfitSlots[ii].ToggleEquipped(false);
                _outfitSlots[ii].ToggleUnlockSprite(false);
            }
            else if (ii < _equipsInventory.Items.Count)
            {
                if(_equipsInventory.Items[ii] == null)
                {
                    break;
                }
                _outfitSlots[ii].SetItemSprite(_equipsInventory.Items[ii + startIndex].Sprite);
                _outfitSlots[ii].ToggleItemDisplay(true);

                if (_equipsInventory.Items[ii + startIndex] == _leftSlotEquipped || _equipsInventory.Items[ii + startIndex] == _rightSlotEquipped)
                {
                    _outfitSlots[ii].ToggleEquipped(true);
                }
                else
                {
                    _outfitSlots[ii].ToggleEquipped(false);
                }
            }
            else
            {
                _outfitSlots[ii].ToggleItemDisplay(false);
                _outfitSlots[ii].ToggleEquipped(false);
                _outfitSlots[ii].ToggleUnlockSprite(false);
                _outfitSlots[ii].ToggleSelect(false);
            }
        }

        // Recounted before the description check so a changed inventory is reflected in it.
        GetEquipsCount();

        int slot = _currentAdjustedEquipIndex;

        if (slot < _equipsCount && _unequipping == false)
        {
            string _titleString = Singleton<Localizer>.instance.GetTranslatedKey(_equipsInventory.Items[slot].ItemName, FontType.KOMTITA_BlueOutline, ref _outfitDescription.ItemName);
            string _desc = Singleton<Localizer>.instance.GetTranslatedKey(_equipsInventory.Items[slot].ItemDescription, FontType.OdinRounded, ref _outfitDescription.ItemDescription);
            _outfitDescription.UpdateDisplay(_titleString, _desc,
                _equipsInventory.Items[slot].Sprite);
        }
        else if (slot >= _equipsCount)
        {
            _outfitDescription.UpdateDisplay(string.Empty, string.Empty, null);
        }
        else if (_unequipping)
        {
            string _titleString = Singleton<Localizer>.instance.GetTranslatedKey(_equipsInventory.Items[slot].ItemName, FontType.KOMTITA_BlueOutline, ref _outfitDescription.ItemName);
            _outfitDescription.UpdateDisplay(_titleString, string.Empty,
                _equipsInventory.Items[slot].Sprite);
        }

        _pageNumbers.TogglePageOn(_currentPage);
    }

    /// <summary>
    /// Redraws on hover except just after a page turn, when it only clears the flag.
    /// </summary>
    public override void HandleSelectableHover(int _player, UI_InputSelectable _selectable)
    {
        base.HandleSelectableHover(_player, _selectable);
        _currentSelectable = _selectable;

        if (!_justChangedPages)
        {
            UpdateDisplay();
        }
        else
        {
            _justChangedPages = false;
        }
    }

    /// <summary>
    /// Counts entries up to the first null, e.g. [A, B, null, C] gives 2, and caches the result in
    /// _equipsCount.
    /// </summary>
    protected int GetEquipsCount()
    {
        int count = 0;
        for (int ii = 0; ii < _equipsInventory.Items.Count; ++ii)
        {
            if (_equipsInventory.Items[ii] != null)
            {
                count++;
            }
            else
            {
                break;
            }
        }

        _equipsCount = count;

        return count;
    }

    private void InitializeReferences()
    {
        // The equip slot graphics come from the UI_OutfitEquipSlot components on the two equip
        // selectables.
        _leftSlotDisplay = _equipSlotLeft.GetComponent<UI_OutfitEquipSlot>();
        _rightSlotDisplay = _equipSlotRight.GetComponent<UI_OutfitEquipSlot>();
        _playerID = _screenManager.GetComponent<PlayerInput>().PlayerID;
        RefreshInventory();
    }

    private void RefreshInventory()
    {
        _equipsInventory = PlayerGlobalInventory.instance.PlayerInventories[(int)_playerCharacter].EquipInventory;
        GetEquipsCount();

        // Page count is the equip count divided by eight, rounded up, capped at six: 17 equips
        // pass at 17, 9 and 1 and stop at -7, giving 3 pages; 0 equips give 0 pages.
        _pageCount = 0;
        for(int ii = 0; ii < 6; ++ii)
        {
            if(_equipsCount - (ii * 8) >= 1)
            {
                _pageCount++;
            }
            else
            {
                break;
            }
        }

        _pageNumbers.ShowPagesDisplay(_pageCount);
        _pageNumbers.TogglePageOn(_currentPage);
    }


    protected override void OnPlayerDeselected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        if (UI_TutorialSlideIn.Instance.Open)
        {
            _makeSound = false;
            return;
        }
        // With nothing held this is an ordinary back action; otherwise it cancels, either closing
        // the unequip dialog or returning the cursor from the equip slots to the item it came
        // from.
        if (_heldEquip == null)
        {
            base.OnPlayerDeselected(_player, _selectable, ref _makeSound);
        }
        else
        {
            _heldEquip = null;
            if (_unequipping)
            {
                _unequipping = false;
                _equipDialogBox.ToggleEquipDialogBox(false);
            }
            else
            {
                _currentSelectable = _lastSelectable;
                _inputSystem.SetPlayerSelectable(_player, _currentSelectable, false);
            }
        }

        _makeSound = true;
        UpdateDisplay();
    }

    protected override void OnPlayerSelected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        if (UI_TutorialSlideIn.Instance.Open)
        {
            _makeSound = false;
            return;
        }
        // A dying or dead player cannot change equipment.
        if (PlayerManager.Instance.Players[_player].PlayerDeath.IsDying() ||
            PlayerManager.Instance.Players[_player].IsDead)
        {
            _makeSound = false;
            return;
        }

        // Three states: nothing held picks up the hovered item, an open unequip dialog confirms
        // removal, and otherwise the cursor is on an equip slot and places the held item.
        if (_heldEquip == null)
        {
            _selectable.Select(_player);
            if (_equipsInventory.Items[_currentAdjustedEquipIndex] != null)
            {
                _makeSound = true;
                _heldEquip = _equipsInventory.Items[_currentAdjustedEquipIndex] as Data_EquipItem;
                _lastSelectable = _currentSelectable;

                // A worn item opens the unequip dialog instead of going to the equip slots, so
                // this path never puts one item in both slots.
                if (_heldEquip == _leftSlotEquipped || _heldEquip == _rightSlotEquipped)
                {
                    _equipDialogBox.ToggleEquipDialogBox(true);
                    _unequipping = true;
                }
                else
                {
                    _currentSelectable = _equipSlotLeft;
                    _inputSystem.SetPlayerSelectable(_player, _currentSelectable, false);
                }
            }
            else
            {
                // An empty slot plays its own sound and holds nothing.
                RCGAudio.instance.PlayOneShot(_emptySlotSFX, Vector3.zero);
                _makeSound = false;
            }
        }
        else if (_unequipping)
        {
            _lastSelectable = null;
            _equipDialogBox.ToggleEquipDialogBox(false);
            _unequipping = false;

            print("We unequipped an item here");

            RCGAudio.instance.PlayOneShot(_unequipItemSFX, Vector3.zero);

            _makeSound = false;

            // Clears whichever slot held the confirmed item.
            if (_leftSlotEquipped == _heldEquip)
            {
                _leftSlotDisplay.ClearDisplay();
                _leftSlotEquipped = null;
            }
            else if (_rightSlotEquipped == _heldEquip)
            {
                _rightSlotDisplay.ClearDisplay();
                _rightSlotEquipped = null;
            }

            _heldEquip = null;
        }
        else
        {
            // The slot is chosen by the selectable's name: any name containing "left", in any
            // letter case, fills the left slot, and every other name fills the right, replacing
            // what was there.
            if (_selectable.name.ToLower().Contains("left"))
            {
                _leftSlotEquipped = _heldEquip;
                _heldEquip = null;
                string _title = Singleton<Localizer>.instance.GetTranslatedKey(_leftSlotEquipped.ItemName, FontType.OdinRounded_Blackoutline, ref _leftSlotDisplay.ItemTitle);
                _leftSlotDisplay.UpdateSlotDisplay(_leftSlotEquipped.Sprite, _title);
            }
            else
            {
                _rightSlotEquipped = _heldEquip;
                _heldEquip = null;
                string _title = Singleton<Localizer>.instance.GetTranslatedKey(_rightSlotEquipped.ItemName, FontType.OdinRounded_Blackoutline, ref _rightSlotDisplay.ItemTitle);
                _rightSlotDisplay.UpdateSlotDisplay(_rightSlotEquipped.Sprite, _title);
            }

            print("We equipped an item here");
            RCGAudio.instance.PlayOneShot(_equipItemSFX, Vector3.zero);

            _makeSound = false;

            // The cursor returns to the inventory slot the item was picked from.
            _currentSelectable = _lastSelectable;
            _inputSystem.SetPlayerSelectable(_player, _currentSelectable, false);

            AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.Stylish, 1f);
        }

        // Runs after every select that passes the early checks, including just picking up an item,
        // so attributes, saved keys and HUD follow the two slot fields.
        EquipItemsOnPlayer(_player);
        UpdateDisplay();
        _currentSelectableIndex = -1;


        UI_HUDManager.Instance.UpdatePlayerHUD();
    }

    protected override void OnPlayerMoved(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
        // Movement is locked while the unequip dialog is open.
        if (_unequipping)
        {
            _makeSound = false;
            _internalMove = false;
            return;
        }

        // Cleared on each move so only a move that actually turns a page triggers the staggered
        // redraw.
        _changedPages = false;
        int _selectableIndex = GetSelectableIndex(_currentSelectable);

        // Slots 3 and 7 act as the right edge and 0 and 4 as the left edge; pushing past them
        // turns the page if one exists in that direction, and otherwise the move is dropped
        // without sound.
        if (_selectableIndex == 3 || _selectableIndex == 7)
        {
            if (_dir == Vector2.right)
            {
                if (_currentPage < _pageCount - 1)
                {
                    print("Can go right!");
                    _currentPage++;
                    _changedPages = true;
                }
                else
                {
                    print("CANNOT GO RIGHT");
                    _makeSound = false;
                    _internalMove = false;
                    return;
                }
            }
        }
        else if (_selectableIndex == 0 || _selectableIndex == 4)
        {
            if(_dir == Vector2.left)
            {
                if (_currentPage > 0)
                {
                    print("Can go left!");
                    _currentPage--;
                    _changedPages = true;
                }
                else
                {
                    print("CANNOT GO LEFT");
                    _makeSound = false;
                    _internalMove = false;
                    return;
                }
            }
        }

        base.OnPlayerMoved(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);
        _internalMove = false;

        // With nothing held, the adjusted index follows the cursor; while holding, only the cursor
        // is tracked, so the adjusted index keeps the held item's slot.
        if (_heldEquip == null)
        {
            int _newSelectableIndex = 0;
            _newSelectableIndex = GetSelectableIndex(_selectable);
            _currentSelectableIndex = _newSelectableIndex;


            _newSelectableIndex += 8 * _currentPage;
            _currentAdjustedEquipIndex = _newSelectableIndex;
            _currentSelectable = _selectable;

            UpdateDisplay();
        }
        else
        {
            _currentSelectable = _selectable;
        }
    }

    /// <summary>
    /// Sets the current equipped items.
    /// </summary>
    /// <param name="_player">Player to set equips on.</param>
    protected void EquipItemsOnPlayer(int _player)
    {
        // Equips[0] is the left slot and Equips[1] the right, the same order as the saved keys
        // below; an empty slot stores null.
        VALLARIA.PlayerAttributes.Instance.Players[(int)PlayerManager.Instance.Players[_player].PlayerCharacter].Equips[0] = _leftSlotEquipped;
        VALLARIA.PlayerAttributes.Instance.Players[(int)PlayerManager.Instance.Players[_player].PlayerCharacter].Equips[1] = _rightSlotEquipped;

        Rumble.RumbleController(_player, Singleton<RumbleDefs>.instance.UI_ScreenlockAccessoryEquip);

        // Asset names are saved, with an empty string for an empty slot, in the left-right order
        // that Reset reads back.
        List<string> _slotKeys = new List<string>()
        {
            _leftSlotEquipped != null ? _leftSlotEquipped.name : string.Empty, 
            _rightSlotEquipped != null ? _rightSlotEquipped.name: string.Empty
        };
        PersistentData.Instance.EquippedItems.Set((int)PlayerManager.Instance.Players[_player].PlayerCharacter, _slotKeys);
    }
}
