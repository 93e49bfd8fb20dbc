using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ScriptableObject containing a list of items
/// </summary>
[CreateAssetMenu(fileName = "ItemDatabase", menuName = "Assets/Inventory/ItemDatabase", order = 1)]
public class Data_InventoryDatabase : ScriptableObject
{
    #region Protected Variables
    [SerializeField] //The type of item to initialize
    protected InventoryItemTypes _itemType;

    [SerializeField] protected DataItemArray _displayedLoad;

    /// <summary>
    /// The path from Resources/ to look for item save file
    /// </summary>
    [SerializeField]
    protected string _itemsDataPath = "data.json";

    /// <summary>
    /// The path from Assets/ to save item data at
    /// </summary>
    [SerializeField]
    protected string _itemsSavePath = "Assets/Resources/Inventory/";

    /// <summary>
    /// The path from Assets/ to save quest data at
    /// </summary>
    [SerializeField]
    protected string _questsSavePath = "Assets/Resources/Inventory/Quests/";

    /// <summary>
    /// List of every item in this database
    /// </summary>
    [SerializeField]
    protected List<Data_Item> _itemList = new List<Data_Item>();
    #endregion

    #region Public Variables
    /// <summary>
    /// Access the contents of this inventory's item list
    /// </summary>
    public List<Data_Item> ItemList { get { return _itemList; } }
    #endregion

    #region Public Functions
    /// <summary>
    /// Attempt to find an item with the specified name and return it
    /// <para>Will return null if no item was found</para>
    /// </summary>
    /// <param name="_item">
    /// The name of the item to get
    /// </param>
    public Data_Item GetItem(string _item)
    {
        if(string.IsNullOrEmpty(_item)) {
            Debug.LogError("Data_InventoryDatabase::GetItem::_item is null!");
            return null;
        }

        // Linear search over the item list for an item with the specified name
        for (int i = 0; i < _itemList.Count; ++i)
        {
            if (_itemList[i].name.Equals(_item))
            {   // If the item is found, immediately return it
                return _itemList[i];
            }
        }
        Debug.LogWarning("Data_InventoryDatabase::GetItem(" + _item + ") returned null in " + this.name + "! Are you sure you sent in the right data?");

        // Invalid replacement in case the item isn't found
        return null;
    }
    #endregion
}

/// <summary>
/// Class to read a json file into
/// </summary>
[Serializable]
public class DataItemArray
{
    #region Public Variables
    public AllItemData[] Useables;
    public AllItemData[] Equips;
    public AllItemData[] Quests;
    public AllItemData[] Moves;
    public AllItemData[] QuestItems;
    public AllItemData[] Weapons;
    #endregion

    #region Private Variables
    //Array of all loaded items
    private AllItemData[] _allLoadedItems;
    #endregion

    #region Public Access
    public AllItemData[] AllLoadedItems { get { return _allLoadedItems; } }
    #endregion

    #region Private Functions

    private void AddToAllItemList(List<AllItemData> _toAddTo, AllItemData[] _addFrom)
    {
        for (int i = 0; i < _addFrom.Length; i++)
        {
            _toAddTo.Add(_addFrom[i]);
        }
    }

    #endregion
}
