using UnityEngine;
using UnityEngine.Events;

namespace VALLARIA
{
    // used by Pit.cs, so that other classes can add a listener to update something if the pit is any to be triggered.
    [System.Serializable]
    public class PitaFallEvent : UnityEvent<CombatEntity, Pit>
    {

    }
}
