/*
 * On Awake, turns off each pillar whose matching event has already fired at least once, so those
 * pillars start inactive.
 */
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{
    /// <summary>
    /// Custom stage for Misuzu
    /// </summary>
    public class MisuzuStageController : BossStageController
    {
        [BoxGroup("MisuzuStageController")]
        [SerializeField]
        RCG_Event[] mEventToCheck_Pillar;

        [BoxGroup("MisuzuStageController")]
        [SerializeField]
        GameObject[] mAllGamObject_Pillar;

        #region Unity

        protected override void Awake()
        {
            base.Awake();

            if (EventManager.instance != null)
            {
                // The arrays are matched by index, so the pillar array must be at least as long as
                // the event array; with no EventManager, every pillar stays as authored.
                for (int nCount = 0; nCount < mEventToCheck_Pillar.Length; nCount++)
                {
                    int nTimesFired = EventManager.instance.GetEventTimesFired(mEventToCheck_Pillar[nCount]);
                    if (nTimesFired >= 1)
                    {
                        mAllGamObject_Pillar[nCount].SetActive(false);
                    }
                }
            }
        }
        #endregion

    }
}
