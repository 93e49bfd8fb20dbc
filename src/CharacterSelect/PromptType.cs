/// <summary>
/// Thirteen prompt kinds: four button letters, then actions, stick, trigger and directions.
/// </summary>
public enum PromptType
{
    A,
    B,
    X,
    Y,
    Accept,
    Cancel,
    Start,
    LStick,
    RTrigger,
    MoveUp,
    MoveDown,
    MoveLeft,
    MoveRight
}
