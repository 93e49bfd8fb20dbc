/*
 * Holds one enemy's stats for each act as a Unity asset and looks up the row for a given act,
 * falling back to the first row when no act matches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALLARIA {
	public class EnemyDataActStats : ScriptableObject {
		[SerializeField]
		public string EnemyName;

		[SerializeField]
		List<ActStat> _actStats;

		[System.Serializable]
		public class ActStat {
			public string StatName;
			public int Act;
			public int Stamina;
			public int Attack1Damage;
			public int Attack2Damage;
			public int Attack3Damage;
			public int Attack4Damage;
			public int Attack5Damage;
			public int Attack6Damage;
			public int XP;

			/// <summary>
			/// Copies every stat from a loaded row except StatName, which keeps the value it
			/// already had.
			/// </summary>
			public void CopyLoadedData(EnemyData_Stats.LoadedActStat _load) {
				Act = _load.Act;
				Stamina = _load.Stamina;
				Attack1Damage = _load.Attack1Damage;
				Attack2Damage = _load.Attack2Damage;
				Attack3Damage = _load.Attack3Damage;
				Attack4Damage = _load.Attack4Damage;
				Attack5Damage = _load.Attack5Damage;
				Attack6Damage = _load.Attack6Damage;
				XP = _load.XP;
			}
		}

		[SerializeField]
		public bool _SummonOnlyIfEventTriggered;

		[SerializeField]
		public RCG_Event _Event_SummonOnlyIfThisTriggered;

		public List<ActStat> ActStats { get => _actStats; set => _actStats = value; }
		/// <summary>
		/// Returns the first list entry whatever its Act value, so it is the lowest act only if the
		/// list is ordered that way, and it throws on an empty list.
		/// </summary>
		public ActStat LowestActStat { get {return _actStats[0]; } }

		/// <summary>
		/// Scans in list order and returns the first row whose Act equals the argument, so when two
		/// rows share an act the earlier one wins.
		/// </summary>
		public ActStat GetActStat(int _act) {
			for (int i = 0; i < _actStats.Count; i++) {
				if (_actStats[i].Act == _act) {
					return _actStats[i];
				}
			}

			Debug.Log("Enemy " + EnemyName + " does not have act data for " + _act + ".");
			Debug.Log("Using Lowest Act Stat instead.");
			return LowestActStat;
		}
	}
}
