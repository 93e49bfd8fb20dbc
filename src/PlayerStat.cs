namespace VALLARIA
{
	// One stat's entry in PlayerStatsPerLevelUp; nothing reads its values yet.
	[System.Serializable]
	public class PlayerStat
	{
	}
}
