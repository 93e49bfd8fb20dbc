/*
 * Reports mEvent to EventManager each time the component is disabled, unless bCallOnDisable is
 * cleared; CallEvent can also be invoked directly.
 */
using UnityEngine;

public class RCG_Event_CallOnDisable : MonoBehaviour
{

    public RCG_Event mEvent;
    [SerializeField]
    private bool bCallOnDisable = true;

    private void OnDisable()
    {
        if(bCallOnDisable)
            CallEvent();
    }

    public void CallEvent()
    {
        EventManager.instance.CallEvent(mEvent);
    }
}
