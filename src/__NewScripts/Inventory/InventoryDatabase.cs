using System.Collections.Generic;
using UnityEngine;

public class InventoryDatabase : MonoBehaviour, IAssetable
{
    /// <summary>
    /// Current database
    /// </summary>
    public static InventoryDatabase instance;

    #region Inspector
    [SerializeField]private Data_InventoryDatabase _useables;
    [SerializeField]private Data_InventoryDatabase _equips;
    [SerializeField]private Data_InventoryDatabase _quests;
    [SerializeField]private Data_InventoryDatabase _moves;
    [SerializeField]private Data_InventoryDatabase _questRequired;
    #endregion

    #region Public
    /// <summary>
    /// All the useables that can be used (quest or not)
    /// </summary>
    public Data_InventoryDatabase Useables
    {
        get
        {
            return this._useables;
        }
    }
    /// <summary>
    /// All the equips that can be worn
    /// </summary>
    public Data_InventoryDatabase Equips
    {
        get
        {
            return this._equips;
        }
    }
    /// <summary>
    /// Quests that exist
    /// </summary>
    public Data_InventoryDatabase Quests
    {
        get
        {
            return this._quests;
        }
    }
    /// <summary>
    /// Quests that are empty spaces (non-usable items, required for quests!)
    /// </summary>
    public Data_InventoryDatabase QuestsRequired
    {
        get
        {
            return this._questRequired;
        }
    }
    /// <summary>
    /// Each saveable character has a move.
    /// </summary>
    public Data_InventoryDatabase Moves
    {
        get
        {
            return this._moves;
        }
    }
    /// <summary>
    /// Find the item specified from our database.
    /// </summary>
    /// <param name="_item"></param>
    /// <returns></returns>
    public Data_Item GetItem(string _item)
    {
        for (int i = 0; i < this._allItems.Count; i++)
        {
            if (this._allItems[i].name.Equals(_item))
            {
                return this._allItems[i];
            }
        }

        Debug.LogError("UH OH! We couldn't find " + _item + ".");
        return null;
    }
    #endregion

    #region Protected
    /// <summary>
    /// Everything in one list!
    /// </summary>
    protected List<Data_Item> _allItems;
    #endregion

    #region Private
    /// <summary>
    /// All the databases in one!
    /// </summary>
    private struct DataDataDataDatabase
    {
        public List<Data_InventoryDatabase> Datas;
    }
    private DataDataDataDatabase _allDatabases = new DataDataDataDatabase();

    /// <summary>
    /// We add each item to the overall list 
    /// so we can find the item specified 
    /// by the save file without using arrays.
    /// </summary>
    private void GetAllItems()
    {
        _allItems = new List<Data_Item>();
        _allDatabases.Datas = new List<Data_InventoryDatabase>();
        _allDatabases.Datas.Add(_useables);
        _allDatabases.Datas.Add(_equips);
        _allDatabases.Datas.Add(_quests);
        _allDatabases.Datas.Add(_moves);
        _allDatabases.Datas.Add(_questRequired);
        for (int i = 0; i < _allDatabases.Datas.Count; i++)
        {
            for (int j = 0; j < _allDatabases.Datas[i].ItemList.Count; j++)
            {
                _allItems.Add(_allDatabases.Datas[i].ItemList[j]);
            }
        }
    }
    #endregion

    /// <summary>
    /// Set our instance, ensure not to destroy it, and get all the items
    /// </summary>
    private void OnEnable()
    {
        instance = this;
        DontDestroyOnLoad(this);
        GetAllItems();
    }
}
