/// <summary>
/// Four move kinds numbered 0 to 3; Grab is the default.
/// </summary>
public enum MoveTypes
{
    Grab,
    Aerial,
    Running,
    Behind_Grab
}
