/*
 * Editor-button debug spawner that instantiates every coin prefab AmountToSpawn times near this
 * object.
 */
using NaughtyAttributes;
using UnityEngine;

public class TEMPDEBUG_CoinSpawner : MonoBehaviour
{
    public int AmountToSpawn;
    public GameObject[] CoinPrefab;

    [ButtonAttribute("Spawn Some Monies")]
    public void SpawnMonies()
    {
        for (int i = 0; i < AmountToSpawn; ++i){
            Vector3 spawnStartPosition = transform.position;
            for (int n = 0; n < CoinPrefab.Length; ++n){
                // The offset accumulates, so prefabs land at x offsets 0, 1, 3, 6 for n = 0 to 3,
                // and each outer pass repeats those positions.
                spawnStartPosition.x += 1 * n;
                GameObject.Instantiate(CoinPrefab[n], spawnStartPosition, Quaternion.identity);
            }
        }
    }
}
