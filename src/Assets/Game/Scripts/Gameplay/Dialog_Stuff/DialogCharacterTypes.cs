/// <summary>
/// Six dialog speaker kinds; Count, valued 6, equals their number.
/// </summary>
public enum DialogCharacterTypes
{
	System,
	Boss,
	Player,
	Quest,
	Thug,
	Passive,
	Count
}
