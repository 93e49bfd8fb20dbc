/// <summary>
/// No members, so any value is a cast integer, default 0.
/// </summary>
public enum EquipTypes
{
}
