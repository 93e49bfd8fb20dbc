/*
 * Runs inspector-configured UnityEvents tied to RCG_Events, without thresholds. On Start it
 * subscribes to EventManager.OnEventCalled and fires every entry's CallOnEnable. Each later call
 * of an event with a matching EventName fires that entry's CallOnEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class RCG_EventListener : MonoBehaviour
{
    [System.Serializable]
    public class RCG_EventConditional
    {
        public RCG_Event Event;

        public UnityEvent CallOnEnable;
        public UnityEvent CallIfAvailable;
        public UnityEvent CallIfNotAvailable;
        public UnityEvent CallOnEvent;
    }

    [SerializeField]
    private RCG_EventConditional[] _events;

    private bool _canContinue = true;

    public void ToggleCanContinue(bool _enabled)
    {
        _canContinue = _enabled;
    }

    public void OnEventCalled(RCG_Event _event)
    {
        for (int i = 0; i < _events.Length; ++i)
        {
            if (_events[i].Event.EventName.Equals(_event.EventName))
            {
                _events[i].CallOnEvent.Invoke();
            }
        }
    }

    /// <summary>
    /// "Available" means EventManager returns a recorded call for the entry's event. While
    /// _canContinue is false, neither callback runs.
    /// </summary>
    public void CheckEventAvailable(int i)
    {
        if (_canContinue)
        {
            RCG_Event dupe = EventManager.instance.GetEventCalled(_events[i].Event);
            if (dupe != null)
            {
                _events[i].CallIfAvailable.Invoke();
            }
            else
            {
                _events[i].CallIfNotAvailable.Invoke();
            }
        }
    }

    private void Start()
    {
        // Because _canContinue has just been set to true, the check in the loop below always
        // passes and every CallOnEnable runs.
        _canContinue = true;
        EventManager.instance.OnEventCalled += OnEventCalled;
        for (int i = 0; i < _events.Length; ++i)
        {
            if (_canContinue)
                _events[i].CallOnEnable.Invoke();
        }
    }

    private void OnDestroy()
    {
        // Skips unsubscribing if EventManager is already gone or has no handlers.
        if(EventManager.instance != null && EventManager.instance.OnEventCalled != null)
        {
            EventManager.instance.OnEventCalled -= OnEventCalled;
        }
    }
}
