/*
 * A ScriptableObject database for room spawns. GetSingleRoomSpawnByName finds a room's spawn set
 * by a case-insensitive name prefix. GetSingleEnemyDataByName resolves an enemy name to its act
 * stats, which is how spawn entries with no enemy data assigned get their data. The nested Loaded*
 * classes hold a flat serialized view of six acts, each with up to six enemy slots per room.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VALLARIA
{
	[CreateAssetMenu(fileName = "EnemyDataRoomSpawns", menuName = "Assets/EnemyDataRoomSpawns", order = 1)]
	public class EnemyData_RoomSpawns : ScriptableObject 
	{
		//Paths
		[SerializeField]
		string _enemySpawnSavePath = "Assets/Resources/EnemyData/";

		[SerializeField]
		string _enemySpawnDataPath;


		[SerializeField]
		EnemyDataActStats[] _enemyStats;


		[SerializeField]
		string _objectSuffix;


		public LoadedActRoomSpawns DEBUG_actSpawns;

		[SerializeField]
		List<EnemyDataRoomSpawns> _loadedRoomSpawns = new List<EnemyDataRoomSpawns> ();

		[System.Serializable]
		public class LoadedActRoomSpawns
		{
			public LoadedRoomSpawns[] Act1;
			public LoadedRoomSpawns[] Act2;
			public LoadedRoomSpawns[] Act3;
			public LoadedRoomSpawns[] Act4;
			public LoadedRoomSpawns[] Act5;
			public LoadedRoomSpawns[] Act6;

			/// <summary>
			/// Swaps each act for an empty array rather than null, so code that walks the acts sees
			/// zero rooms.
			/// </summary>
			public void ClearActs()
			{
				Act1 =new LoadedRoomSpawns[0];
				Act2 =new LoadedRoomSpawns[0];
				Act3 =new LoadedRoomSpawns[0];
				Act4 =new LoadedRoomSpawns[0];
				Act5 =new LoadedRoomSpawns[0];
				Act6 =new LoadedRoomSpawns[0];
			}//-------------------------
		}//--------------------

		[System.Serializable]
		public class LoadedRoomSpawns
		{
			public string Room;


			public string Enemy1;
			public int 
				Enemy1Amount,
				Enemy1ToughChance,
				Enemy1NightmareChance;


			public string Enemy2;
			public int
				Enemy2Amount,
				Enemy2ToughChance,
				Enemy2NightmareChance;


			public string Enemy3;
			public int 
				Enemy3Amount,
				Enemy3ToughChance,
				Enemy3NightmareChance;


			public string Enemy4;
			public int 
				Enemy4Amount,
				Enemy4ToughChance,
				Enemy4NightmareChance;


			public string Enemy5;
			public int 
				Enemy5Amount,
				Enemy5ToughChance,
				Enemy5NightmareChance;


			public string Enemy6;
			public int 
				Enemy6Amount,
				Enemy6ToughChance,
				Enemy6NightmareChance;
		}




		/// <summary>
		/// Does a case-insensitive prefix match and returns the first entry found, so list order
		/// matters. For example, "forest" matches a room named "Forest_02". A null name becomes
		/// empty, and an empty prefix matches every name, so it returns the first room. With no
		/// match it logs an error and returns null.
		/// </summary>
		public EnemyDataRoomSpawns GetSingleRoomSpawnByName(string inName)
		{
			if(inName ==null)
				inName =string.Empty;

			inName =inName.ToLower();

			for(int a=0; a<_loadedRoomSpawns.Count;a++)
			{
				if(_loadedRoomSpawns[a].RoomName.ToLower().StartsWith(inName))
				{
					return _loadedRoomSpawns[a];
				}
			}
			Debug.LogErrorFormat("Cannot find RoomName for {0}", inName);
			return null;
		}//---------------

		/// <summary>
		/// Lowercases both names and removes their spaces before comparing, so "Yakuza Female"
		/// equals "yakuzafemale". Null slots are logged and skipped. Returns null after an error
		/// log when nothing matches.
		/// </summary>
		public EnemyDataActStats GetSingleEnemyDataByName(string inName)
		{
			inName =inName.ToLower();
			inName =inName.Replace(" ", string.Empty);

			for(int a=0; a<_enemyStats.Length;a++)
			{
				if(_enemyStats[a] ==null)
				{
					Debug.LogErrorFormat("_enemyStats[{0}] is null", a);
					continue;
				}

				string sEnemyName = _enemyStats[a].EnemyName.ToLower();
				sEnemyName =sEnemyName.Replace(" ",string.Empty);

				if(sEnemyName.Equals(inName))
					return _enemyStats[a];

				// An extra rule: a lookup containing "yakuzaf" is accepted by any entry whose name
				// contains both "yakuza" and "female".
				if(inName.Contains("yakuzaf") && sEnemyName.Contains("yakuza") && sEnemyName.Contains("female"))
					return _enemyStats[a];
			}


			Debug.LogErrorFormat("Cannot find _enemyStats for {0}", inName);
			return null;
		}//-----------
	}//-------------------
}
