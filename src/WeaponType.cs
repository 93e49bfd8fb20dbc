/// <summary>
/// Two values. OneHanded comes first, so it is the enum's default value.
/// </summary>
public enum WeaponType
{
    OneHanded,
    TwoHanded
}
