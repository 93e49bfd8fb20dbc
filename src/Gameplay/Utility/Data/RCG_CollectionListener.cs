/*
 * Runs inspector-configured UnityEvents according to how many times an RCG_Event has fired, as
 * reported by EventManager, compared against a threshold. On Start it subscribes to
 * EventManager.OnEventCalled and fires CallOnEnable for each entry whose condition already holds.
 * Each later call of an event with a matching name fires CallOnEvent when the condition holds.
 * CheckEventAvailable(i) picks between the two availability callbacks, and ToggleCanContinue can
 * block it.
 */
using UnityEngine;
using UnityEngine.Events;

public class RCG_CollectionListener : MonoBehaviour
{
    public enum Operator
    {
        Equal = 0,
        NotEqual,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual
    }

    [System.Serializable]
    public class RCG_CollectionConditional
    {
        public RCG_Event Event;
        public int Threshold;
        public Operator ThresholdOperator;

        public UnityEvent CallOnEnable;
        public UnityEvent CallIfAvailable;
        public UnityEvent CallIfNotAvailable;
        public UnityEvent CallOnEvent;
    }

    [SerializeField]
    private RCG_CollectionConditional[] _events;

    private bool _canContinue = true;

    public void ToggleCanContinue(bool _enabled)
    {
        _canContinue = _enabled;
    }

    public bool CheckConditional(RCG_CollectionConditional conditional)
    {
        return CheckConditional(conditional.Event, conditional.ThresholdOperator, conditional.Threshold);
    }

    /// <summary>
    /// A null event gives false. Otherwise the fire count is compared with the threshold: for
    /// example, threshold 2 with GreaterOrEqual and 3 fires gives true. Unlisted operator values
    /// behave as Equal.
    /// </summary>
    public bool CheckConditional(RCG_Event rcg_event, Operator thresholdOperator, int threshold)
    {
        if (!rcg_event)
            return false;

        int eventFireCount = EventManager.instance.GetEventTimesFired(rcg_event);
        switch (thresholdOperator)
        {
            case Operator.Less:
                return eventFireCount < threshold;
            case Operator.LessOrEqual:
                return eventFireCount <= threshold;
            case Operator.Greater:
                return eventFireCount > threshold;
            case Operator.GreaterOrEqual:
                return eventFireCount >= threshold;
            case Operator.NotEqual:
                return !(eventFireCount == threshold);

            case Operator.Equal:
            default:
                return eventFireCount == threshold;
        }
    }

    public void OnEventCalled(RCG_Event _event)
    {
        for (int i = 0; i < _events.Length; ++i)
        {
            // Matches by EventName rather than by reference, so separate event instances with the
            // same name all trigger this entry.
            if (_events[i].Event.EventName.Equals(_event.EventName) && CheckConditional(_events[i]))
            {
                _events[i].CallOnEvent.Invoke();
            }
        }
    }

    /// <summary>
    /// i indexes _events in inspector order. "Available" needs both a recorded call in EventManager
    /// and a passing threshold. While _canContinue is false, neither callback runs.
    /// </summary>
    public void CheckEventAvailable(int i)
    {
        if (_canContinue)
        {
            RCG_Event dupe = EventManager.instance.GetEventCalled(_events[i].Event);
            if (dupe != null && CheckConditional(_events[i]))
            {
                _events[i].CallIfAvailable.Invoke();
            }
            else
            {
                _events[i].CallIfNotAvailable.Invoke();
            }
        }
    }

    /// <summary>
    /// _canContinue is reset here, so a ToggleCanContinue(false) made before Start does not last.
    /// </summary>
    private void Start()
    {
        _canContinue = true;
        EventManager.instance.OnEventCalled += OnEventCalled;
        for (int i = 0; i < _events.Length; ++i)
        {
            if (CheckConditional(_events[i]))
                _events[i].CallOnEnable.Invoke();
        }
    }

    private void OnDestroy()
    {
        // Skips unsubscribing if EventManager is already gone or has no handlers.
        if (EventManager.instance != null && EventManager.instance.OnEventCalled != null)
        {
            EventManager.instance.OnEventCalled -= OnEventCalled;
        }
    }
}
