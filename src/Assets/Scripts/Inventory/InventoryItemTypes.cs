/// <summary>
/// Five item kinds; Usable is another name for Useable, both 0.
/// </summary>
public enum InventoryItemTypes
{
    Useable,
    Equip,
    Move,
    Quest,
    QuestItem,
    Usable = Useable
}
