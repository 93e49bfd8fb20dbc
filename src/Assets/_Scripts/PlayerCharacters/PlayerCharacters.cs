/// <summary>
/// Four playable characters numbered 0 to 3; Count equals 4.
/// </summary>
public enum PlayerCharacters
{
    Misako,
    Kyoko,
    Kunio,
    Riki,
    Count
}
