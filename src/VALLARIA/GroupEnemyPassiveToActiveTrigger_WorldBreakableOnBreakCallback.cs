/*
 * Subscribes to the death event of each listed WorldBreakable. On every death, it transitions the
 * group at once if every listed breakable now has HitsToDie at zero or below. Null entries are
 * logged in Start and skipped by the check. Listeners are removed in OnDestroy.
 */
using UnityEngine;

namespace VALLARIA {
    public class GroupEnemyPassiveToActiveTrigger_WorldBreakableOnBreakCallback : GroupEnemyPassiveToActiveTrigger
    {
        public WorldBreakable[] allWorldBreakable;
        int nBreakCount;

        void Start()
        {
            for(int i = 0; i < allWorldBreakable.Length; i++)
            {
                WorldBreakable wbreaka = allWorldBreakable[i];

                if(wbreaka == null)
                {
                    Debug.LogError("Missing a WorldBeakble in GroupEnemyPassiveToActiveTrigger_WorldBreakableOnBreakCallback. Please fix");
                    continue;
                }

                // The callback ignores which breakable fired and rechecks the whole list each
                // time.
                wbreaka.OnDeathEvent.AddListener(OnBreakCallback);
            }
        }

        void OnBreakCallback()
        {
            nBreakCount++;

            if(AllWorldBreakableDestroy())
            {
                StartTransition();   
            }
        }

        /// <summary>
        /// Returns false at the first breakable still above zero: HitsToDie values 0, 0 and 2 give
        /// false, while 0, 0 and 0 give true.
        /// </summary>
        bool AllWorldBreakableDestroy()
        {
            for(int i = 0; i < allWorldBreakable.Length; i++)
            {
                WorldBreakable wbreaka = allWorldBreakable[i];

                if(wbreaka == null)
                    continue;

                if(wbreaka.HitsToDie <= 0)
                    continue;

                return false;
            }

            return true;
        }


        void OnDestroy()
        {
            for(int i = 0; i < allWorldBreakable.Length; i++)
            {
                WorldBreakable wbreaka = allWorldBreakable[i];

                if(wbreaka == null)
                    continue;

                wbreaka.OnDeathEvent.RemoveListener(OnBreakCallback);
            }
        }
    }
}
