/// <summary>
/// One quest sub-kind, Timed, which is also the default 0.
/// </summary>
public enum QuestSubTypes
{
    Timed
}
