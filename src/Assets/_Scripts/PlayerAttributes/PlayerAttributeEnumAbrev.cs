/// <summary>
/// Two-letter attribute codes, in the same order as PlayerAttributeEnum.
/// </summary>
public enum PlayerAttributeEnumAbrev
{
    ST,
    SP,
    AG,
    WP,
    AT,
    LK
}
