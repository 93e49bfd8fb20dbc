/*
 * Serializable group of seven PlayerStat values, one per player attribute, edited and saved
 * together.
 */
namespace VALLARIA
{
	[System.Serializable]
	public class PlayerStatsPerLevelUp
	{
		public PlayerStat Stamina;
		public PlayerStat Special;
		public PlayerStat Agility;
		public PlayerStat Weapons;
		public PlayerStat Attack;
		public PlayerStat Luck;
		public PlayerStat Inventory;
	}
}
