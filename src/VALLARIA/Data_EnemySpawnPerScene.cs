/*
 * Stores per-act enemy spawn data. Each act entry holds separate solo and multiplayer settings:
 * the enemy classes that may spawn, each with a weight and an optional gating event, plus a spawn
 * count, a per-spawn interval and an on-screen count. The act array defaults to five entries.
 */
using UnityEngine;

namespace VALLARIA {
    [CreateAssetMenu(fileName = "Data_EnemySpawnPerScene", menuName = "Data/EnemySpawnPerScene", order = 1)]
	public class Data_EnemySpawnPerScene : ScriptableObject
	{
        [System.Serializable]
        public class EnemyToSpawnData
        {
            public CombatEnitityMainManager.EnemyClassType mWhomToSpawn;
            public RCG_Event _SpawnOnlyWhenEventCalled;
			public float fWeightToSpawn = 1.0f;
        }

        [System.Serializable]
        public class StageDataPerPlayer
        {
            public EnemyToSpawnData[] _AllEnemiesThatCanBeSpawn;
            public int _SpawnCount = 3;
            public float _HowLongForEachSpawn = 5.0f;
            public int _HowManyOnScreenAllTheTime = 3;
        }
        [System.Serializable]
        public class EachStagePerAct
        {
            public StageDataPerPlayer _SoloPlayer;
            public StageDataPerPlayer _MultiPlayer;
        }

        public EachStagePerAct[] mAllActs = new EachStagePerAct[5];
    }
}
