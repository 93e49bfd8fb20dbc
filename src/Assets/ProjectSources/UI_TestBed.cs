/*
 * Debug overlay, kept as a singleton that survives scene loads, which gathers gameplay counters
 * and shows elapsed time. The counters cover enemy deaths overall and per player, experience,
 * distance and money. Each statistic has a text element in allTMP at the index of its TestType
 * value. The Add methods always accumulate, but they redraw a text only while it is active. Toggle
 * fills a text before showing it, and SetMainPanel shows the container only while some text is
 * active and forces its layout to rebuild.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using NaughtyAttributes;
using System;

namespace VALLARIA
{
	public class UI_TestBed : MonoBehaviour
	{
		/// <summary>
		/// The values index allTMP: Death 0, Exp 1, DistanceTraveled 2, Money 3, Time 4; Max equals
		/// the count of real entries.
		/// </summary>
		enum TestType
		{
			Death, 
			Exp,
			DistanceTraveled,
			Money,
			Time,
			Max
		}

		/// <summary>
		/// Set by the first Awake to run; later copies destroy themselves.
		/// </summary>
		static UI_TestBed _instance;
		[SerializeField, BoxGroup("Text")]
		TextMeshProUGUI[] allTMP;
		[SerializeField]
		GameObject mMainPanel;

		int nExpAccumulatedOverTime = 0;

		Dictionary<string, int> mDic_HowEnemiesAndKilled = new Dictionary<string, int>();
		/// <summary>
		/// Per-player kill tallies, each created on that player's first kill; the array has two
		/// slots, so only player IDs 0 and 1 fit, and other IDs throw IndexOutOfRangeException.
		/// </summary>
		Dictionary<string, int>[] mArrayOfHowEnemiesAndKilled = new Dictionary<string, int>[2];

		Dictionary<int, float> mDictionary_PlayerIDToDistanceTravel = new Dictionary<int, float>();
		Dictionary<int, float> mDictionary_PlayerIDToMoney = new Dictionary<int, float>();

		public static UI_TestBed Instance
		{
			get
			{
				if(_instance == null)
				{
					// For an active prefab, the new copy's Awake runs during Instantiate and sets
					// _instance before the getter returns.
					GameObject _prefab = Resources.Load<GameObject>("Prefab/TestBedCanvas");
					Instantiate(_prefab);
				}
				return _instance;
			}
		}

		public bool IsEnabled { get; set; }

		public void Awake()
		{
			//If there's already an instance, destroy the scene version.
			if (_instance != null && _instance != this)
			{
				Destroy(gameObject);
			}
			else
			{
				_instance = this;
				//Turn off all panels at start.
				for (int i = 0; i < allTMP.Length; ++i)
				{
					allTMP[i].gameObject.SetActive(false);
				}
				mMainPanel.SetActive(false);
				IsEnabled = true;
				// Keeps the overlay and every accumulated counter alive across scene loads.
				DontDestroyOnLoad(_instance.gameObject);
			}
		}
		private void Toggle(TextMeshProUGUI textToTurnOn, Action<TextMeshProUGUI> ActionToCallBeforeTurnOn)
		{
			bool bIsActive = textToTurnOn.gameObject.activeSelf;
			if (bIsActive)
			{
				textToTurnOn.gameObject.SetActive(false);
			}
			else
			{
				// The text is filled before it is shown, so it appears with current values.
				ActionToCallBeforeTurnOn.Invoke(textToTurnOn);
				textToTurnOn.gameObject.SetActive(true);
			}
			
			SetMainPanel();
		}

		public void FixedUpdate()
		{
			// activeInHierarchy also requires the main panel to be on, and the time text is
			// refreshed at the fixed timestep rather than every frame.
			if(allTMP[(int)TestType.Time].gameObject.activeInHierarchy)
			{
				FillTimeSinceStart(allTMP[(int)TestType.Time]);
			}
		}

		private void SetMainPanel()
		{
			//See if any test is on.
			bool bTestActivated = false;
			for(int i = 0; i < allTMP.Length; ++i)
			{
				if (allTMP[i].gameObject.activeSelf) { bTestActivated = true; }
			}

			//If there's at least one test on enable the main panel.
			mMainPanel.SetActive(bTestActivated);

			//Refresh it's layout (seems like that's the only way to refresh it)
			if (bTestActivated)
			{
				UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(mMainPanel.GetComponent<RectTransform>());
			}
		}

		#region Test functions
		public void AddDeath(string szName)
		{
			DictionaryAddToDeath(mDic_HowEnemiesAndKilled, szName);
		}
		public void AddDeathByPlayer(int nPlayerID, string szWhoWasKilled)
		{
			if(mArrayOfHowEnemiesAndKilled[nPlayerID] == null)
			{
				mArrayOfHowEnemiesAndKilled[nPlayerID] = new Dictionary<string, int>();
			}

			var mDic_Death = mArrayOfHowEnemiesAndKilled[nPlayerID];
			DictionaryAddToDeath(mDic_Death, szWhoWasKilled);
		}
		/// <summary>
		/// A missing key starts at 0 before the increment, so a first kill records 1. The death
		/// text is then redrawn from both the overall and the per-player tallies, whichever
		/// dictionary was updated.
		/// </summary>
		private void DictionaryAddToDeath(Dictionary<string, int> dictionary_Enemy_Death, string szWhoWasKilled)
		{
			if (!dictionary_Enemy_Death.ContainsKey(szWhoWasKilled))
			{
				dictionary_Enemy_Death.Add(szWhoWasKilled, 0);
			}
			++dictionary_Enemy_Death[szWhoWasKilled];

			if (allTMP[0].gameObject.activeSelf)
			{
				FillOutEnemyDeath(allTMP[0]);
			}
		}
		private void FillOutEnemyDeath(TextMeshProUGUI inTMP)
		{
			StringBuilder mBuilder = new StringBuilder("(3) EnemyDeath\t\n");
			foreach (var mPair in mDic_HowEnemiesAndKilled)
			{
				mBuilder.AppendLine(string.Format("{0}:\t{1}", mPair.Key, mPair.Value));
			}

			mBuilder.AppendLine("---Killed by player---");
			// Only slots that have at least one recorded kill are printed.
			for (int i = 0; i < mArrayOfHowEnemiesAndKilled.Length; ++i)
			{
				var dictionary = mArrayOfHowEnemiesAndKilled[i];
				if (dictionary != null)
				{
					mBuilder.AppendLine(string.Format("Player {0}", i));
					foreach (var mPair in dictionary)
					{
						mBuilder.AppendLine(string.Format("{0}:\t{1}", mPair.Key, mPair.Value));
					}
				}
			}

			inTMP.SetText(mBuilder);
		}

		public void AddEXP(int nEXP)
		{
			nExpAccumulatedOverTime += nEXP;
			if (allTMP[1].gameObject.activeSelf)
			{
				FillOutExp(allTMP[1]);
			}
		}

		private void FillOutExp(TextMeshProUGUI inTMP)
		{
			StringBuilder mBuilder = new StringBuilder("(4) EXP:\n");
			mBuilder.AppendLine(string.Format("Accumulated From Start: {0}", nExpAccumulatedOverTime));
			mBuilder.AppendLine("Notes for players below. Data could be reset after leaving a Scene.");
			// Reads live Player objects in the scene rather than stored data; the next-level
			// figure indexes ExpPerLevel at Level + 1, so that table needs an entry beyond the
			// current level.
			foreach (var c_Segment in FindObjectsOfType<Player>())
			{
				mBuilder.AppendLine(string.Format("{0} : \tLevel= {1}\tExp= {2}\tNextLevelUp= {3}",
					c_Segment.name, 
					c_Segment._PlayerStatSystem.Level, 
					c_Segment._PlayerStatSystem.EXP, 
					c_Segment._PlayerStatSystem.ExpPerLevel[c_Segment._PlayerStatSystem.Level + 1]));
			}

			inTMP.SetText(mBuilder);
		}
		public void AddDistance(int nPlayerID, float fDistanceFromLastFrame)
		{
			if(!mDictionary_PlayerIDToDistanceTravel.ContainsKey(nPlayerID))
			{
				mDictionary_PlayerIDToDistanceTravel.Add(nPlayerID, 0.0f);
			}
			// Per-frame distances are summed by player ID, with each key created on its first
			// report.
			mDictionary_PlayerIDToDistanceTravel[nPlayerID] += fDistanceFromLastFrame;

			if (allTMP[2].gameObject.activeSelf)
			{
				FillOutDistanceTraveled(allTMP[2]);
			}
		}

		private void FillOutDistanceTraveled(TextMeshProUGUI inTMP)
		{
			StringBuilder mBuilder = new StringBuilder("(5) DistanceWalked\t\n");
			foreach (var mPair in mDictionary_PlayerIDToDistanceTravel)
			{
				// The "#,0.00" format prints group separators and two decimals, so 1234.5 shows as
				// 1,234.50 under a culture that uses comma grouping.
				mBuilder.AppendLine(string.Format("Player ID ({0}):\t{1}", mPair.Key, mPair.Value.ToString("#,0.00")));
			}

			inTMP.SetText(mBuilder);
		}

		public void AddMoney(int nPlayerID, float fMoney)
		{
			if (!mDictionary_PlayerIDToMoney.ContainsKey(nPlayerID))
			{
				mDictionary_PlayerIDToMoney.Add(nPlayerID, 0.0f);
			}
			mDictionary_PlayerIDToMoney[nPlayerID] += fMoney;

			if (allTMP[3].gameObject.activeSelf)
			{
				FillOutMoneyCollected(allTMP[3]);
			}
		}
		private void FillOutMoneyCollected(TextMeshProUGUI inTMP)
		{
			StringBuilder mBuilder = new StringBuilder("(6) Money Collected\t\n");
			// The total is summed over the same entries printed above.
			float fTotal = 0.0f;
			foreach (var mPair in mDictionary_PlayerIDToMoney)
			{
				mBuilder.AppendLine(string.Format("Player ID ({0}):\t{1}", mPair.Key, mPair.Value.ToString("#,0.00")));
				fTotal += mPair.Value;
			}

			mBuilder.AppendLine(string.Format("Total Money collected = {0}", fTotal.ToString("#,0.00")));

			inTMP.SetText(mBuilder);
		}
		private void FillTimeSinceStart(TextMeshProUGUI inTMP)
		{
			StringBuilder mBuilder = new StringBuilder("(7) Time counter\t\n");
			int nMinutes = 0;
			int nSeconds = 0;

			// Minutes and seconds come from the same truncated second count; for example, 125.7 s
			// gives 2m 5s.
			nMinutes = GetMinutes(Time.realtimeSinceStartup);
			nSeconds = GetSeconds(Time.realtimeSinceStartup);

			mBuilder.AppendLine(string.Format("Time since Startup {0}m {1}s", nMinutes, nSeconds));

			CalculateMinutesAndSeconds(Time.timeSinceLevelLoad, out nMinutes, out nSeconds);
			mBuilder.AppendLine(string.Format("Time since Level loaded {0}m {1}s", GetMinutes(Time.timeSinceLevelLoad), GetSeconds(Time.timeSinceLevelLoad)));

			inTMP.SetText(mBuilder);
		}

		/// <summary>
		/// Truncates toward zero before splitting, so 59.9 s yields 0 minutes and 59 seconds.
		/// </summary>
		private void CalculateMinutesAndSeconds(float fTime, out int nMinutes, out int nSeconds)
		{
			nSeconds = (int)fTime;
			nMinutes = nSeconds / 60;
			nSeconds = nSeconds % 60;
		}
		private int GetMinutes(float fTime)
		{
			int nSeconds = (int)fTime;
			return nSeconds / 60;
		}
		private int GetSeconds(float fTime)
		{
			int nSeconds = (int)fTime;
			return nSeconds % 60;
		}
		#endregion
	}
}
