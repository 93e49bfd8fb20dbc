/// <summary>
/// Three quest progress states; InProgress, value 0, is the default.
/// </summary>
public enum QuestStates
{
    InProgress,
    Complete,
    FullComplete
}
