/*
 * Groups one character's three slot inventories and money, and mirrors their add and remove events
 * into that character's persistent inventory list. Init subscribes the mirroring handler.
 * LoadAllItems rebuilds the inventories from the saved list without raising events, and the
 * handler adds or removes save entries as items change afterwards. The saved list is keyed by the
 * string form of BelongsTo, so BelongsTo must be set before loading or mirroring.
 */
using System.Collections.Generic;
using System;
using System.Linq;

[Serializable]
public class PlayerFullInventory
{
    public PlayerInventory UseablesInventory;
    public PlayerInventory EquipInventory;
    public PlayerInventory MoveInventory;
    public PlayerCharacters BelongsTo;
    public float Money;

    public bool Contains(Data_Item _item)
    {
        if (UseablesInventory.Contains(_item))
        {
            return true;
        }
        if (EquipInventory.Contains(_item))
        {
            return true;
        }
        if (MoveInventory.Contains(_item))
        {
            return true;
        }

        return false;
    }

    public void Init(PlayerCharacters _character)
    {
        // Unsubscribes first so that calling Init more than once does not attach the handler
        // twice; removing a handler that was never added does nothing.
        UnInitialize();
        PlayerGlobalInventory.instance.SetUseableSlotCount(_character);
        PlayerGlobalInventory.instance.InitMovesInventory(_character);
        UseablesInventory.OnInventoryUpdatedAddRemove += UpdateInventoryAddRemove;
        EquipInventory.OnInventoryUpdatedAddRemove += UpdateInventoryAddRemove;
        MoveInventory.OnInventoryUpdatedAddRemove += UpdateInventoryAddRemove;
    }

    public void SetBelongsTo(PlayerCharacters _character)
    {
        BelongsTo = _character;
    }

    public bool CanAfford(float _monies)
    {
        return Money >= _monies;
    }

    public void ClearAll()
    {
        UseablesInventory.Clear();
        EquipInventory.Clear();
        // Move items are not removed; each one is re-initialised from the database move that has
        // the same object name.
        foreach(Data_Item item in MoveInventory.Items)
        {
            if(item != null)
            {
                item.Init(InventoryDatabase.instance.Moves.GetItem(item.name));
            }

        }
    }

    public void UnInitialize()
    {
        UseablesInventory.OnInventoryUpdatedAddRemove -= UpdateInventoryAddRemove;
        EquipInventory.OnInventoryUpdatedAddRemove -= UpdateInventoryAddRemove;
        MoveInventory.OnInventoryUpdatedAddRemove -= UpdateInventoryAddRemove;
    }

    public void LoadAllItems()
    {
        // Clearing first keeps loaded entries from stacking on top of existing useables and
        // equips.
        ClearAll();

        List<PersistentData.SaveDataInventoryItem> _items = PersistentData.Instance.PlayerInventory.Get(BelongsTo.ToString());
        foreach (PersistentData.SaveDataInventoryItem item in _items)
        {
            switch (item.ItemType)
            {
                case InventoryItemTypes.Equip:
                    // Passing false suppresses events, so loading does not make the handler below
                    // write entries back into the save list being read.
                    EquipInventory.AddItem(InventoryDatabase.instance.Equips.GetItem(item.ItemID), false);
                    break;
                case InventoryItemTypes.Move:
                    // Each loaded move is a new instance initialised from the database entry and
                    // given its name, so this inventory holds its own object rather than the
                    // database asset.
                    Data_MovesItem _move = UnityEngine.ScriptableObject.CreateInstance<Data_MovesItem>();
                    _move.Init(InventoryDatabase.instance.Moves.GetItem(item.ItemID));
                    _move.name = InventoryDatabase.instance.Moves.GetItem(item.ItemID).name;
                    MoveInventory.AddItem(_move, false);
                    break;
                // The Useable branch also takes any other type value.
                case InventoryItemTypes.Useable:
                default:
                    UseablesInventory.AddItem(InventoryDatabase.instance.Useables.GetItem(item.ItemID), false);           
                    break;
            }
        }
    }

    /// <summary>
    /// The basic inventory update method for inventories.
    /// </summary>
    /// <param name="name">Item name</param>
    /// <param name="type">Item type</param>
    /// <param name="isAdd">Are we adding an item?</param>
    private void UpdateInventoryAddRemove(string name, InventoryItemTypes type, bool isAdd)
    {
        // The item's object name is stored as ItemID, which LoadAllItems later passes to the
        // databases' GetItem.
        if (isAdd)
        {
            PersistentData.Instance.PlayerInventory.Get(BelongsTo.ToString()).Add(new PersistentData.SaveDataInventoryItem(name, type, null));
        }
        else
        {
            // Removes only the first entry matching both name and type, so one removal drops one
            // saved copy.
            PersistentData.SaveDataInventoryItem _data = PersistentData.Instance.PlayerInventory.Get(BelongsTo.ToString()).Find(item => item.ItemID == name && item.ItemType == type);
            PersistentData.Instance.PlayerInventory.Get(BelongsTo.ToString()).Remove(_data);
        }
    }
}
