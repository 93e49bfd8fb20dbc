/// <summary>
/// Five direction modifiers; None, value 0, is the unset default.
/// </summary>
public enum InputDirectionModifier
{
    None,
    Forward,
    Back,
    Up,
    Down
}
