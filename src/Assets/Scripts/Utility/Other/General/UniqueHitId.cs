/// <summary>
/// Hands out increasing integer ids, starting at 0, one per call.
/// </summary>
public static class UniqueHitId
{
	static int _id = 0;

	public static int GetId() { return _id++; }
}
