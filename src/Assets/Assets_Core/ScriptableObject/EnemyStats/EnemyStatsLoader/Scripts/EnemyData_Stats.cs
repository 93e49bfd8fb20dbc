/*
 * A ScriptableObject asset, created from the Assets/EnemyStats menu, that holds save and data path
 * settings and a serialized table of per-act enemy stats for the inspector. It has no methods, so
 * the fields are filled and read only through Unity serialization.
 */
using UnityEngine;

namespace VALLARIA
{
	[CreateAssetMenu(fileName = "EnemyStats", menuName = "Assets/EnemyStats", order = 1)]
	public class EnemyData_Stats : ScriptableObject {
		
		//Paths
		[SerializeField]
		string _enemyStatsSavePath = "Assets/Resources/EnemyData/";

		[SerializeField]
		string _enemyStatsDataPath;

		[SerializeField]
		string _objectSuffix;

		[SerializeField]
		LoadedEnemyActStatsArray _displayedLoad;

		[System.Serializable]
		public class LoadedEnemyActStatsArray
		{	
			public LoadedActStat[] Stats;
		}

		/// <summary>
		/// One stats row: the enemy's name and act, its stamina, the damage of up to six attacks,
		/// and the XP it gives.
		/// </summary>
		[System.Serializable]
		public class LoadedActStat
		{	
			public string EnemyName;
			public int Act;

			public int Stamina;
			public int Attack1Damage;
			public int Attack2Damage;
			public int Attack3Damage;
			public int Attack4Damage;
			public int Attack5Damage;
			public int Attack6Damage;

			public int XP;
		}
	}
}
