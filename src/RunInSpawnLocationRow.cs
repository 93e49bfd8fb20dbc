/*
 * Returns a new array of this row's serialized spawn points that are non-null and active
 * themselves (activeSelf, ignoring parents). The list is a reused buffer that is cleared on each
 * call.
 */
using UnityEngine;
using System.Collections.Generic;
using VALLARIA;


public class RunInSpawnLocationRow : MonoBehaviour
{
    [SerializeField]
    Transform[] allRunInSpawnPoint;

    List<Transform> allTransform = new List<Transform>();
    public Transform[] GetRunInWorldSpawnPoint()
    {
        allTransform.Clear();
        for(int i = 0; i < allRunInSpawnPoint.Length; i++)
        {
            Transform myT = allRunInSpawnPoint[i];
            if(myT != null && myT.gameObject.activeSelf)
            {
                allTransform.Add(myT);
            }
        }

        return allTransform.ToArray();
    }
}
