/*
 * Supplies the room spawn table for the current game mode through a lazily created singleton that
 * survives scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VALLARIA {
	public class EnemyDataRoomSpawns_Manager : MonoBehaviour {

		[SerializeField]
		EnemyData_RoomSpawns _singlePlayerRoomSpawn;

		[SerializeField]
		EnemyData_RoomSpawns _multiPlayerRoomSpawn;

		[SerializeField]
		EnemyData_RoomSpawns _singlePlayerPlusRoomSpawn;

		[SerializeField]
		EnemyData_RoomSpawns _multiPlayerPlusRoomSpawn;

		static EnemyDataRoomSpawns_Manager _instance;
		public static EnemyDataRoomSpawns_Manager Instance {
			get {
				// The first access loads the prefab from Resources, instantiates it and marks it
				// DontDestroyOnLoad, so later calls reuse the same component.
				if (_instance == null) {
					GameObject prefab = Resources.Load<GameObject>("Prefab/EnemyDataRoomSpawnsManager");
					GameObject g = Instantiate(prefab);
					DontDestroyOnLoad(g);
					_instance = g.GetComponent<EnemyDataRoomSpawns_Manager>();
				}

				return _instance;
			}
		}

		/// <summary>
		/// Picks one of four tables on every call from the current New Game Plus and single-player
		/// flags; for example, New Game Plus in multiplayer returns _multiPlayerPlusRoomSpawn.
		/// </summary>
		public EnemyData_RoomSpawns GetMainEnemyDataRoomSpawn() {
			if (PersistentData.Instance.IsNewGamePlus) {
				return GlobalSettings.instance.SinglePlayer ? _singlePlayerPlusRoomSpawn : _multiPlayerPlusRoomSpawn;
			} else {
				return GlobalSettings.instance.SinglePlayer ? _singlePlayerRoomSpawn : _multiPlayerRoomSpawn;
			}
		}
	}
}
