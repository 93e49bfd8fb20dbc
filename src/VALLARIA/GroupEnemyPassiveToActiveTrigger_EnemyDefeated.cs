/*
 * Counts removals of enemy entities reported by CombatEnitityMainManager. Once nNumberOfDefated of
 * them have occurred, it transitions the group. Recruit-assist enemies and non-enemy entities are
 * not counted.
 */
using UnityEngine;

namespace VALLARIA {
    public class GroupEnemyPassiveToActiveTrigger_EnemyDefeated : GroupEnemyPassiveToActiveTrigger
    {
        [SerializeField]
        int nNumberOfDefated = 1;

        void Awake()
        {
            // Subscribes in Awake, so removals that happen before Start are already counted.
            CombatEnitityMainManager cemm = CombatEnitityMainManager.GetInstance();
            cemm.OnRemoveCombatEntity += OnCombatEntityRemove_Callback;
        }

        void OnDestroy()
        {
            CombatEnitityMainManager cemm = CombatEnitityMainManager.GetInstance(false);
            if(cemm != null)
            {
                cemm.OnRemoveCombatEntity -= OnCombatEntityRemove_Callback;
            }
        }

        void OnCombatEntityRemove_Callback(CombatEntity inCombatEntity)
        {
            EnemyEnitity enemy = inCombatEntity as EnemyEnitity;
            if(enemy != null)
            {
                if(enemy.IsRecruitAssistEntity())
                    return;

                nNumberOfDefated--;
                // With a value of 3, the third qualifying removal triggers; a value of 0 or less
                // triggers on the first.
                if(nNumberOfDefated <= 0)
                {
                    StartTransition();

                    CombatEnitityMainManager cemm = CombatEnitityMainManager.GetInstance(false);
                    cemm.OnRemoveCombatEntity -= OnCombatEntityRemove_Callback;
                }
            }
        }
    }
}
