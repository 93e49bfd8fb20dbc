/// <summary>
/// Update timing choice with one member, Update, whose value is 0.
/// </summary>
public enum UpdateType
{
    Update
}
