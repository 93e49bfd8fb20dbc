/// <summary>
/// Screen identifiers; it holds a single value, MapV2.
/// </summary>
public enum ScreenList
{
    MapV2
}
