/// <summary>
/// Four categories. Hardware comes first, so it is the enum's default value.
/// </summary>
public enum WeaponCategory
{
    Hardware,
    Household,
    Sports,
    Toys
}
