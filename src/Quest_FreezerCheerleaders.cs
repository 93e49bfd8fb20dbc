/*
 * After one second of real time, unaffected by timeScale, switches every listed enemy into its
 * active idle state. The button lets it be started from the inspector.
 */
using VALLARIA;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Quest_FreezerCheerleaders : MonoBehaviour
{
    public EnemyEnitity[] _cheerleaders;

    [NaughtyAttributes.Button]
    public void StartFreezerSequence()
    {
        StartCoroutine(CoDelayStart());
    }

    IEnumerator CoDelayStart()
    {
        yield return new WaitForSecondsRealtime(1f);
        for (int i = 0; i < _cheerleaders.Length; i++)
        {           
            _cheerleaders[i].TransitionToActiveIdle();
        }
    }
}
