/*
 * While a non-trigger collider overlaps this trigger, physics collisions between it and each
 * listed solid collider are ignored, and they are restored when it leaves.
 */
using System.Collections.Generic;
using UnityEngine;

public class OneWayCollision : MonoBehaviour
{
    [SerializeField]
    private List<Collider> m_SolidCollision;
    void OnTriggerEnter(Collider other)
    {
        if(!other.isTrigger)
            ToggleIgnore(other, true);
    }
    void OnTriggerExit(Collider other)
    {
        if (!other.isTrigger)
            ToggleIgnore(other, false);
    }
    void ToggleIgnore(Collider other, bool bIgnore)
    {
        foreach(Collider _co in m_SolidCollision)
        {
            // Null list entries are logged and skipped; the remaining colliders are still toggled.
            if(_co != null)
                Physics.IgnoreCollision(_co, other, bIgnore);
            else
            {
                Debug.LogError("There is a null entry in " + gameObject.name + "'s OneWayCollision m_SolidCollders");
            }
        }
    }
}
