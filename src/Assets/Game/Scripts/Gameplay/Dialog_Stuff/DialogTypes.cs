/// <summary>
/// Eight dialog kinds numbered 0 to 7, with no Count entry.
/// </summary>
public enum DialogTypes
{
	SeePlayer,
	KillPlayer,
	Dies,
	IfInterrupted,
	JustHit,
	Weakened,
	Gloat,
	Misc
}
