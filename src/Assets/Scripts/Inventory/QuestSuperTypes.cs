/// <summary>
/// Four quest categories; Critical, value 0, is the unset default.
/// </summary>
public enum QuestSuperTypes
{
    Critical,
    Optional,
    Collection,
    Socialite
}
