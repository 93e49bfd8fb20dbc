/*
 * Drives two falling-rock hazards for a boss stage: big rocks dropped onto a grid of fall
 * locations, and a stream of small debris spawned above the floor. A big drop may first reset the
 * grid, then blocks grid cells near an ignore position. It then picks random free cells, each pick
 * blocking its own row, column and optionally its diagonal neighbours, and hands those cells to
 * rocks that are not already on. DropRocks also starts the small-debris coroutine, and the landing
 * of any big rock, hooked up in Start, switches it off again. Small debris samples points near a
 * player or across a room rectangle, rejecting points inside a box around the ignore transform or
 * off the navmesh, and each rock is thrown after a shared hold delay.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace VALLARIA
{
	public class AboboDebrisController : MonoBehaviour
	{
		/*
		----------------------------------------------------------------------------------------
			Meant for Abobo World Breaker roof falling rocks mechanic.
		----------------------------------------------------------------------------------------
		*/
		[System.Serializable]
		public class ArrayAboboRockFallLocation
		{
			/// <summary>
			/// One row of the grid; rows are told apart by the z of their first entry, and a pick
			/// blocks its column index in every row.
			/// </summary>
			public AboboRockFallLocation[] m_RockFallLocation;
		}

		/// <summary>
		/// DropRocks_NonSmallRock reads element 0 of every row, so the array must not be empty and
		/// each row needs at least one entry.
		/// </summary>
		[BoxGroup("WorldBreaker")]
		public ArrayAboboRockFallLocation[] m_AllDropLocation;
        /// <summary>
        /// Rocks whose IsOn() is true are skipped when drop targets are assigned, so each drop uses
        /// at most one target per idle rock.
        /// </summary>
        [BoxGroup("WorldBreaker")]
		public AboboRock[] m_AllRockToDrop;
		/// <summary>
		/// Position kept clear of drops: its x/z feeds the ignore range for big rocks and the
		/// exclusion box for small debris.
		/// </summary>
		[BoxGroup("WorldBreaker")]
		[SerializeField]
		private Transform mTransformToIgnoreDrop;
		/// <summary>
		/// Half-width in x around the ignore position within the nearest row; with the ignore point
		/// at x = 0, locations at x = -3 and 0 are blocked while one at 4 stays free.
		/// </summary>
		[BoxGroup("WorldBreaker")]
		[SerializeField]
		private float m_IgnorInRangeOfX = 3.5f;

		/// <summary>
		/// Minimum delay in seconds before the outro subscription, counted together with the frames
		/// spent waiting for the dialog system.
		/// </summary>
		private float _waitTime = 0.1f;
		void Start()
		{
			// Enable_FallSmallDebris only starts a run while this is null, so it is cleared before
			// anything can call it.
			mCorutine_SmallDebris = null;

			Start_BigRockFall();
			Start_FallSmallDebris();

			StartCoroutine(CoWaitTilReady());
		}
        /// <summary>
        /// Waits at least one end of frame and then until UI_DialogSystem.instance exists, summing
        /// deltaTime, and then waits whatever remains of _waitTime; if waiting took 0.04 s the
        /// extra wait is 0.06 s, and if it took 0.1 s or more there is none.
        /// </summary>
        IEnumerator CoWaitTilReady()
        {
			float _timeInWaiting = 0;
			yield return new WaitForEndOfFrame();

			while (UI_DialogSystem.instance == null)
            {
				yield return new WaitForEndOfFrame();
				_timeInWaiting += Time.deltaTime;
            }

			float waitTimeActual = _waitTime - _timeInWaiting;
			if (waitTimeActual > 0)
            {
				yield return new WaitForSeconds(waitTimeActual);
            }

			Singleton<UI_BossFightAnnouncer>.instance.OnOutroScreenFilledUp += OnOutroScreenFilledUpCallback;
		}
		private void OnDestroy()
		{
			// Removing a handler that was never added is a no-op for a C# event, so this also
			// holds if the object is destroyed before CoWaitTilReady subscribes.
			Singleton<UI_BossFightAnnouncer>.instance.OnOutroScreenFilledUp -= OnOutroScreenFilledUpCallback;
		}
		void Update()
		{

		}

		/// <summary>
		/// Two rocks with diagonal blocking, after a full reset of the grid.
		/// </summary>
		public void Abobo_DropRocks_Version1()
		{
			DropRocks_NonSmallRock(mTransformToIgnoreDrop.position, 2, true, true);
		}
		/// <summary>
		/// Four rocks without diagonal blocking, after a full reset. Because each pick blocks its
		/// row and column, fewer rocks fall when the grid has fewer than four rows or columns.
		/// </summary>
		public void Abobo_DropRocks_Version2()
		{
			DropRocks_NonSmallRock(mTransformToIgnoreDrop.position, 4, false, true);
		}
		public void Abobo_DropRocks_Version3()
		{
			Debug.Log("Abobo_DropRocks_Version3 start");
			bool bShouldResetCanBeDrop = false;
			for (int i = 0; i < m_AllRockToDrop.Length; ++i)
			{
				if (m_AllRockToDrop[i].IsOn()) // has one to continue
				{
					bShouldResetCanBeDrop = true; /// this the roof is still falling - reset block scatter contnuing  this one
					break;
				}
			}
			// The grid is reset only when no big rock is still on, so while earlier rocks remain,
			// the cells they blocked stay blocked and new drops avoid them.
			DropRocks_NonSmallRock(mTransformToIgnoreDrop.position, 2, false, (bShouldResetCanBeDrop == false ));
		}
		/// <summary>
		/// Starts small debris with the shorter hold ahead of the big rocks; the first big rock to
		/// land stops it again through OnBigRockLanded.
		/// </summary>
		public void DropRocks(Vector3 inPosToIgnore, int nAmountToDrop, bool diagonally = true, bool resetCanBeDropOnStart = true)
		{
			Enable_FallSmallDebris(true, true);
			DropRocks_NonSmallRock(inPosToIgnore, nAmountToDrop, diagonally, resetCanBeDropOnStart);
		}
		public void DropRocks_NonSmallRock(Vector3 inPosToIgnore, int nAmountToDrop, bool diagonally = true, bool resetCanBeDropOnStart = true)
		{
			Debug.Log("Abobo_DropRocks_Version3 drop start");
			// When requested, SetCanBeDropOnStart runs on every location before any blocking
			// below; otherwise the blocks left by earlier drops stay in effect.
			if (resetCanBeDropOnStart == true)
			{
				for (int i = 0; i < m_AllDropLocation.Length; ++i)
				{
					for (int j = 0; j < m_AllDropLocation[i].m_RockFallLocation.Length; ++j)
					{
						m_AllDropLocation[i].m_RockFallLocation[j].SetCanBeDropOnStart();
					}
				}
			}
			Debug.Log("Abobo_DropRocks_Version3 drop 1");
			ArrayAboboRockFallLocation closestRowToIgnore = null;
			float bestRowDiffToIgnore = float.MaxValue;
			// The nearest row is judged by the |z| distance of its first location alone; on a tie
			// the earlier row wins because the comparison is strict.
			for (int i = 0; i < m_AllDropLocation.Length; ++i)
			{
				float diff = m_AllDropLocation[i].m_RockFallLocation[0].myTransform.position.z - inPosToIgnore.z;
				diff = Mathf.Abs(diff);
				if (diff < bestRowDiffToIgnore)
				{
					bestRowDiffToIgnore = diff;
					closestRowToIgnore = m_AllDropLocation[i];
				}
			}
			Debug.Log("Abobo_DropRocks_Version3 drop 2");
			AboboRockFallLocation LocationWhereNotToDrop = null;
			AboboRockFallLocation ignoreRockLocation = null;

			List<AboboRockFallLocation> ignoreRockLocationList = new List<AboboRockFallLocation>();
			float closestColDiffToIgnore = float.MaxValue;
			// Only the one nearest row is affected; cells that are already blocked are skipped,
			// and the matching cells are collected here and blocked in the next loop.
			for (int j = 0; j < closestRowToIgnore.m_RockFallLocation.Length; ++j)
			{
				if (closestRowToIgnore.m_RockFallLocation[j].mCanBeDropOn == false)
				{
					continue;
				}
				float diffX = Mathf.Abs(closestRowToIgnore.m_RockFallLocation[j].myTransform.position.x - inPosToIgnore.x);
				if (diffX <= m_IgnorInRangeOfX)
				{
					ignoreRockLocationList.Add(closestRowToIgnore.m_RockFallLocation[j]);
				}
			}
			Debug.Log("Abobo_DropRocks_Version3 drop 3");
			for (int i = 0; i < ignoreRockLocationList.Count; ++i)
			{
				ignoreRockLocationList[i].mCanBeDropOn = false;
			}
			Debug.Log("Abobo_DropRocks_Version3 drop 4");
			// Can return fewer than nAmountToDrop cells when random picks fail.
			AboboRockFallLocation[] allPositionToDrop = GetPlaceToDrop(nAmountToDrop, diagonally);
			Debug.Log("Abobo_DropRocks_Version3 drop 5");
			int positionIndex = 0;
			// Targets go to idle rocks in pool order: with idle rocks at indices 1, 2 and 4 and
			// two targets, rocks 1 and 2 fall and rock 4 stays idle. Cells that were picked but
			// not used still stay blocked.
			for (int i = 0; i < m_AllRockToDrop.Length; ++i)
			{
				if (positionIndex >= allPositionToDrop.Length)
				{
					break;
				}

				if (m_AllRockToDrop[i].IsOn())
				{
					continue;
				}

				AboboRockFallLocation target = allPositionToDrop[positionIndex];
				m_AllRockToDrop[i].StartDrop(target.myTransform.position, target.CanBeGrabFromLeft(), target.CanBeGrabFromRight());

				++positionIndex;
			}
			Debug.Log("Abobo_DropRocks_Version3 drop end");
		}
		/// <summary>
		/// Draws at most 100 random samples: nTried starts at 100 and the loop breaks once it drops
		/// below zero, and then null is returned.
		/// </summary>
		private AboboRockFallLocation GetPositionToDropAndTurnOffAjacent(bool diagonally = false)
		{
			const int MAX_TRIES = 100;
			int nTried = MAX_TRIES;
			bool bQuitLoop = false;
			while (bQuitLoop == false)
			{
				--nTried;
				if (nTried < 0)
				{
					break;
				}

				int nRow = UnityEngine.Random.Range(0, m_AllDropLocation.Length);
				// The column is drawn within the chosen row's own length, so rows of different
				// lengths are allowed.
				int nCol = UnityEngine.Random.Range(0, m_AllDropLocation[nRow].m_RockFallLocation.Length);
				if (m_AllDropLocation[nRow].m_RockFallLocation[nCol].mCanBeDropOn == true)
				{
					SetRockFallCanBeDropOn(nRow, nCol, false);

					// Rows too short for nCol are skipped, because GetRockFallLocation returns
					// null for them.
					for (int i = 0; i < m_AllDropLocation.Length; ++i)
					{
						SetRockFallCanBeDropOn(i, nCol, false);
					}
					for (int i = 0; i < m_AllDropLocation[nRow].m_RockFallLocation.Length; ++i)
					{
						SetRockFallCanBeDropOn(nRow, i, false);
					}
					// In a 3×4 grid, picking (1, 2) blocks row 1, column 2 and the cells (0,1),
					// (0,3), (2,1) and (2,3), which leaves only (0,0) and (2,0) free. Without
					// diagonals, row 0 would still have columns 0, 1 and 3 free.
					if (diagonally)
					{
						SetRockFallCanBeDropOn(nRow - 1, nCol - 1, false);
						SetRockFallCanBeDropOn(nRow - 1, nCol + 1, false);
						SetRockFallCanBeDropOn(nRow + 1, nCol - 1, false);
						SetRockFallCanBeDropOn(nRow + 1, nCol + 1, false);
					}

					AboboRockFallLocation theAboboRockFallLocation = GetRockFallLocation(nRow, nCol);

					return theAboboRockFallLocation;
				}
			}
			return null;
		}

		/// <summary>
		/// Out-of-range indices return null instead of throwing, which lets callers pass neighbours
		/// that lie past the grid edge.
		/// </summary>
		private AboboRockFallLocation GetRockFallLocation(int row, int col)
		{
			if (row < 0)
			{
				return null;
			}
			if (row >= m_AllDropLocation.Length)
			{
				return null;
			}
			if (col < 0)
			{
				return null;
			}
			if (col >= m_AllDropLocation[row].m_RockFallLocation.Length)
			{
				return null;
			}
			return (m_AllDropLocation[row].m_RockFallLocation[col]);
		}

		private void SetRockFallCanBeDropOn(int row, int col, bool bCanBeDropOn)
		{
			AboboRockFallLocation rockFallLocation = GetRockFallLocation(row, col);
			if (rockFallLocation != null)
			{
				rockFallLocation.mCanBeDropOn = bCanBeDropOn;
			}
		}

		/// <summary>
		/// Each pick blocks cells before the next one, so the picks fall in distinct rows and
		/// columns; a failed pick is dropped and not retried.
		/// </summary>
		private AboboRockFallLocation[] GetPlaceToDrop(int nAmountToDrop, bool diagonally = false)
		{
			Debug.Log("GetPlaceToDrop start");
			List<AboboRockFallLocation> lstReturn = new List<AboboRockFallLocation>();

			for (int i = 0; i < nAmountToDrop; ++i)
			{
				AboboRockFallLocation pos = GetPositionToDropAndTurnOffAjacent(diagonally);
				if (pos != null)
				{
					lstReturn.Add(pos);
				}
			}
			Debug.Log("GetPlaceToDrop lstReturn count = " + lstReturn.Count);
			return lstReturn.ToArray();
		}

		/// <summary>
		/// Counts rocks whose GameObject is active in the hierarchy, which is a different test from
		/// the IsOn() used elsewhere.
		/// </summary>
		public int GetNumberOfRocksOnGround()
		{
			int nReturn = 0;
			for (int i = 0; i < m_AllRockToDrop.Length; ++i)
			{
				if (m_AllRockToDrop[i].gameObject.activeInHierarchy)
				{
					nReturn++;
				}
			}
			return (nReturn);
		}

		/// <summary>
		/// Returns the grab transform of an on rock that is nearest to the point by |dx| + |dz|,
		/// with y ignored. Returns null when no rock is on or all of its points are excluded.
		/// </summary>
		public Transform GetClosestLocation(Vector3 positionCloseTo)
		{
			Transform transformReturn = null;
			float bestDiffition = float.MaxValue;
			for (int i = 0; i < m_AllRockToDrop.Length; ++i)
			{
				if (m_AllRockToDrop[i].IsOn())
				{
					for (int j = 0; j < m_AllRockToDrop[i].mLocations.Length; ++j)
					{
						// Index 0 counts only when mbAboboLeftSide is set and index 1 only when
						// mbAboboRightSide is set; higher indices always count.
						if (j == 0)
						{
							if (m_AllRockToDrop[i].mbAboboLeftSide == false)
							{
								continue;
							}
						}
						if (j == 1)
						{
							if (m_AllRockToDrop[i].mbAboboRightSide == false)
							{
								continue;
							}
						}
						Vector3 aboboRockLocation = m_AllRockToDrop[i].mLocations[j].position;

						Vector3 deltaPos = aboboRockLocation - positionCloseTo;
						// A delta of (2, 5, -3) costs 5; the strict < keeps the first of equal
						// candidates.
						float androidCost = Mathf.Abs(deltaPos.x) + Mathf.Abs(deltaPos.z);

						if (androidCost < bestDiffition)
						{
							bestDiffition = androidCost;
							transformReturn = m_AllRockToDrop[i].mLocations[j];
						}
					}
				}
			}
			return (transformReturn);
		}

		/// <summary>
		/// Every rock's landing is hooked to OnBigRockLanded, which ends small debris.
		/// </summary>
		void Start_BigRockFall()
		{
			for (int i = 0; i < m_AllRockToDrop.Length; ++i)
			{
				m_AllRockToDrop[i].OnRockDropLanded += OnBigRockLanded;
			}
		}

		///===============================
		/// Small Rocks constant drop
		///======================================
		[BoxGroup("FallSmallDebris")]
		[SerializeField]
		GameObject mPrefab_SmallRockThrowObject;

		/// <summary>
		/// Seconds between small rocks, with x the minimum and y the maximum, drawn anew for each
		/// rock.
		/// </summary>
		[SerializeField]
		[BoxGroup("FallSmallDebris")]
		private Vector2 mMinMaxDropInterval = new Vector2(0.75f, 1.5f);

		/// <summary>
		/// Chance per rock of aiming near a player, compared with &lt;= against a roll in [0, 1].
		/// </summary>
		[SerializeField]
		[BoxGroup("FallSmallDebris")]
		[Range(0, 1)]
		private float mPercentageDropNearPlayer = 0.2f;

		/// <summary>
		/// Half-extents of the exclusion box around mTransformToIgnoreDrop, with x along world x
		/// and y along world z; points strictly inside the box are rejected.
		/// </summary>
		[SerializeField]
		[BoxGroup("FallSmallDebris")]
		private Vector2 mWhereNotToDropNearAbobo = new Vector2(2, 1);

		/// <summary>
		/// Half-extents of the sampling box around a player, with x along world x and y along world
		/// z.
		/// </summary>
		[SerializeField]
		[BoxGroup("FallSmallDebris")]
		private Vector2 mWhereToDropNearPlayer = new Vector2(2, 1);

		/// <summary>
		/// Width and height are read as maximums, not sizes: (-8, -5, 8, 3) samples x in [-8, 8]
		/// and z in [-5, 3].
		/// </summary>
		[SerializeField]
		[BoxGroup("FallSmallDebris")]
		private Rect mWhereNotToDropFarFromPlayer_RoomArea_Min = new Rect(0, 0, 0, 0);

		/// <summary>
		/// World y at which small rocks spawn; it replaces the y of the sampled ground point.
		/// </summary>
		[SerializeField]
		[BoxGroup("FallSmallDebris")]
		private float mDropHeight = 10.5f;

		[SerializeField]
		[BoxGroup("FallSmallDebris")]
		private float mHoldBeforeDropping = 1;

		[SerializeField]
		[BoxGroup("FallSmallDebris")]
		private float mHoldBeforeDropping_AlongWithBigRock = 0.5f;
		/// <summary>
		/// Hold for the current run, copied from one of the two fields above when a run starts and
		/// read by WaitThenThrow.
		/// </summary>
		private float mToUse_HoldBeforeDropping = 1;

		[SerializeField]
		[BoxGroup("FallSmallDebris")]
		private CameraShakeDesc mCameraShakeDesc;

		private Player[] mAllPlayer;

		private NavMeshObstacle[] mAllNavMeshObstacle;
		/// <summary>
		/// DoSmallDebris checks this flag to end its loop; clearing it is how a run stops.
		/// </summary>
		bool bFallSmallDebris = false;
		/// <summary>
		/// Non-null while a run counts as active; a new run and camera shake start only while this
		/// is null.
		/// </summary>
		Coroutine mCorutine_SmallDebris;
		/// <summary>
		/// Players are handled at once if already loaded, otherwise when the spawn event fires.
		/// </summary>
		void Start_FallSmallDebris()
		{
			mAllNavMeshObstacle = GameObject.FindObjectsOfType<NavMeshObstacle>();

			if (PlayerManager.Instance.PlayersLoaded)
			{
				OnPlayerSpawned_Callback(PlayerManager.Instance.Players);
			}
			else
			{
				PlayerManager.Instance.OnPlayersSpawned += OnPlayerSpawned_Callback;
			}
		}

		/// <summary>
		/// Copies the first N entries, where N is the number of non-null players, then unsubscribes
		/// so that later spawn events are ignored.
		/// </summary>
		void OnPlayerSpawned_Callback(Player[] allPlayers)
		{
			int numberOfPlayers = 0;
			for (int i = 0; i < allPlayers.Length; ++i)
			{
				if (allPlayers[i] != null)
				{
					numberOfPlayers++;
				}
			}
			mAllPlayer = new Player[numberOfPlayers];

			for (int i = 0; i < mAllPlayer.Length; ++i)
			{
				mAllPlayer[i] = allPlayers[i];
			}
			PlayerManager.Instance.OnPlayersSpawned -= OnPlayerSpawned_Callback;
		}
		public void Enable_FallSmallDebris(bool bEnable, bool bAlongWithBigRock = false)
		{
			if (bEnable == true)
			{
				bFallSmallDebris = true;
				if (mCorutine_SmallDebris == null)
				{
					if (bAlongWithBigRock)
					{
						mToUse_HoldBeforeDropping = mHoldBeforeDropping_AlongWithBigRock;
					}
					else
					{
						mToUse_HoldBeforeDropping = mHoldBeforeDropping;
					}
					mCorutine_SmallDebris = StartCoroutine(DoSmallDebris());
					Singleton<GameplayCamera>.instance.Shake(mCameraShakeDesc);
				}
			}
			else
			{
				bFallSmallDebris = false;
				// Disabling does not stop the coroutine directly; it exits at its next flag check,
				// which comes after a spawn or after its interval wait.
				if (mCorutine_SmallDebris != null)
				{
					mCorutine_SmallDebris = null;
					Singleton<GameplayCamera>.instance.StopShake();
				}
			}
		}
		IEnumerator DoSmallDebris()
		{
			// The first rock waits one frame.
			yield return null;
			while (true)
			{
				bool bAimNearPlayer = false;

				float fPercent = UnityEngine.Random.Range(0f, 1f);
				if (fPercent <= mPercentageDropNearPlayer)
				{
					bAimNearPlayer = true;
				}

				bool bLocationFound = false;
				Vector3 vec3DropLocation;

				if (bAimNearPlayer)
				{
					vec3DropLocation = FindLocationAroundPlayer();
				}
				else
				{
					vec3DropLocation = FindLocationOutsideOfAbobo();
				}
                // Z is clamped to no less than -6. A failed search still has x = -99999, so the
                // check below catches it.
                if (vec3DropLocation.z < -6f)
				{
					vec3DropLocation.z = -6;
				}
				// On a failed search, wait one second and try again without spawning.
				if (vec3DropLocation.x <= -99995f)
				{
					yield return new WaitForSeconds(1f);
					continue;
				}
				Vector3 startLocation = vec3DropLocation;
				startLocation.y = mDropHeight;
				GameObject goSmallRock = GameObject.Instantiate(mPrefab_SmallRockThrowObject, startLocation, Quaternion.identity);
				AboboStage_SmallRockObject scriptSmallRock = goSmallRock.GetComponent<AboboStage_SmallRockObject>();
				scriptSmallRock.bFallingAsThrow = true;
				scriptSmallRock.ZeroVelocity();
				StartCoroutine(WaitThenThrow(scriptSmallRock));

				if (bFallSmallDebris == false)
				{
					yield break;
				}
				float fRandomdWaitTime = UnityEngine.Random.Range(mMinMaxDropInterval.x, mMinMaxDropInterval.y);
				yield return new WaitForSeconds(fRandomdWaitTime);
				if (bFallSmallDebris == false)
				{
					yield break;
				}
			}
		}
		IEnumerator WaitThenThrow(AboboStage_SmallRockObject scriptSmallRock)
		{
			// The hold is read when this coroutine begins, which happens inside StartCoroutine, so
			// a later change to the shared hold does not affect rocks already waiting.
			yield return new WaitForSeconds(mToUse_HoldBeforeDropping);
			scriptSmallRock.Throw(false, false);
		}
		Vector3 FindLocationAroundPlayer()
		{

			Vector3 locationReturn;

			int nLoopTriedBestPosition = 0;

			// With no alive player, it falls back to PlayerOne and then to PlayerTwo.
			Player randomPlayer = PlayerManager.Instance.GetRandomAlivePlayer();
			if (randomPlayer == null)
			{
				if (PlayerManager.Instance.PlayerOne != null)
				{
					randomPlayer = PlayerManager.Instance.PlayerOne;
				}
				else
				{
					randomPlayer = PlayerManager.Instance.PlayerTwo;
				}
			}

			// One budget covers both kinds of rejection: it is decremented on each rejection and
			// fails once it drops below zero, so at most 11 samples are tried.
			int NUMBER_OF_RETRIALS_FOR_POSITION2 = 10;
			Vector3 playerPos = randomPlayer.transform.position;
			while (true)
			{
				locationReturn.x = UnityEngine.Random.Range(playerPos.x - mWhereToDropNearPlayer.x, playerPos.x + mWhereToDropNearPlayer.x);
				locationReturn.y = 0;
				locationReturn.z = UnityEngine.Random.Range(playerPos.z - mWhereToDropNearPlayer.y, playerPos.z + mWhereToDropNearPlayer.y);

				if (locationReturn.x > mTransformToIgnoreDrop.position.x - mWhereNotToDropNearAbobo.x)
				{
					if (locationReturn.x < mTransformToIgnoreDrop.position.x + mWhereNotToDropNearAbobo.x)
					{
						if (locationReturn.z > mTransformToIgnoreDrop.position.z - mWhereNotToDropNearAbobo.y)
						{
							if (locationReturn.z < mTransformToIgnoreDrop.position.z + mWhereNotToDropNearAbobo.y)
							{
								// in the abobo not-drop zone
								if (--NUMBER_OF_RETRIALS_FOR_POSITION2 < 0)
									return new Vector3(-99999, -99999, -99999);
								continue;
							}
						}
					}
				}
				NavMeshHit hit;
				// A sample is accepted if navmesh lies within 1 unit; the sampled point with y = 0
				// is returned, not hit.position.
				if (NavMesh.SamplePosition(locationReturn, out hit, 1f, NavMesh.AllAreas))
				{
					// Found position that is in the navmesh
					return locationReturn;
				}
				else
				{
					NUMBER_OF_RETRIALS_FOR_POSITION2--;
					if (NUMBER_OF_RETRIALS_FOR_POSITION2 < 0)
					{
						return new Vector3(-99999, -99999, -99999);
					}
				}
			}
		}

		/// <summary>
		/// Same search as FindLocationAroundPlayer, but over the room rectangle instead of around a
		/// player.
		/// </summary>
		Vector3 FindLocationOutsideOfAbobo()
		{
			Vector3 locationReturn;

			Vector3 aboboPos = mTransformToIgnoreDrop.position;

            int NUMBER_OF_RETRIALS_FOR_POSITION = 10;
			while (true)
			{
				locationReturn.x = UnityEngine.Random.Range(mWhereNotToDropFarFromPlayer_RoomArea_Min.x, mWhereNotToDropFarFromPlayer_RoomArea_Min.width);
				locationReturn.y = 0;
				locationReturn.z = UnityEngine.Random.Range(mWhereNotToDropFarFromPlayer_RoomArea_Min.y, mWhereNotToDropFarFromPlayer_RoomArea_Min.height);

				if (locationReturn.x > mTransformToIgnoreDrop.position.x - mWhereNotToDropNearAbobo.x)
				{
					if (locationReturn.x < mTransformToIgnoreDrop.position.x + mWhereNotToDropNearAbobo.x)
					{
						if (locationReturn.z > mTransformToIgnoreDrop.position.z - mWhereNotToDropNearAbobo.y)
						{
							if (locationReturn.z < mTransformToIgnoreDrop.position.z + mWhereNotToDropNearAbobo.y)
							{
								// in the abobo not-drop zone
								if (--NUMBER_OF_RETRIALS_FOR_POSITION < 0)
									return new Vector3(-99999, -99999, -99999);
								continue;
							}
						}
					}
				}

				NavMeshHit hit;
				if (NavMesh.SamplePosition(locationReturn, out hit, 1f, NavMesh.AllAreas))
				{
					// Found position that is in the navmesh
					return locationReturn;
				}
				else
				{
					NUMBER_OF_RETRIALS_FOR_POSITION--;
					if (NUMBER_OF_RETRIALS_FOR_POSITION < 0)
					{
						return new Vector3(-99999, -99999, -99999);
					}
				}
			}
		}


		/// <summary>
		/// Any rock landing ends the small debris along with its camera shake.
		/// </summary>
		void OnBigRockLanded(AboboRock inRock)
		{
			Enable_FallSmallDebris(false, false);
		}

		/// <summary>
		/// Subscribed by CoWaitTilReady and removed in OnDestroy.
		/// </summary>
		public void OnOutroScreenFilledUpCallback()
		{
			RemoveAllRocksOnGround();
		}

		public void RemoveAllRocksOnGround()
		{
			for (int i = 0; i < m_AllRockToDrop.Length; ++i)
			{
				if (m_AllRockToDrop[i].IsOn())
				{
					m_AllRockToDrop[i].RemoveRock(false);
				}
			}
		}

		/// <summary>
		/// Spawns a single rock outside the exclusion box, apart from the debris loop, and returns
		/// it so the caller can track it.
		/// </summary>
		public AboboStage_SmallRockObject RandomSmallRock()
		{
			return CreateAndFireSmallRock(FindLocationOutsideOfAbobo());
		}

		/// <summary>
		/// Uses the same steps as the debris loop: spawn at drop height, mark as falling like a
		/// throw, zero the velocity, then throw after the current hold.
		/// </summary>
		AboboStage_SmallRockObject CreateAndFireSmallRock( Vector3 vec3DropLocation)
		{
			Vector3	startLocation = vec3DropLocation;
			startLocation.y = mDropHeight;
			GameObject goSmallRock = GameObject.Instantiate(mPrefab_SmallRockThrowObject, startLocation, Quaternion.identity);
			AboboStage_SmallRockObject scriptSmallRock = goSmallRock.GetComponent<AboboStage_SmallRockObject>();
			scriptSmallRock.bFallingAsThrow = true;
			scriptSmallRock.ZeroVelocity();
			StartCoroutine(WaitThenThrow(scriptSmallRock));
			return scriptSmallRock;
		}

	}
}
