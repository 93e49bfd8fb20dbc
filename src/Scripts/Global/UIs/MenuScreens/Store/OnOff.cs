/// <summary>
/// Two-state switch value; by declaration order Off is 0 and On is 1.
/// </summary>
public enum OnOff
{
	Off,
	On
}
