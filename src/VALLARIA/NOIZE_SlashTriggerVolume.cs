/*
 * Keeps a list of colliders currently inside this trigger and reports the Player transforms among
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALLARIA
{
    public class NOIZE_SlashTriggerVolume : MonoBehaviour
    {
        private List<Collider> _colliders = new List<Collider>();

        public Transform[] GetPlayersInRange()
        {
            var returnValue = new List<Transform>();
            // Destroyed colliders get no exit callback, so they are dropped here; Unity's null
            // check is true for destroyed objects.
            _colliders.RemoveAll(c => c == null);

            for (int i = 0; i < _colliders.Count; i++)
            {
                Player player = _colliders[i].GetComponent<Player>();
                if(player != null)
                {
                    returnValue.Add(player.transform);
                }
            }
            return returnValue.ToArray();
        }

        private void OnTriggerStay(Collider _other)
        {
            // Stay fires every physics step, so Contains keeps each collider in the list only
            // once.
            if(!_colliders.Contains(_other))
            {
                _colliders.Add(_other);
            }
        }

        private void OnTriggerExit(Collider _other)
        {
            _colliders.Remove(_other);
        }
    }
}
