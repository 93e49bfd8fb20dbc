/// <summary>
/// Two player slots: PLAYER_ONE is 0, PLAYER_TWO is 1.
/// </summary>
public enum PLAYER_ID
{
    PLAYER_ONE,
    PLAYER_TWO
}
