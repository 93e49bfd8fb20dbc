/// <summary>
/// Four door entry directions; Left, value 0, is the unset default.
/// </summary>
public enum DoorEnterDirection
{
	Left,
	Right,
	Up,
	Down
}
