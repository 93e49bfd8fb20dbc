/*
 * Supplies door data, preferring the linked Door's DoorData and falling back to the serialized
 * _DoorData when no door is set.
 */
using UnityEngine;

namespace VALLARIA
{
    public class BossDoorDataOnDeath : MonoBehaviour
    {
        public DoorData _DoorData;
        public Door _door;

        public DoorData GetDoorData()
        {
            if(_door != null)
            {
                return _door.DoorData;
            }
            return _DoorData;
        }
    }
}
