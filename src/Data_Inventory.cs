/*
 * Holds a fixed-length list of item slots for one item type, where null marks an empty slot. Items
 * go into the first null slot. A removal nulls a slot and then compacts the list so items stay
 * packed at the front. Resizing rebuilds the list to the configured count, and a snapshot taken in
 * Awake can later be restored. Changes raise a plain update event, and adds and removes also raise
 * an event carrying the item's object name, type and direction, which other code uses to keep save
 * data in step.
 */
using NaughtyAttributes;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class PlayerInventory : MonoBehaviour
{

    #region event
    public delegate void InventoryUpdateEvent();
    public event InventoryUpdateEvent OnInventoryUpdated;

    /// <summary>
    /// The name passed with this event is the item's object name (name), not its ItemName.
    /// </summary>
    public delegate void InventoryUpdateEventAddRemove(string name, InventoryItemTypes type, bool isAdd);
    public event InventoryUpdateEventAddRemove OnInventoryUpdatedAddRemove;
    #endregion



    #region fields
    [SerializeField]
    private InventoryItemTypes _inventoryType;
    [SerializeField] private int _maxItemCount;
    /// <summary>
    /// When false, CheckCanAddItem rejects an item whose ItemName matches one already stored.
    /// </summary>
    [SerializeField] private bool _allowDuplicates = false;
    
    /// <summary>
    /// AddItem never grows this list, so its length is the real capacity; MatchInventoryToCount
    /// sets that length from _maxItemCount.
    /// </summary>
    [SerializeField] private List<Data_Item> _items;
    /// <summary>
    /// Snapshot kept as a separate list, so later slot changes do not alter it.
    /// </summary>
    private List<Data_Item> _defaultItems;


    #endregion

    #region properties
    public InventoryItemTypes InventoryType { get { return _inventoryType; } }
    public int MaxItemCount { get { return _maxItemCount; } }
    public List<Data_Item> Items { get { return _items; } }
    #endregion

    #region methods
    [Button("Clear Inventory")]
    public void ClearInventory()
    {
        // Nulls every slot but keeps the list length, so capacity is unchanged and no events are
        // raised.
        for (int i = 0; i < _items.Count; i++)
        {
            _items[i] = null;
        }
    }



    public void SetDefaultToCurrentInventory()
    {
        SetDefault(_items);
    }

    public void SetDefault(List<Data_Item> _newItems)
    {
        // Copies the list while sharing the item references, so later slot changes in either list
        // do not affect the other.
        _defaultItems = _newItems == null ? null : new List<Data_Item>(_newItems);
    }

    public void ResetToDefault()
    {
        // A fresh copy each time lets the default be restored again later; a null default leaves
        // _items null.
        _items = _defaultItems == null ? null : new List<Data_Item>(_defaultItems);
    }

    public void Clear()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            _items[i] = null;
        }
    }

    public bool Contains(Data_Item _item)
    {
        return _items.Contains(_item);
    }

    public void SetInventoryCount(int _amount)
    {
        _maxItemCount = _amount;
        // Resizing happens before the update is raised, so listeners see the new length.
        MatchInventoryToCount();
        UpdateInventory();
    }

    public void MatchInventoryToCount()
    {
        // Copies the current slots, then rebuilds the list at exactly _maxItemCount entries and
        // keeps items by position. For example, slots [a,b,c] with a count of 5 become
        // [a,b,c,null,null]; with a count of 2 they become [a,b] and c is dropped.
        List<Data_Item> _list = new List<Data_Item>();

        for (int i = 0; i < _items.Count; i++)
        {
            _list.Add(_items[i]);
        }
        _items = new List<Data_Item>();
        for (int i =0; i < _maxItemCount; i++)
        {
            _items.Add(null);
            if (i < _list.Count)
            {
                _items[i] = _list[i];
             }
        }
    }

    public bool CheckCanAddItem(Data_Item _item)
    {
        // The type check runs before the Move override below, so an item of the wrong type is
        // rejected even for a Move inventory.
        if (_item.ItemType != _inventoryType)
        {
            return false;
        }

        // Both flags start true and are cleared on a hit: _emptyExists becomes false when a null
        // slot is found, and _duplicateExists becomes false when a stored item has the same
        // ItemName. Each flag therefore reads as "none found".
        bool _emptyExists = true;
        bool _duplicateExists = true;
        for (int i = 0; i < _items.Count; i++)
        {
            if(_items[i] == null)
            {
                _emptyExists = false;
            }else if(_items[i].ItemName == _item.ItemName)
            {
                _duplicateExists = false;

            }
        }

        
        // _canAdd is true when a free slot exists; when duplicates are not allowed it also needs
        // no name match. Example: slots [x, null] give true for y but false for x.
        bool _canAdd = !_emptyExists;
        if (!_allowDuplicates && _canAdd)
        {
            _canAdd = _duplicateExists;
        }

        // Move inventories accept an item of the right type whether or not a slot is free or a
        // duplicate exists.
        if(_inventoryType == InventoryItemTypes.Move)
        {
            _canAdd = true;
        }

        return _canAdd;
    }

    public void AddItem(Data_Item _item, bool _sendEvents = true)
    {
        if(_item == null)
        {
            return;
        }
        // Fills only the first null slot; when no slot is null the item is not stored, though the
        // events below still fire.
        for (int i = 0; i < _items.Count; i++)
        {
            if(_items[i] == null)
            {
                _items[i] = _item;
                break;
            }
        }
        if(_sendEvents)
        {
            UpdateInventory();
            // The persistence handler stores this object name as the saved item ID.
            UpdateInventoryAddRemove(_item.name, _item.ItemType, true);

        }
    }

    public void RemoveItem(Data_Item _item)
    {
        RemoveItem(GetItemIndex(_item));
    }

    public Data_Item RemoveItem(int _idx)
    {
        Data_Item _itemOut = null;
        // -1 is what GetItemIndex returns for a missing item; the list is still compacted and a
        // plain update is raised, but no add/remove event.
        if (_idx == -1)
        {
            Debug.LogError("Sent Index: " + _idx + ". That ain't allowed!");
            PushItemsToFront();
            UpdateInventory();

            return null;
        }

        // Name and type are read before the slot is nulled, because the event after compaction
        // needs them.
        string _name = _items[_idx].name;
        InventoryItemTypes _type = _items[_idx].ItemType;

        _itemOut = _items[_idx];

        _items[_idx] = null;

        PushItemsToFront();

        UpdateInventory();
        UpdateInventoryAddRemove(_name, _type, false);

        return _itemOut;
    }

    public int GetItemIndex(Data_Item _item)
    {
        // Compares references rather than names and has no break, so when an item repeats, the
        // last matching index is returned.
        int _idx = -1;
        for (int i = 0; i < _items.Count; i++)
        {
            if (_items[i] == _item)
            {
                _idx = i;
            }
        }
        if (_idx == -1)
        {
            Debug.LogWarning("Sent Item " + _item.ItemName + " does not exist in inventory!");
        }

        return _idx;
    }



    protected void PushItemsToFront()
    {
        // For each null slot, pulls the next non-null item from later in the list, which keeps the
        // order. Example: [a,null,null,b,c] becomes [a,b,null,null,c] at i=1, then
        // [a,b,c,null,null] at i=2.
        for (int i = 0; i < _items.Count; i++)
        {
            if (_items[i] == null)
            {
                for (int j = i; j < _items.Count; j++)
                {
                    if (_items[j] != null)
                    {
                        _items[i] = _items[j];
                        _items[j] = null;
                        break;
                    }
                }
            }
        }
    }

    protected void Awake()
    {
        // Snapshots the serialized slots as the default for ResetToDefault.
        SetDefaultToCurrentInventory();
    }

    protected void UpdateInventory()
    {
        // The null check avoids invoking an event that has no subscribers.
        if (OnInventoryUpdated != null)
        {
            OnInventoryUpdated();
        }
    }

    protected void UpdateInventoryAddRemove(string name, InventoryItemTypes type, bool isAdd)
    {
        if (OnInventoryUpdatedAddRemove != null)
        {
            OnInventoryUpdatedAddRemove(name, type, isAdd);
        }
    }
    #endregion
}
