/*
 * Data_InventoryDatabase subclass with no members of its own, creatable from its own asset menu
 * entry.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ItemDatabase_QuestItemRequirement", menuName = "Assets/Inventory/QuestItemRequirementDatabase", order = 1)]
public class Data_InventoryDatabaseQuestItemRequirement : Data_InventoryDatabase
{
}
