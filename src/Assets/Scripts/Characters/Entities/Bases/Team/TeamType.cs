/// <summary>
/// Team tags; None, value 0, is the default of unset fields.
/// </summary>
public enum TeamType
{
    None,
    Player,
    Player2,
    Enemy
}
