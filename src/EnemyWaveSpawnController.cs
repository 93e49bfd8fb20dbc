/*
 * Spawns a sequence of enemy waves tied to a ScreenLock on the same GameObject. In Start, a
 * multiplayer-only controller in single player removes itself; otherwise it sets the lock's enemy
 * spawn position from a marker and subscribes to the lock's state changes. When the lock enters
 * Running, each wave's child count is added to the lock's required kills and CoWaveSpawner starts.
 * The coroutine holds each wave until the live enemy count falls to its threshold, waits its
 * delay, then activates the wave root and releases its children. Any other state stops the
 * coroutine and hides every wave root; m_iEnemyWaveNumber is never reset, so a restart resumes at
 * the first unspawned wave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class EnemyWaveSpawnController : MonoBehaviour 
{
	[Serializable]
	private class EnemyWave
	{
		public string description;

		[Tooltip("Setting this to a super high value will trigger it immediately or regardless of number of live enemies.")]
		public int m_iEnableIfLiveEnemiesAreLessThanEqualTo = 0;
		public float m_fEnableAfterDelay = 0f;

		/// <summary>
		/// Each child of this root counts as one required kill and is detached into the scene when
		/// the wave opens.
		/// </summary>
		public GameObject m_RootWaveSpawner = null;
	}

	[SerializeField] private bool m_bMultiplayerOnly = false;

	[BoxGroup("Enemy waves/battle")]
	[SerializeField] private	List<EnemyWave>		m_EnemyWaveSpawners = null;

	private				int					m_iEnemyWaveNumber  = 0;
	private				ScreenLock 			m_ScreenLock		= null;
	private				Coroutine			m_SpawnerCoroutineHandle = null;

	void Start()
	{
		if (m_bMultiplayerOnly && GlobalSettings.instance.SinglePlayer)
		{
			// Destroys only this component, leaving the ScreenLock and the wave objects in place.
			GameObject.Destroy (this);
			return;
		}

		m_ScreenLock = GetComponent<ScreenLock>();

		if (m_ScreenLock != null)
		{
			if (m_bMultiplayerOnly == false)
			{
				ScreenlockSpawnPoint_Enemy enemyspawnPoint = GetComponentInChildren<ScreenlockSpawnPoint_Enemy>();

				if (enemyspawnPoint != null)
				{
					m_ScreenLock.SetSpawnPointForEnemy(enemyspawnPoint.transform.position);
				}

				// When the first wave root has children, its first child's position replaces the
				// marker position set above.
				if (m_EnemyWaveSpawners != null && m_EnemyWaveSpawners.Count > 0)
				{
					EnemyWave enemyWave = m_EnemyWaveSpawners[0];

					if (enemyWave != null)
					{
						GameObject enemyWaveSpawners = enemyWave.m_RootWaveSpawner;

						if (enemyWaveSpawners != null	&&
							enemyWaveSpawners.transform.childCount > 0)
						{
							Transform firstSpawner = enemyWaveSpawners.transform.GetChild(0);

							m_ScreenLock.SetSpawnPointForEnemy(firstSpawner.position);
						}
					}
				}
			}

			m_ScreenLock.m_OnStateChanged += ScreenLockStateListener;
		}
		else
		{
			Debug.Log("EnemyWaveSpawnController did not find a sibling ScreenLock on " + gameObject.name);
		}
	}

	void ScreenLockStateListener(ScreenLock.State oldState, ScreenLock.State newState)
	{
		switch (newState)
		{
			case ScreenLock.State.Running:

				ContributeWavesToScreenLockRequiredKillCount ();
				BeginSpawning ();
				break;

			default:

				StopSpawning ();

				// Spawned enemies were already detached from their roots, so hiding the roots
				// affects only waves not yet released.
				foreach (var wave in m_EnemyWaveSpawners) 
				{
					if (wave.m_RootWaveSpawner != null)
						wave.m_RootWaveSpawner.SetActive (false);
				}
				break;
		}
	}

	void ContributeWavesToScreenLockRequiredKillCount()
	{
		foreach (var wave in m_EnemyWaveSpawners)
		{
			GameObject waveRoot = wave.m_RootWaveSpawner;

			if (waveRoot != null)
			{
				// Runs before spawning starts, because DetachChildren empties each root; a later
				// Running pass adds zero for waves already released.
				m_ScreenLock.AddToRequiredKills(waveRoot.transform.childCount, m_bMultiplayerOnly);	
			}
			else
			{
				Debug.Log("Please setup the wave spawner on " + gameObject.name);
			}
		}
	}

	public bool BeginSpawning()
	{	
		if (m_SpawnerCoroutineHandle == null)
		{
			// The handle is not cleared when the coroutine finishes by itself, so after the last
			// wave this returns false until StopSpawning runs.
			m_SpawnerCoroutineHandle = StartCoroutine(CoWaveSpawner ());
			
			return true;
		}
		return false;
	}

	public bool StopSpawning()
	{	
		if (m_SpawnerCoroutineHandle != null)
		{
			StopCoroutine (m_SpawnerCoroutineHandle);
			m_SpawnerCoroutineHandle = null;
			return true;
		}
		return false;
	}

	System.Collections.IEnumerator CoWaveSpawner()
	{
		while (m_iEnemyWaveNumber < m_EnemyWaveSpawners.Count)
		{
			EnemyWave currentWave = m_EnemyWaveSpawners[m_iEnemyWaveNumber];

			if (currentWave != null)
			{
				// Polled once per frame: with a threshold of 2 and five live enemies, the wave
				// waits until three of them are gone.
				while (VALLARIA.CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy).Count > currentWave.m_iEnableIfLiveEnemiesAreLessThanEqualTo)
				{
					yield return null;
				}

				yield return new WaitForSeconds(currentWave.m_fEnableAfterDelay);

				if (currentWave.m_RootWaveSpawner != null)
				{				 
					currentWave.m_RootWaveSpawner.SetActive(true);
					currentWave.m_RootWaveSpawner.transform.DetachChildren();
				}
				else
				{
					Debug.LogError("There is no root object set for wave " + m_iEnemyWaveNumber + " on " + gameObject.name);
				}

				++m_iEnemyWaveNumber;
				yield return null;
				yield return null;	// yield twice so that we don't insta trigger the next time this runs
			}
		}
	}

	void OnValidate()
	{
		if (m_EnemyWaveSpawners == null)
			return;

		int i = 1;
		foreach (var wave in m_EnemyWaveSpawners)
		{
			// For example, the second entry becomes "2. " followed by its root's name.
			wave.description = i + ". ";

			if (wave.m_RootWaveSpawner != null)
				wave.description += wave.m_RootWaveSpawner.name;
			else
				wave.description += "Empty! Set a gameobject!";

			++i;
		}
	}
}
