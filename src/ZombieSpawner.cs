/*
 * Spawns zombie prefabs over time while keeping the number of enemy-team combat entities low.
 * StartSpawner runs a loop that, every _TimeForEachSpawnCheck seconds, counts enemies and spawns
 * one near a fixed point when the count is at or below _TotalIn, raising that limit as more are
 * spawned. StopSpawner or disabling the object ends the loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VALLARIA;

public class ZombieSpawner : MonoBehaviour
{
    public int                _AmountSpawnd = 0;
    public GameObject         _prefabZombie;
    public float              _TimeForEachSpawnCheck = 0.2f;
    public int                _TotalIn = 2;
    public float              _XPosition = -4.862448f;
    public float              _XOffset = 0.1f;
    public float              _YPosition = -5.979954f;
    public float              _ZMax = 2.5f;
    public float              _ZMin = -2.5f;
    private Coroutine _mainCorutine;


    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void StartSpawner()
    {
        // Each call starts another loop; StopSpawner stops them all.
        _mainCorutine = StartCoroutine(CoSpawnWorking());
    }

    public void StopSpawner()
    {
        StopAllCoroutines();
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator CoSpawnWorking()
    {
        while(true)
        {
            yield return new WaitForSeconds(_TimeForEachSpawnCheck);

            int nAmount = CombatEnitityMainManager.GetInstance(true).GetListOfCombatEntity(TeamType.Enemy).Count;

            // The check uses <=, so with _TotalIn 2 a spawn happens while two enemies exist,
            // allowing three at once; any enemy-team entity counts.
            if(nAmount <= _TotalIn)
            {
                GameObject ramptObj = Instantiate(_prefabZombie);
                float ranx = Random.Range(-_XOffset, _XOffset) + _XPosition;
                float ranz = Random.Range(_ZMin, _ZMax);
                ramptObj.transform.position = new Vector3(ranx, _YPosition, ranz);

                // Integer Random.Range excludes the max, so this is 0 or 1 and about half the
                // spawns are turned to face the other way.
                int ran = Random.Range(0, 2);
                if (ran == 0)
                {
                    ramptObj.transform.localRotation = Quaternion.Euler(0, 180, 0);
                }
                _AmountSpawnd++;

                // The limit rises to 3 after the 7th spawn and to 4 after the 15th.
                if (_AmountSpawnd == 7)
                {
                    _TotalIn = 3;
                }
                if (_AmountSpawnd == 15)
                {
                    _TotalIn = 4;
                }
                if(_AmountSpawnd == 40)
                {
                    Debug.Log("spawned 40");
                }
            }
        }
    }
}
