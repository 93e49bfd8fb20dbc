/// <summary>
/// Two menu kinds: Phone is 0 and MainMenu is 1.
/// </summary>
public enum MenuTypes
{
    Phone,
    MainMenu
}
