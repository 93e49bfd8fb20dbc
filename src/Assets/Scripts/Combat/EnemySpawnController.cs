/*
 * Drives enemy spawning for the active scene in one of two modes. Start calls LoadRoomSpawnData,
 * which looks up room-spawn data by scene name. If it is found, CoSpawning4 spawns entries from
 * the current act until each entry's quota is used, rolling tough or nightmare difficulty first.
 * Otherwise CoSpawning3 spends a SpawnCount budget with a weighted per-scene table while keeping a
 * minimum number on screen. _coSpawning ensures only one spawning coroutine runs, and ScreenLock
 * state changes flip a master switch that pauses spawning. RestartSpawnCounter starts a delayed
 * new wave once enemies are cleared, and enemies in later waves are flagged _NoExpLowCash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VALLARIA
{
	public class EnemySpawnController : MonoBehaviour 
	{
		/// <summary>
		/// While false, SetEnabledCorutine(true) returns without starting anything; only
		/// SetMasterEnablDisable changes it.
		/// </summary>
		public bool _MasterEnableDisable =true;

		/// <summary>
		/// _FirstWaveCompleted is set by WaitThenRestartSpawn and marks enemies from later waves.
		/// _GottenStaticEnemies makes the enemy snapshot be taken once.
		/// _RoomSpawn_NightmareHasSpawned is set once a nightmare is rolled and is not cleared
		/// here, which limits nightmares to one per controller.
		/// </summary>
		bool

			_FirstWaveCompleted =false,
			_GottenStaticEnemies =false,
			_RoomSpawn_NightmareHasSpawned =false;

		[NaughtyAttributes.BoxGroup("EnemyData_RoomSpawns")]
		[SerializeField]
		string _RoomSpawns;

		[NaughtyAttributes.BoxGroup("EnemyData_RoomSpawns")]
		EnemyData_RoomSpawns _RoomSpawn_Database_Main =null;

		bool _UseRoomSpawn =false;
		[NaughtyAttributes.BoxGroup("EnemyData_RoomSpawns")]
		EnemyDataRoomSpawns _roomSpawn =null;

		/// <summary>
		/// One counter per spawn entry of the chosen act, rebuilt by LoadRoomSpawnData.
		/// </summary>
		List<RoomSpawn_EnemyToSpawnWithRoomSpawn> _lstEnemyToSpawnWithRoomSpawn =new List<RoomSpawn_EnemyToSpawnWithRoomSpawn>();

		Transform[] mTransform_Players;

		[SerializeField]
		private Data_EnemySpawnPerScene 
			mEnemySpawnPerScene;

		/// <summary>
		/// The remaining budget in table mode, lowered by each successful spawn.
		/// </summary>
		[SerializeField]
		int SpawnCount =10;

		/// <summary>
		/// The value SpawnCount is restored to when a new wave starts in table mode.
		/// </summary>
		int SpawnCountStart =10;

		/// <summary>
		/// CoSpawning3 only spawns while the enemy team has fewer members than this.
		/// </summary>
		[SerializeField]
		int HowManyOnScreenAllTheTime =3;

		[NaughtyAttributes.BoxGroup("For Level Editor")]
		[SerializeField]
		float HowLongForEachSpawn =5f;

		[NaughtyAttributes.BoxGroup("For Level Editor")]
		float HowLongForNextWaveAfterLastBeggingOrDefeated =20f;

		/// <summary>
		/// A snapshot of the enemies present at the first room-spawn check. Room spawning holds off
		/// until every one of them is destroyed.
		/// </summary>
		CombatEntity[] allStaticEnemies;

		Coroutine _coSpawning;

		Data_EnemySpawnPerScene.EnemyToSpawnData[] WhichEnemyToSpawn;

		/// <summary>
		/// A scratch list reused by RoomSpawn_GetWhichOneToSpawn so no new list is allocated for
		/// each pick.
		/// </summary>
		List<RoomSpawn_EnemyToSpawnWithRoomSpawn> _LstCanSpawn =new List<RoomSpawn_EnemyToSpawnWithRoomSpawn>();

		ScreenLock[] _AllScreenLock;

		/// <summary>
		/// Enabling first zeroes the spawned counts, then counts the enemies already in the scene
		/// against the quotas. The coroutine is then started with resetClearAmount false, because
		/// the default reset would wipe that recount.
		/// </summary>
		public void SetMasterEnablDisable(bool bEnable)
		{
			if(bEnable)
			{
				_MasterEnableDisable =true;
				RoomSpawn_ClearAllAmount();
				RoomSpawn_CheckForExistingEnemiesAndAddToCount();
				SetEnabledCorutine(true, resetClearAmount:false);
			}
			else
			{
				_MasterEnableDisable =false;
				SetEnabledCorutine(false);
			}
		}//--------------------------------

		/// <summary>
		/// resetClearAmount zeroes the room-spawn counters before starting. Starting does nothing
		/// if a coroutine is already running.
		/// </summary>
		public void SetEnabledCorutine(bool bEnable, bool resetClearAmount =true)
		{
			if(bEnable)
			{
				if(!_MasterEnableDisable)
					return;

				if(resetClearAmount)
				{
					RoomSpawn_ClearAllAmount();
				}
				StartSpawnCorutine();
			}
			else
			{
				StopSpawnCorutine();
			}
		}//-------------------

		/// <summary>
		/// Returns 0 while any enemy from the initial snapshot still exists. After that it returns
		/// the sum of each entry's remaining quota: entries with 3 and 2 left give 5.
		/// </summary>
		public int RoomSpawn_GetSpawnLeft()
		{
			if(!AllStaticEnemiesGone())
			{
				return 0;
			}

			int iReturn =0;
			for(int a=0; a<_lstEnemyToSpawnWithRoomSpawn.Count; a++)
				iReturn += _lstEnemyToSpawnWithRoomSpawn[a].SpawnLeft();

			return iReturn;
		}//---------------------

		/// <summary>
		/// Unity's overloaded == treats destroyed objects as null, so destroyed snapshot entries
		/// are skipped. When all are gone, the array is set to null, and because
		/// _GottenStaticEnemies is already true it is never fetched again, so later calls return
		/// true at once. An empty first snapshot also returns true.
		/// </summary>
		bool AllStaticEnemiesGone()
		{
			if(allStaticEnemies ==null && !_GottenStaticEnemies)
			{
				allStaticEnemies = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy).ToArray();
				_GottenStaticEnemies =true;
			}


			if(allStaticEnemies ==null)
			{
				return true;
			}

			bool bReturn =true;
			for(int a=0; a<allStaticEnemies.Length; a++)
			{
				if(allStaticEnemies[a] ==null)
					continue;

				bReturn =false;
				break;
			}
			if(bReturn)
			{
				allStaticEnemies =null;
				return true;
			}
			return false;
		}//------------------

		/// <summary>
		/// Picks uniformly among entries that still have quota, not by how much they have left.
		/// With A at 5 left and B at 1 left, each has a 50% chance.
		/// </summary>
		RoomSpawn_EnemyToSpawnWithRoomSpawn RoomSpawn_GetWhichOneToSpawn()
		{
			int iSpawnLeft =RoomSpawn_GetSpawnLeft();
			if(iSpawnLeft<=0)
			{
				Debug.LogError("NoSpawn Left");
				return null;
			}

			_LstCanSpawn.Clear();
			for(int a=0; a < _lstEnemyToSpawnWithRoomSpawn.Count; a++)
			{
				RoomSpawn_EnemyToSpawnWithRoomSpawn singleEnemySpawn =_lstEnemyToSpawnWithRoomSpawn[a];
				if(singleEnemySpawn.SpawnLeft()>0)
				{
					_LstCanSpawn.Add(singleEnemySpawn);
				}
			}

			if(_LstCanSpawn.Count<=0)
			{
				Debug.LogError("NoSpawn Left");
				return null;
			}

			int iRandom =UnityEngine.Random.Range(0, _LstCanSpawn.Count);
			return _LstCanSpawn[iRandom];
		}//----------------------

		/// <summary>
		/// Only resets counters in room mode; the table mode uses SpawnCount instead.
		/// </summary>
		void RoomSpawn_ClearAllAmount()
		{
			if(_UseRoomSpawn)
			{
				for(int a=0; a < _lstEnemyToSpawnWithRoomSpawn.Count; a++)
				{
					_lstEnemyToSpawnWithRoomSpawn[a]._AmountSpawned =0;
				}
			}
		}//------------------------

		/// <summary>
		/// The act index comes from LastActCompleted and is clamped to the last act the room
		/// defines. Entries without enemy data are resolved by name, and entries gated on an event
		/// that has never fired are skipped. Each kept entry records its class type, which
		/// RoomSpawn_StartAddToAmount and RoomSpawn_CanWeGetTough use to match live enemies.
		/// </summary>
		public void LoadRoomSpawnData()
		{
			_UseRoomSpawn =false;
			_lstEnemyToSpawnWithRoomSpawn.Clear();

			_RoomSpawn_Database_Main =EnemyDataRoomSpawns_Manager.Instance.GetMainEnemyDataRoomSpawn();

			if(_RoomSpawn_Database_Main !=null)
			{
				_RoomSpawns =SceneManager.GetActiveScene().name;

				_roomSpawn =_RoomSpawn_Database_Main.GetSingleRoomSpawnByName(_RoomSpawns);

				if(_roomSpawn!= null)
				{
					_UseRoomSpawn =true;

					int iActCompleted =Singleton<ActTracker>.instance.LastActCompleted();
					if(_roomSpawn.ActSpawns.Count<=0)
					{
						Debug.LogError("_roomSpawn.ActSpawns.Count is zero or less");
						// _UseRoomSpawn is already true here, so the room coroutine still runs,
						// but with an empty entry list.
						return;
					}

					// Example: a room with 3 acts and LastActCompleted 5 uses index 2.
					if(_roomSpawn.ActSpawns.Count <=iActCompleted)
					{
						Debug.LogErrorFormat("You Overshot an act. AttemptedAct: {0} ... NewAct: {1}", iActCompleted, _roomSpawn.ActSpawns.Count-1);
						iActCompleted =_roomSpawn.ActSpawns.Count -1;
					}

					// Catches a negative act index, which the check above lets through, and also
					// falls back to the last act.
					if(iActCompleted<0 || _roomSpawn.ActSpawns.Count <=iActCompleted)
					{
						Debug.LogErrorFormat("Error Invalid LastActCompleted Compare to ActSpawnCount (using last act in array),\nnLastActCompleted = {0},\n_roomSpawn.ActSpawns.Count = {1}", iActCompleted, _roomSpawn.ActSpawns.Count);
						iActCompleted = _roomSpawn.ActSpawns.Count -1;
					}

					EnemyDataRoomSpawns.ActSpawn ActSpawn = _roomSpawn.ActSpawns[ iActCompleted];
					for(int b=0; b < ActSpawn.EnemySpawns.Count; b++)
					{
						RoomSpawn_EnemyToSpawnWithRoomSpawn singleERS =new RoomSpawn_EnemyToSpawnWithRoomSpawn();
						singleERS._AmountSpawned =0;
						singleERS._EnemySpawnData =ActSpawn.EnemySpawns[b];
						if(singleERS._EnemySpawnData.EnemyData == null)
						{
							singleERS._EnemySpawnData.EnemyData = _RoomSpawn_Database_Main.GetSingleEnemyDataByName( singleERS._EnemySpawnData.EnemyName);
						}

						if(singleERS._EnemySpawnData.EnemyData._SummonOnlyIfEventTriggered)
						{
							if(EventManager.instance.GetEventTimesFired(singleERS._EnemySpawnData.EnemyData._Event_SummonOnlyIfThisTriggered) ==0)
							{
								Debug.LogWarningFormat("Not Debut yet: {0}", singleERS._EnemySpawnData.EnemyData.EnemyName);
								continue;
							}
						}

						// The class type is derived from the name; this is what lets live enemies
						// be counted against this entry.
						singleERS._EnumFactoryType =CombatEnitityMainManager.GetClassTypeByString(singleERS._EnemySpawnData.EnemyName);
						_lstEnemyToSpawnWithRoomSpawn.Add(singleERS);
					}
				}
			}

			if(_lstEnemyToSpawnWithRoomSpawn.Count <=0)
			{
				Debug.LogWarning("No Enemies here");
			}

		}//-----------------

		/// <summary>
		/// A global tweak forces a nightmare. Otherwise only one nightmare is allowed, and it is
		/// rolled as a 0..1 value below NightmareChance, so 0.25 gives about a 25% chance.
		/// </summary>
		bool RoomSpawn_CanWeGetNightmare(RoomSpawn_EnemyToSpawnWithRoomSpawn inWhatToSpawn)
		{
			if(Singleton<GameplayTweaks>.instance.ForceNightmareEnemies)
				return true;

			if(_RoomSpawn_NightmareHasSpawned)
			{
				return false;
			}
			EnemyDataRoomSpawns.EnemySpawnData ESD = inWhatToSpawn._EnemySpawnData;

			if(ESD.NightmareChance <=0)
				return false;

			float fRandomTest =UnityEngine.Random.Range(0f, 1f);
			if(fRandomTest < ESD.NightmareChance)
			{
				return true;
			}

			return false;
		}//--------

		/// <summary>
		/// Tough is refused while a tough enemy of the same class type is alive on the enemy team;
		/// otherwise it is rolled like the nightmare chance. Team members that are not EnemyEnitity
		/// are logged and ignored.
		/// </summary>
		bool RoomSpawn_CanWeGetTough(RoomSpawn_EnemyToSpawnWithRoomSpawn inWhatToSpawn)
		{
			if(Singleton<GameplayTweaks>.instance.ForceToughEnemies)
				return true;

			EnemyDataRoomSpawns.EnemySpawnData ESD = inWhatToSpawn._EnemySpawnData;

			if(ESD.ToughChance <=0)
				return false;


			List<CombatEntity> allEnemies =CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy);
			for(int a=0; a<allEnemies.Count; a++)
			{
				EnemyEnitity singleEnemy =allEnemies[a] as EnemyEnitity;
				if(singleEnemy ==null)
				{
					Debug.LogErrorFormat("There is an Enemy Team that doesn't have an Enemyenitiy {0}", allEnemies[a].name);
					continue;
				}

				if(singleEnemy.ClassType != inWhatToSpawn._EnumFactoryType)
					continue;

				if(singleEnemy._DifficultyType == EnemyEnitity.enumDifficultyType.Tough)
				{
					return false;
				}
			}

			float fRandomTest =UnityEngine.Random.Range(0f, 1f);
			if(fRandomTest < ESD.ToughChance)
			{
				return true;
			}

			return false;
		}//--------

		/// <summary>
		/// Every entry whose class type matches is incremented, so two entries sharing a class type
		/// both count the same enemy.
		/// </summary>
		void RoomSpawn_StartAddToAmount(CombatEntity inCombatEnity)
		{
			EnemyEnitity EE =inCombatEnity as EnemyEnitity;
			if(EE ==null)
			{
				Debug.LogWarningFormat("This CombatEntity is not enemy -> {0}", inCombatEnity.name);
				return;
			}

			for(int a=0; a<_lstEnemyToSpawnWithRoomSpawn.Count; a++)
			{
				if (_lstEnemyToSpawnWithRoomSpawn [a]._EnumFactoryType == EE.ClassType) {
					_lstEnemyToSpawnWithRoomSpawn [a]._AmountSpawned++;
				}
			}
		}//---------------------


		#region Public Stuff
		/// <summary>
		/// Reports 0 when no spawning coroutine is running, whatever the budget is.
		/// </summary>
		public int GetSpawnCount()
		{
			if(_coSpawning ==null)
				return 0;

			return SpawnCount;
		}//------------
		#endregion


		/// <summary>
		/// The order matters. Room data must load first so _UseRoomSpawn picks the right coroutine,
		/// and the ScreenLock listeners are attached before spawning is enabled. Without per-scene
		/// table data, the inspector SpawnCount becomes the restart value.
		/// </summary>
		void Start()
		{
			//Getting Enemy Data by Scene
			LoadRoomSpawnData();
			FindPlayers();


			if(mEnemySpawnPerScene ==null)
			{
				SpawnCountStart = SpawnCount;
			}
			else
			{
				LoadInDataEnemySpawnPerScene();
			}

			ScreenLock_Start();

			SetMasterEnablDisable(true);
		}
		void OnDestroy()
		{
			ScreenLock_OnDestroy();
		}//-------------------


		/// <summary>
		/// Lets enemies placed in the scene use up quota, so an entry of 4 with 1 already present
		/// spawns 3.
		/// </summary>
		void RoomSpawn_CheckForExistingEnemiesAndAddToCount()
		{
			if(_UseRoomSpawn)
			{
				List<CombatEntity> allEnemies =CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy);
				for(int a=0; a<allEnemies.Count; a++)
				{
					RoomSpawn_StartAddToAmount(allEnemies[a]);
				}
			}
		}//-----------------------


		/// <summary>
		/// The mode is chosen when the coroutine starts, so reloading room data later has no effect
		/// on a running coroutine.
		/// </summary>
		void StartSpawnCorutine()
		{
			if ( _coSpawning == null)
			{
				if(_UseRoomSpawn)
				{
					_coSpawning = StartCoroutine(CoSpawning4 ());
				}
				else
				{
					_coSpawning = StartCoroutine(CoSpawning3 ());
				}
			}
		}//------------

		void StopSpawnCorutine()
		{
			if ( _coSpawning != null)
			{
				StopCoroutine (_coSpawning);
				_coSpawning = null;
			}
		}//------------
		
		/// <summary>
		/// Copies the player list and removes null slots, with i-- re-checking the index that
		/// shifted down, then caches the remaining transforms.
		/// </summary>
		void FindPlayers()
		{
			List<Player> listPlayersInScene = new List<Player> (PlayerManager.Instance.Players);
			for (int i = 0; i < listPlayersInScene.Count; i++) {
				if (listPlayersInScene [i] == null) {
					listPlayersInScene.RemoveAt (i--);
				}
			}
			mTransform_Players = new Transform[listPlayersInScene.Count];
			for (int i = 0; i < mTransform_Players.Length; i++) {
				mTransform_Players [i] = listPlayersInScene [i].transform;
			}
		}//---------------------



		#region CoRoutine Spawns
		/// <summary>
		/// Waits 1s, then yields a frame each loop. When the enemy team is below
		/// HowManyOnScreenAllTheTime, it spawns near a random player, then waits
		/// HowLongForEachSpawn. It exits once SpawnCount reaches 0 and clears _coSpawning through
		/// SetEnabledCorutine(false).
		/// </summary>
		IEnumerator CoSpawning3()
		{
			yield return new WaitForSeconds (1f);

			while(true) 
			{
				if (SpawnCount <= 0)
					break;

				yield return 0;

				List<CombatEntity> currCombatEntity_Enemy = CombatEnitityMainManager.GetInstance ().GetListOfCombatEntity (TeamType.Enemy);

				if (currCombatEntity_Enemy == null || CombatEnitityMainManager.GetInstance ().GetListOfCombatEntity (TeamType.Enemy).Count < HowManyOnScreenAllTheTime) {
					
					FindPlayers ();
					// With no players, continue skips the spawn delay, so it retries on the next
					// frame.
					if (mTransform_Players.Length <= 0)
						continue;

					int iRandom = UnityEngine.Random.Range (0, mTransform_Players.Length);

					Transform transWhere = mTransform_Players [iRandom];

					Data_EnemySpawnPerScene.EnemyToSpawnData inSpawnData =null;


					if (WhichEnemyToSpawn != null) {
						// Get Total Weight
						float fTotalWeight = 0;
						for (int a = 0; a < WhichEnemyToSpawn.Length; a++) {
							bool DebutCheck = HasThisEnemyDebut (WhichEnemyToSpawn [a]);
							if ( WhichEnemyToSpawn[a].fWeightToSpawn < 0)
							{
								WhichEnemyToSpawn[a].fWeightToSpawn =0;
							}

							if (DebutCheck) {
								float fWeight = WhichEnemyToSpawn [a].fWeightToSpawn;
								fTotalWeight += fWeight;
							}

						}

						//Get Random from Weight
						float fRandomFromWeight = UnityEngine.Random.Range (0f, fTotalWeight);

						//Choose Which To Spawn
						float fMinWeight =0;
						float fMaxWeight =0;
						// Each eligible enemy owns the range [min, min+weight). With weights A=1
						// and B=3 the total is 4, so a roll of 2.5 falls in B's range [1,4). A
						// roll that lands in no range leaves inSpawnData null, and that null is
						// passed on as is.
						for (int a = 0; a < WhichEnemyToSpawn.Length; a++) {
							Data_EnemySpawnPerScene.EnemyToSpawnData EachData = WhichEnemyToSpawn [a];
							bool DebutCheck = HasThisEnemyDebut (EachData);
							if (DebutCheck) {
								fMaxWeight = fMinWeight + EachData.fWeightToSpawn;

								if (fMinWeight <= fRandomFromWeight && fRandomFromWeight < fMaxWeight) {
									inSpawnData = EachData;
									break;
								}

								fMinWeight = fMaxWeight;
							}
						}
					}

					CombatEntity sSpawnedEnemy =null;
					sSpawnedEnemy =CombatEnitityMainManager.GetInstance().SpawnCloses(transWhere.position, true, 
						enemyDataToSpawn: inSpawnData);

					// Enemies spawned after the first wave get the _NoExpLowCash flag.
					if(_FirstWaveCompleted)
					{
						EnemyEnitity tmpEnemy =sSpawnedEnemy as EnemyEnitity;
						if(tmpEnemy !=null)
							tmpEnemy._NoExpLowCash =true;
					}


					// Only a spawn that actually happened uses budget.
					if(sSpawnedEnemy !=null)
						SpawnCount--;
				}

				if (SpawnCount <= 0)
					break;

				yield return new WaitForSeconds (HowLongForEachSpawn);

				if (SpawnCount <= 0)
					break;
			}
			SetEnabledCorutine(false);
		}//---------------------------

		/// <summary>
		/// Each loop picks an entry and rolls its difficulty first, then waits HowLongForEachSpawn,
		/// checks the quota again, and spawns near a random alive player. Tough is tried before
		/// nightmare, and nightmare is only rolled if tough failed.
		/// </summary>
		IEnumerator CoSpawning4()
		{
			yield return new WaitForSeconds (1f);
			while (true) 
			{
				int iSpawnLeft = RoomSpawn_GetSpawnLeft();
				if (iSpawnLeft <= 0)
					break;

				yield return 0;

				RoomSpawn_EnemyToSpawnWithRoomSpawn _WhatToSpawn =RoomSpawn_GetWhichOneToSpawn();


				bool bSpawnTough =false;
				bool bSpawnNightmare =false;
				EnemyEnitity.enumDifficultyType difficultyType =EnemyEnitity.enumDifficultyType.Normal;

				bSpawnTough =RoomSpawn_CanWeGetTough(_WhatToSpawn);
				if(!bSpawnTough)
				{
					bSpawnNightmare =RoomSpawn_CanWeGetNightmare(_WhatToSpawn);
				}

				if(bSpawnTough)
				{
					difficultyType =EnemyEnitity.enumDifficultyType.Tough;
				}

				if(bSpawnNightmare)
				{
					difficultyType =EnemyEnitity.enumDifficultyType.Nightmare;
					// The flag is set when the nightmare is rolled, before the spawn is attempted.
					_RoomSpawn_NightmareHasSpawned =true;
				}



				iSpawnLeft = RoomSpawn_GetSpawnLeft();
				if (iSpawnLeft <= 0)
					break;

				yield return new WaitForSeconds (HowLongForEachSpawn);

				iSpawnLeft = RoomSpawn_GetSpawnLeft();
				if (iSpawnLeft <= 0)
					break;

				// If no player is alive, nothing spawns and the next loop picks and rolls again.
				Player playersInScene =PlayerManager.Instance.GetRandomAlivePlayer();


				if (playersInScene!=null) 
				{
					CombatEntity spawnedEnemy =CombatEnitityMainManager.GetInstance().RoomSpawn_SpawnClose(playersInScene.transform.position, 
						_WhatToSpawn._EnemySpawnData.EnemyData, difficultyType);

					if(spawnedEnemy!=null)
					{
						// Quota is only used by a successful spawn.
						_WhatToSpawn._AmountSpawned++;

						if(_FirstWaveCompleted)
						{
							EnemyEnitity tmpEnemy =spawnedEnemy as EnemyEnitity;
							if(tmpEnemy !=null)
								tmpEnemy._NoExpLowCash =true;
						}
					}
				}
			}
			SetEnabledCorutine(false);
		}//---------------------------



		/// <summary>
		/// Returns true unless a gating event is set and has fired zero times.
		/// </summary>
		bool HasThisEnemyDebut(Data_EnemySpawnPerScene.EnemyToSpawnData inEnemyToSpawn )
		{
			bool bReturn =true;

			if(inEnemyToSpawn._SpawnOnlyWhenEventCalled!=null)
			{
				int iDidEventOccur = EventManager.instance.GetEventTimesFired(inEnemyToSpawn._SpawnOnlyWhenEventCalled);
				if(iDidEventOccur<=0)
				{
					return false;
				}
			}
			return bReturn;
		}//-----------------------


		public void RestartSpawnCounter()
		{
			if(_UseRoomSpawn)
			{
				RestartSpawnCounter_RoomSpawn();
			}
			else
			{
				RestartSpawnCounter_Old();
			}
		}

		/// <summary>
		/// Restarts only when no quota remains and the enemy team has no alive members.
		/// </summary>
		void RestartSpawnCounter_RoomSpawn()
		{
			int iEnemyLeftToSpawn =RoomSpawn_GetSpawnLeft();
			if(iEnemyLeftToSpawn>0)
			{
				return;
			}

			int iEnemyAlivedTeamMemberCount =CombatEnitityMainManager.GetInstance().GetAlivedTeamMember(TeamType.Enemy);
			if(iEnemyAlivedTeamMemberCount <=0)
			{
				// Unity's == makes a destroyed component compare equal to null, so the coroutine
				// is not started on a destroyed object.
				if(this !=null)
				{
					StartCoroutine(WaitThenRestartSpawn());
				}
				else
				{
					Debug.LogError("this EnemySpawnController is null");
				}
			}
		}//--------------------


		/// <summary>
		/// Counts the enemies that still matter. Entities that are not EnemyEnitity always count,
		/// while enemies at 0 stamina or recruitable ones do not. For example, one defeated and one
		/// recruitable enemy give 0, so the wave may restart.
		/// </summary>
		void RestartSpawnCounter_Old()
		{
			int iEnemyTeamMemberCount=0;
			List<CombatEntity> currCombatEntity_Enemy = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy);
			for(int i = 0; i < currCombatEntity_Enemy.Count; ++i)
			{
				EnemyEnitity tmpEnemyCast;
				tmpEnemyCast = currCombatEntity_Enemy[i] as EnemyEnitity;
				if(tmpEnemyCast != null)
				{
					if (tmpEnemyCast.Stamina <= 0) 
					{
						continue;
					}

					if(tmpEnemyCast._CanBeRecruted)
						continue;
				}
				iEnemyTeamMemberCount++;
			}


			if(iEnemyTeamMemberCount >=1)
			{
				return;
			}

			// Only restarts once the budget is spent, refilling it from SpawnCountStart.
			if(SpawnCount <=0)
			{
				SpawnCount = SpawnCountStart ;
				StartCoroutine(WaitThenRestartSpawn());
			}
		}

		/// <summary>
		/// Sets the wave flag before waiting, so every enemy of the next wave is flagged. The
		/// default resetClearAmount zeroes the room counters.
		/// </summary>
		IEnumerator WaitThenRestartSpawn()
		{
			_FirstWaveCompleted =true;

			yield return new WaitForSeconds(HowLongForNextWaveAfterLastBeggingOrDefeated);


			SetEnabledCorutine(true);
		}//--------------------------------



		#endregion CoRoutine Run/Idle


		/// <summary>
		/// Always reads act index 0 and picks the multiplayer stage when two or more active players
		/// exist. Enemies already present are subtracted from the budget: a stage count of 10 with
		/// 3 in the scene gives SpawnCount 7 and SpawnCountStart 10.
		/// </summary>
		public void LoadInDataEnemySpawnPerScene()
		{
			if (mEnemySpawnPerScene != null) {
				int nActIndex = 0;
				Data_EnemySpawnPerScene.EachStagePerAct EachAct = mEnemySpawnPerScene.mAllActs [nActIndex];
				Data_EnemySpawnPerScene.StageDataPerPlayer CurrentStage = null;

				FindPlayers ();
				int ALiveCount = 0;
				Player[] players = PlayerManager.Instance.Players;
				for (int a = 0; a < players.Length; a++) {
					if (players [a] != null && players [a].isActiveAndEnabled) {
						ALiveCount++;
					}
				}
				if (ALiveCount >= 2) {
					CurrentStage = EachAct._MultiPlayer;
				} else 
				{
					CurrentStage = EachAct._SoloPlayer;
				}

				SpawnCount = SpawnCountStart = CurrentStage._SpawnCount;
				SpawnCount = SpawnCount - CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy).Count;
				HowLongForEachSpawn = CurrentStage._HowLongForEachSpawn;
				HowManyOnScreenAllTheTime = CurrentStage._HowManyOnScreenAllTheTime;
				WhichEnemyToSpawn = CurrentStage._AllEnemiesThatCanBeSpawn;
			} 
			else
			{
				WhichEnemyToSpawn =null;
			}
		}
		

		/// <summary>
		/// Subscribes to every ScreenLock found; ScreenLock_OnDestroy unsubscribes the same array.
		/// </summary>
		void ScreenLock_Start()
		{
			_AllScreenLock = FindObjectsOfType<ScreenLock>();
			for(int i = 0; i < _AllScreenLock.Length; ++i)
				_AllScreenLock[i].m_OnStateChanged += ScreenLockStateListener;
		}

		void ScreenLock_OnDestroy()
		{
			if(_AllScreenLock != null)
				for(int i = 0; i < _AllScreenLock.Length; ++i)
					_AllScreenLock[i].m_OnStateChanged -= ScreenLockStateListener;
		}

		/// <summary>
		/// Running stops spawning. Finished and any other state re-enable it, which also resets and
		/// recounts the room quotas.
		/// </summary>
		void ScreenLockStateListener(ScreenLock.State oldState, ScreenLock.State newState)
		{
			switch(newState)
			{
			case ScreenLock.State.Running:
				SetMasterEnablDisable(false);
				break;
			case ScreenLock.State.Finished:
				SetMasterEnablDisable(true);
				break;
			default:
				SetMasterEnablDisable(true);
				break;
			}
		}//----------------



		/// <summary>
		/// The quota state of one room-spawn entry: how many have spawned, its class type and its
		/// spawn data.
		/// </summary>
		public class RoomSpawn_EnemyToSpawnWithRoomSpawn
		{
			public int _AmountSpawned;
			public CombatEnitityMainManager.EnemyClassType _EnumFactoryType;
			public EnemyDataRoomSpawns.EnemySpawnData _EnemySpawnData;


			/// <summary>
			/// The quota is scaled by 1.5 with two or more alive players and truncated, then
			/// floored at 0. SpawnAmount 5 gives 7; with 4 spawned, 3 are left.
			/// </summary>
			public int SpawnLeft()
			{
				int iReturn =_EnemySpawnData.SpawnAmount;
				int iNumOfAlivePlayers =PlayerManager.Instance.GetNumberOfAlivePlayers();
				if(iNumOfAlivePlayers>=2)
				{
					iReturn =(int)((float)iReturn*1.5f);
				}

				int iLeft =iReturn -_AmountSpawned;
				if(iLeft<=0)
					iLeft=0;

				return iLeft;
			}//------------------------
		}//--------------------------
	}
}
