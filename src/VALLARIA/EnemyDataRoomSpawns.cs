/*
 * Describes, for each act, which enemies a room spawns, how many of each, and the chances of tough
 * or nightmare variants, stored as a Unity asset of serialized lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALLARIA {
	public class EnemyDataRoomSpawns : ScriptableObject {
		[SerializeField]
		public string RoomName;

		[SerializeField]
		List<ActSpawn> _actSpawns;

		[System.Serializable]
		public class ActSpawn {
			public string ActName;
			public int Act;

			public List<EnemySpawnData> EnemySpawns;
		}

		[System.Serializable]
		public class EnemySpawnData {
			public string EnemyName;
			/// <summary>
			/// EnemyName is a separate string and nothing here keeps it matched to this asset.
			/// </summary>
			public EnemyDataActStats EnemyData;
			public int SpawnAmount;
			public float ToughChance;
			public float NightmareChance;
		}

		public List<ActSpawn> ActSpawns { get => _actSpawns; set => _actSpawns = value; }
	}
}
