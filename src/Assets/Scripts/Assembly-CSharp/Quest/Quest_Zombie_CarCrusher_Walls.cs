/*
 * Invokes _onTriggerEnterEvent when a collider whose own GameObject carries a Player enters.
 * StartCrushing disables the trigger collider so later entries stop firing it.
 */
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;
using VALLARIA;

public class Quest_Zombie_CarCrusher_Walls : MonoBehaviour
{
    [SerializeField] BoxCollider _triggerCollider;
    [SerializeField] UnityEvent _onTriggerEnterEvent;

    [Space]
    [SerializeField] bool DEBUG_GiveKeys;
    [SerializeField] GameObject DEBUG_CraneKeys;

    public void StartCrushing()
    {
        _triggerCollider.enabled = false;
    }

    void OnTriggerEnter(Collider _col)
    {
        var player = _col.GetComponent<Player>();

        if (player != null)
        {
            _onTriggerEnterEvent.Invoke();
        }
    }

    

}
