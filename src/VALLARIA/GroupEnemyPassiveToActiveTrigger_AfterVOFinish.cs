/*
 * Transitions the enemy group once, when the dialog system reports that the voice-over named in
 * _WhenThisVOIsFinished has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VALLARIA {
    public class GroupEnemyPassiveToActiveTrigger_AfterVOFinish : GroupEnemyPassiveToActiveTrigger
    {
        public string _WhenThisVOIsFinished = string.Empty;

        void Start()
        {
            StartCoroutine(ienumerator_WaitForVO());
        }

        IEnumerator ienumerator_WaitForVO()
        {
            // Polls every frame because the dialog singleton may not exist yet when Start runs.
            while(UI_DialogSystem.instance == null)
            {
                yield return null;
            }

            UI_DialogSystem.instance.OnCurrentDialogVOFinished += OnCurrentDialogVOFinished_Callback;
        }

        void OnDestroy()
        {
            if(UI_DialogSystem.instance != null)
            {
                UI_DialogSystem.instance.OnCurrentDialogVOFinished -= OnCurrentDialogVOFinished_Callback;
            }
        }

        void OnCurrentDialogVOFinished_Callback(string szVO)
        {
            Debug.LogFormat("OnCurrentDialogVOFinished_Callback szVO = {0}", szVO);
            // This is an exact, case-sensitive string match; other voice-overs are only logged.
            if(szVO == _WhenThisVOIsFinished)
            {
                StartTransition();
                // Unsubscribing makes the transition fire only once, even if the same voice-over
                // plays again.
                UI_DialogSystem.instance.OnCurrentDialogVOFinished -= OnCurrentDialogVOFinished_Callback;
            }
        }
        // Update is called once per frame
        void Update()
        {
        }
    }
}
