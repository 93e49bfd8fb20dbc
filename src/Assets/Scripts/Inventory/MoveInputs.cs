/// <summary>
/// Fourteen move input tokens, numbered 0 to 13 in declared order.
/// </summary>
public enum MoveInputs
{
    A,
    B,
    X,
    Y,
    Block,
    Charge,
    Comma,
    Dash,
    Down,
    Left,
    Right,
    Up,
    Plus,
    Rapidly
}
