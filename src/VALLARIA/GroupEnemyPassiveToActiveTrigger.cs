/*
 * Base class that switches a serialized group of enemies to active idle, skipping empty slots.
 * StartTransition switches them all in one frame and is exposed as an inspector button.
 * StartTransition_RandomTime starts a coroutine that switches them one at a time, in array order.
 */
using UnityEngine;

namespace VALLARIA
{
    public class GroupEnemyPassiveToActiveTrigger : MonoBehaviour {

        [SerializeField]
        private EnemyEnitity[] _AllEnemies;

        [NaughtyAttributes.Button]
        public void StartTransition()
        {
            for(int i = 0; i < _AllEnemies.Length; i++)
            {
                 if(_AllEnemies[i] == null)
                    continue;

                _AllEnemies[i].TransitionToActiveIdle();
            }
        }

        public void StartTransition_RandomTime()
        {
            StartCoroutine(TriggerAtRandomTime());
        }
        private System.Collections.IEnumerator TriggerAtRandomTime()
        {
            for(int i = 0; i < _AllEnemies.Length; i++)
            {
                if(_AllEnemies[i] == null)
                    continue;
                
                _AllEnemies[i].TransitionToActiveIdle();
                // Fixed 0.25-second gap: with four enemies, the last switches 0.75 seconds after
                // the first.
                yield return new WaitForSeconds(0.25f);
            }      
        }      
    }
}
