/*
 * Gathers the active run-in spawn points of every child RunInSpawnLocationRow once, in Start. It
 * then picks a random point whose x lies in a window offset from a given x. The snapshot is never
 * refreshed, so points that change active state later keep the membership they had at Start.
 */
using UnityEngine;
using System.Collections.Generic;
using VALLARIA;


public class RunInSpawnLocation : MonoBehaviour
{
  private Transform[] allRunInLocation;
    // Use this for initialization
    void Start()
    {
        List<Transform> allTransform = new List<Transform>();


        RunInSpawnLocationRow[] allRunInLocationRow = GetComponentsInChildren<RunInSpawnLocationRow>();
        for (int i = 0; i < allRunInLocationRow.Length; i++)
        {
             allTransform.AddRange(allRunInLocationRow[i].GetRunInWorldSpawnPoint());
        }

       allRunInLocation = allTransform.ToArray();
       allTransform.Clear();
       allTransform = null;
    }

    /// <summary>
    /// fInitalPointX should be the player's position
    /// </summary>
    public Transform GetRunInLocation(float fInitalPointX, float fPosMinX, float fPosMaxX, bool bBothSide = false)
    {
        List<Transform> myTRun = new List<Transform>();
        for(int i = 0; i < allRunInLocation.Length; i++)
        {
            Transform myT = allRunInLocation[i];
    
            if(myT != null)
            {
                // The window is offset from the given x: x 10 with min 5 and max 15 gives [15,
                // 25].
                float fminWithInitalPoint = fInitalPointX + fPosMinX ;
                float fmaxWithInitialPoint = fInitalPointX + fPosMaxX ;
    
                if(myT.position.x >= fminWithInitalPoint)
                {
                    if(myT.position.x <= fmaxWithInitialPoint)
                    {
                        myTRun.Add(myT);
                    }
                }

                // A point that lies inside both windows is added twice, which doubles its chance
                // of being picked.
                if(bBothSide)
                {
                    // Mirrors the window to the other side: min 5 and max 15 become -15..-5 after
                    // the swap, so x 10 gives [-5, 5].
                    float fTempMinX = -fPosMinX;
                    float fTempMaxX = -fPosMaxX;
                    if(fTempMinX > fTempMaxX)
                    {
                        float fTempMinX2 = fTempMinX;
                        fTempMinX = fTempMaxX;
                        fTempMaxX = fTempMinX2;
                    }


                    fminWithInitalPoint = fInitalPointX + fTempMinX ;
                    fmaxWithInitialPoint = fInitalPointX + fTempMaxX ;
    
                    if(myT.position.x >= fminWithInitalPoint)
                    {
                        if(myT.position.x <= fmaxWithInitialPoint)
                        {
                            myTRun.Add(myT);
                        }
                    }
                }
            }
        }

        // Returns null when no point falls in either window.
        if(myTRun.Count <= 0)
            return null;
        else if(myTRun.Count == 1)
            return myTRun[0];
        
        // Integer Random.Range excludes its upper bound, so every result is a valid index.
        int nRand = Random.Range(0, myTRun.Count);
        return myTRun[nRand];
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
