/*
 * Reports _Event to EventManager once on Start, skipping when none is assigned.
 */
using UnityEngine;

public class RCG_Event_CallOnStart : MonoBehaviour
{
    public RCG_Event _Event;
    private void Start()
    {
        if(_Event != null)
            EventManager.instance.CallEvent(_Event);
    }
}
