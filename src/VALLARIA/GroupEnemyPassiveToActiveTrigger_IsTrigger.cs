/*
 * Starts the staggered transition the first time a collider carrying a Player component enters
 * this trigger; bSetActive then ignores any later entries.
 */
using UnityEngine;

namespace VALLARIA {
    public class GroupEnemyPassiveToActiveTrigger_IsTrigger : GroupEnemyPassiveToActiveTrigger
    {
        bool bSetActive = true;

        void OnTriggerEnter(Collider other)
        {
            if(!bSetActive)
                return;

            Player p = other.GetComponent<Player>();

            if(p != null)
            {
                StartTransition_RandomTime();
                bSetActive = false; 
            }      
        }
    }
}
