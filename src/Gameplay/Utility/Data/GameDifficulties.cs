/// <summary>
/// Two difficulties; NORMAL and HARD are aliases with the same values.
/// </summary>
public enum GameDifficulties
{
    Normal,
    Hard,
    NORMAL = Normal, HARD = Hard
}
