/*
 * The room lock runs once through None, Running, Unlocked and Finished, and only one lock at a
 * time may hold the static Instance. A starter calls StartScreenLock, which claims Instance and
 * turns the walls and camera lock on. ReportEnemyDeath counts each distinct defeated enemy until
 * the kills reach m_iRequiredKills; the walls then drop, the gameplay camera re-targets, and after
 * m_fFinishDelay the lock finishes and frees Instance. Every state change goes through
 * ChangeState, which raises m_OnStateChanged with the old and new states.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VALLARIA;

// The room lock: once a player walks in, walls hold the players in and the camera stays put
// until the required number of enemies is defeated.
public class ScreenLock : MonoBehaviour 
{
	public enum State
	{
		None,
		Running,
		Unlocked,
		Finished
	}

	public static ScreenLock Instance { get; private set; }

	public event System.Action<State, State> m_OnStateChanged;

	[Tooltip("Enemies already standing in the room that must be defeated; wave spawners add theirs when the lock starts.")]
	[SerializeField] private	int					m_iRequiredKills	= 0;
	[SerializeField] private	GameObject[]		m_Walls				= null;
	[Tooltip("Holds the view while the lock runs (e.g. a higher priority virtual camera).")]
	[SerializeField] private	GameObject			m_CameraLock		= null;
	[SerializeField] private	Transform			m_LeftBound			= null;
	[SerializeField] private	Transform			m_RightBound		= null;
	[SerializeField] private	float				m_fFinishDelay		= 1f;

	private				State				m_State				= State.None;
	private				int					m_iKills			= 0;
	private				HashSet<EnemyEnitity> m_Defeated		= new HashSet<EnemyEnitity>();
	private				bool				m_bHasEnemySpawnPoint = false;
	private				Vector3				m_EnemySpawnPoint;

	public State GetState
	{
		get { return m_State; }
	}

	void Start()
	{
		SetWalls(false);
	}

	void OnDestroy()
	{
		ReleaseAsSingleton();
	}

	public void StartScreenLock()
	{
		// A lock starts only from None, so each ScreenLock runs once; another lock holding
		// Instance blocks this one until it finishes or is destroyed.
		if (m_State != State.None || (Instance != null && Instance != this))
		{
			return;
		}

		Instance = this;
		m_iKills = 0;
		m_Defeated.Clear();
		SetWalls(true);
		ChangeState(State.Running);
		// Checked at once, so a lock needing 0 kills unlocks inside this call.
		CheckForUnlock();
	}

	public void ReleaseAsSingleton()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public bool IsCameraLocked()
	{
		return m_State == State.Running;
	}

	public bool IsInsideScreenlock(Vector3 position)
	{
		// A missing bound leaves that side open; only x is compared, so with bounds at 0 and 10, x
		// = 5 is inside whatever its y or z.
		if (m_LeftBound != null && position.x < m_LeftBound.position.x)
		{
			return false;
		}
		if (m_RightBound != null && position.x > m_RightBound.position.x)
		{
			return false;
		}
		return true;
	}

	public void SetSpawnPointForEnemy(Vector3 position)
	{
		m_EnemySpawnPoint = position;
		m_bHasEnemySpawnPoint = true;
	}

	public void AddToRequiredKills(int count, bool bMultiplayerOnly)
	{
		if (bMultiplayerOnly && GlobalSettings.instance.SinglePlayer)
		{
			return;
		}

		// Raising the count does not check for unlock itself; the next reported death is compared
		// with the new total.
		m_iRequiredKills += count;
	}

	public void ReportEnemyDeath(EnemyEnitity enemy)
	{
		// HashSet.Add returns false for an enemy already counted, so a death reported twice counts
		// once; deaths before the start or after unlocking are ignored.
		if (m_State != State.Running || enemy == null || !m_Defeated.Add(enemy))
		{
			return;
		}

		++m_iKills;
		CheckForUnlock();
	}

	// An enemy knocked into a wall from outside the lock is put back where enemies enter it.
	public void ReportCharacterWallHit(CombatEntity character)
	{
		if (m_State != State.Running || !(character is EnemyEnitity))
		{
			return;
		}

		// Without a point from SetSpawnPointForEnemy, an enemy hitting a wall stays where it is.
		if (m_bHasEnemySpawnPoint && !IsInsideScreenlock(character.transform.position))
		{
			character.transform.position = m_EnemySpawnPoint;
		}
	}

	void CheckForUnlock()
	{
		if (m_State == State.Running && m_iKills >= m_iRequiredKills)
		{
			SetWalls(false);
			ChangeState(State.Unlocked);

			// The camera re-targets only after the walls and camera lock are off.
			GameplayCamera gameplayCamera = FindObjectOfType<GameplayCamera>();
			if (gameplayCamera != null)
			{
				gameplayCamera.SetupTargets();
			}

			// If this object is destroyed before the delay ends, OnDestroy still frees Instance.
			StartCoroutine(CoFinish());
		}
	}

	IEnumerator CoFinish()
	{
		yield return new WaitForSeconds(m_fFinishDelay);

		ChangeState(State.Finished);
		ReleaseAsSingleton();
	}

	void ChangeState(State newState)
	{
		State oldState = m_State;
		m_State = newState;

		if (m_OnStateChanged != null)
		{
			m_OnStateChanged(oldState, newState);
		}
	}

	/// <summary>
	/// Walls and camera lock always switch together; Start turns both off, so they show only while
	/// the lock runs.
	/// </summary>
	void SetWalls(bool bEnable)
	{
		if (m_Walls != null)
		{
			foreach (GameObject wall in m_Walls)
			{
				if (wall != null)
				{
					wall.SetActive(bEnable);
				}
			}
		}

		if (m_CameraLock != null)
		{
			m_CameraLock.SetActive(bEnable);
		}
	}
}
