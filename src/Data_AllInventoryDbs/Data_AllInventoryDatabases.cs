/*
 * Groups several inventory databases in one asset, exposes five of them through fixed array
 * positions, and searches all of them for an item by name.
 */
using UnityEngine;

/// <summary>
/// Database containing all other inventory databases
/// </summary>
[CreateAssetMenu(fileName = "AllInventoryDatabases", menuName = "Assets/Inventory/AllDatabases", order = 1)]
public class Data_AllInventoryDatabases : ScriptableObject
{
    #region Public Variables
    public Data_InventoryDatabase[] Databases;
    #endregion

    #region Public Functions
    /// <summary>
    /// Each named accessor reads a fixed index, so Databases must hold at least five entries in
    /// this order: equips, moves, quest requirement items, quests, useables.
    /// </summary>
    public Data_InventoryDatabase Equips { get { return Databases[0]; } }

    public Data_InventoryDatabase Moves { get { return Databases[1]; } }

    public Data_InventoryDatabase QuestRequirementItems { get { return Databases[2]; } }

    public Data_InventoryDatabase Quests { get { return Databases[3]; } }

    public Data_InventoryDatabase Useables { get { return Databases[4]; } }

    /// <summary>
    /// Return an item from filename
    /// </summary>
    /// <param name="_name"></param>
    /// <returns></returns>
    public Data_Item GetItem(string _name)
    {
        for (int i = 0; i < Databases.Length; i++)
        {
            // Databases are searched in array order and the first non-null result wins, so a name
            // held by two databases returns the earlier one; each database that misses also logs
            // its own warning.
            Data_Item ret = Databases[i].GetItem(_name);
            if (ret != null) { return ret; }
        }

        Debug.LogFormat("No item called {0} found.", _name);
        return null;
    }
    #endregion
}
