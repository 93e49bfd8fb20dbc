/*
 * Forwards an RCG_Event to the EventManager singleton through a component instance method.
 */
namespace VALLARIA
{
    public class RCG_EventSystemAccessor : UnityEngine.MonoBehaviour
    {
        public void CallEvent(RCG_Event rcg_event)
        {
            EventManager.instance.CallEvent(rcg_event);
        }
    }
}
