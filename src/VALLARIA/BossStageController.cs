/*
 * Configures a boss stage on load according to whether its boss event has fired before. Fight
 * objects are shown only if it has not fired, their counterparts only if it has, and in the second
 * case the camera is set to follow the players.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Cinemachine;

namespace VALLARIA
{
    public class BossStageController: MonoBehaviour
    {
        [BoxGroup("BossStageController")]
        [SerializeField]
        protected RCG_Event mEventToCheck = null;

        [BoxGroup("BossStageController")]
        [SerializeField]
        protected GameObject[] mAllGameObject_EnableIfBossFight = null;

        [BoxGroup("BossStageController")]
        [SerializeField]
        protected GameObject[] mAllGameObject_DisableIfBossFight = null;

        protected virtual void Awake() 
        {
            // Stays true when EventManager is missing, so the fight setup is the default.
            bool bWillEventHappen = true;

            if(EventManager.instance != null && EventManager.instance.GetEventTimesFired(mEventToCheck) >= 1)
            {
                bWillEventHappen = false;
            }

            // Null arrays and null entries are skipped.
            if(mAllGameObject_EnableIfBossFight != null)
            {
                for (int i = 0; i < mAllGameObject_EnableIfBossFight.Length; i++)
                {
                    if (mAllGameObject_EnableIfBossFight[i] != null)
                    {
                        mAllGameObject_EnableIfBossFight[i].SetActive(bWillEventHappen);
                    }
                }
            }

            if (mAllGameObject_DisableIfBossFight != null)
            {
                for (int i = 0; i < mAllGameObject_DisableIfBossFight.Length; i++)
                {
                    if (mAllGameObject_DisableIfBossFight[i] != null)
                    {
                        mAllGameObject_DisableIfBossFight[i].SetActive(!bWillEventHappen);
                    }
                }
            }

            if (!bWillEventHappen)
            {
                SetCameraToFollowPlayer();
            }
        }

        /// <summary>
        /// Target-group index i is taken to be the player with PlayerID i. Only PlayerInputs that
        /// have a Player component and an ID below the target count are counted, each ID once.
        /// Example: players 0 and 1 with three targets give weights 1, 1, 0, dropping the third
        /// target. Returns without changes when no target group or brain exists; otherwise it also
        /// enables the brain.
        /// </summary>
        public static void SetCameraToFollowPlayer()
        {
            PlayerInput[] allPInputs = FindObjectsOfType<PlayerInput>();
            CinemachineTargetGroup ctg = FindObjectOfType<CinemachineTargetGroup>();
            CinemachineBrain cb = FindObjectOfType<CinemachineBrain>();

            if(allPInputs == null || ctg == null || cb == null)
            {
                return;
            }

            List<int> list_PlayerListFound = new List<int>(); 

            if (allPInputs != null)
            { 
                for (int i = 0; i < allPInputs.Length; i++)
                {
                    Player pInput = allPInputs[i].GetComponent<Player>();

                    if(pInput != null)
                    {
                        int nID = allPInputs[i].PlayerID;

                        if(nID >= 0 && nID < ctg.m_Targets.Length && !list_PlayerListFound.Contains(nID))
                        {
                            list_PlayerListFound.Add(nID);
                        }
                    }
                }
            }

            for (int i = 0; i < ctg.m_Targets.Length; i++)
            {
                if (list_PlayerListFound.Contains(i))
                {
                    ctg.m_Targets[i].weight = 1f;
                }
                else
                {
                    ctg.m_Targets[i].weight = 0f;
                }
            }

            cb.enabled = true;
        }
    }
}
