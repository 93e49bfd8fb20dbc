/*
 * Tracks which game events have fired by keeping runtime copies of RCG_Event assets in
 * _calledEventList, matched by EventName rather than by reference. CallEvent is the main path: it
 * finds or creates the tracked copy, fires it, notifies OnEventCalled, and writes the copy's fire
 * counts to PersistentData. LoadAllPreviouslyExecutedEvents later rebuilds the list from those
 * records using the _allEventList templates. The Add methods register copies without firing them,
 * the Remove and Clear methods drop them from memory only, and the getters expose fire counts and
 * a few configured events. The instance assigns itself to the static field in Awake and is kept
 * across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class EventManager : MonoBehaviour, IAssetable
{
    public static EventManager instance = null;

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(this);
	}

    [SerializeField]
    private RCG_Event _hasBeatenGameEvent;

    [SerializeField]
    private RCG_Event _sabuBustEvent;

    [SerializeField]
    private string _sabuMomentName = string.Empty;

    [SerializeField]
    private RCG_Event _scaredyCatEvent;

    [SerializeField]
    private string _scaredyCatMomentName = string.Empty;

    [SerializeField]
    private RCG_Event DEBUG_CallThisEvent;

    /// <summary>
    /// Holds runtime copies made with CreateInstance; every lookup here matches by EventName and
    /// returns the first hit.
    /// </summary>
    [SerializeField]
    private List<RCG_Event> _calledEventList = new List<RCG_Event>();

    /// <summary>
    /// Template assets that LoadAllPreviouslyExecutedEvents searches by EventName to rebuild copies
    /// from saved records.
    /// </summary>
    [SerializeField]
    private List<RCG_Event> _allEventList = new List<RCG_Event>();

    /// <summary>
    /// Invoked with the tracked copy after it fires, not with the asset the caller passed.
    /// </summary>
    public Action<RCG_Event> OnEventCalled;

    [NaughtyAttributes.Button]
    public void CallDebugEvent()
    {
        CallEvent(DEBUG_CallThisEvent);
    }

    /// <summary>
    /// Removes the tracked copy whose EventName matches, and does nothing if none is found.
    /// </summary>
    public void RemoveCalledEvent(RCG_Event _event)
    {
        var foundEvent = GetEventCalled(_event);
        if (foundEvent != null)
            _calledEventList.Remove(foundEvent);
    }

    public void RemoveCalledEvents(RCG_Event[] _events)
    {
        for(int i = 0; i < _events.Length; ++i)
        {
            var foundEvent = GetEventCalled(_events[i]);
            if (foundEvent != null)
                _calledEventList.Remove(foundEvent);
        }
    }

    /// <summary>
    /// Clears only the in-memory list; the records in PersistentData are left as they are.
    /// </summary>
    public void ClearAllEvents()
    {
        _calledEventList.Clear();
    }
    /// <summary>
    /// Registers a copy without firing it and returns the new copy. If _event is null or a copy
    /// with that name already exists, it returns _event itself rather than the tracked copy.
    /// </summary>
    public RCG_Event AddEventDirect(RCG_Event _event)
    {
        if (_event != null && !_calledEventList.Exists(o => o != null && o.EventName.Equals(_event.EventName)))
        {
            var _call = _event.CreateInstance();
            _calledEventList.Add(_call);
            _call.Init(_event);
            _call.name = _event.name;
            return _call;
        }
        else
        {
            return _event;
        }
    }

    /// <summary>
    /// Unlike AddEventDirect, the copies made here are not passed to Init and are not renamed.
    /// </summary>
    public void AddEventsDirect(RCG_Event[] _events)
    {
        for (int i = 0; i < _events.Length; ++i)
        {
            if (_events[i] != null && !_calledEventList.Exists(o => o.EventName.Equals(_events[i].EventName)))
            {
                var _call = _events[i].CreateInstance();
                _calledEventList.Add(_call);
            }
        }
    }

    public void CallEvents(RCG_Event[] _calls)
    {
        for (int i = 0; i < _calls.Length; ++i)
        {
            CallEvent(_calls[i]);
        }
    }

    /// <summary>
    /// Returns the tracked copy rather than the asset passed in, or null when given null.
    /// </summary>
    public RCG_Event CallEvent(RCG_Event _callIt)
    {
        if (_callIt == null)
        {
            Debug.LogError("The RCG_Event you tried to call is null! Are you sure you sent an event?");
            return null;
        }
        else
        {
            Debug.Log("Made an event " + _callIt.EventName);
        }

        // Grab the real_call which is the real one that was initd and added in the ECEs
        var real_call = GetEventCalled(_callIt);

        if (real_call != null)
        {
            // An existing copy fires only when CanCallEvent allows it, and it first takes the
            // passed asset's values through UpdateValues.
            if (real_call.CanCallEvent()) // NOTE the Event_Dialogue needs to check whether the dialogue should pop.
            {
                real_call.UpdateValues(_callIt);
                real_call.CallEvent();

                if (OnEventCalled != null) { OnEventCalled(real_call); }
            }

            // Even when CanCallEvent refuses, the existing copy is returned and its saved data
            // below is still refreshed.
            _callIt = real_call;
        }else if(real_call == null)
        {
            // On a first call, the copy is created, initialised from the asset and fired without
            // asking CanCallEvent.
            var newEvent = _callIt.CreateInstance();

            _calledEventList.Add(newEvent);
            _calledEventList[_calledEventList.Count - 1].Init(_callIt);
            _calledEventList[_calledEventList.Count - 1].CallEvent();
            if (OnEventCalled != null) { OnEventCalled(newEvent); }
            _callIt = newEvent;
        }

        // Saves the name, fire count and max fires. Quest events also get their quest name and the
        // Quest category, while other events get an empty quest name and the Basic category.
        PersistentData.Instance.AddOrUpdateEventSystemDataValue(_callIt.EventName, _callIt.TimesFired, _callIt.MaxFires, (_callIt is RCG_Event_Quest)? (_callIt as RCG_Event_Quest).QuestName : string.Empty , (_callIt is RCG_Event_Quest)? (PersistentData.EventSystemDataValue.EventCategory.Quest) : (PersistentData.EventSystemDataValue.EventCategory.Basic));

	    // For the Sabu bust event, sends an analytics event whose BrokenCount is the copy's total
	    // fires, for example 3 after the third call.
	    if(_callIt.EventName == "RCG_Event_Sabu_Bust")
	    {
		    var timesealed = _callIt.TimesFired;

		    var values = new Dictionary<string, object>
		    {
			    { "BrokenCount", timesealed }
		    };

		    RCGAnalytics.instance.Event("SabuStatueBroken", values);
	    }

        return _callIt;
    }

    /// <summary>
    /// Linear search by EventName; a null argument gives null.
    /// </summary>
    public RCG_Event GetEventCalled(RCG_Event _callIt)
    {
        if (_callIt == null)
            return null;

        for (int i = 0; i < _calledEventList.Count; ++i)
        {
            if (_calledEventList[i].EventName.Equals(_callIt.EventName))
            {
                return _calledEventList[i];
            }
        }

        return null;


    }
    public RCG_Event GetEventCalled(string _eventName)
    {
        for (int i = 0; i < _calledEventList.Count; ++i)
        {
            if (_calledEventList[i].EventName.Equals(_eventName))
            {
                return _calledEventList[i];
            }
        }

        return null;


    }

    public RCG_Event GetHasBeatenGameEvent()
    {
        return _hasBeatenGameEvent;
    }

    public RCG_Event GetSabuBustEvent()
    {
        return _sabuBustEvent;
    }

    public RCG_Event GetScaredyCatEvent()
    {
        return _scaredyCatEvent;
    }

    public string GetSabuMomentName()
    {
        return _sabuMomentName;
    }

    public string GetScaredyCatMomentName()
    {
        return _scaredyCatMomentName;
    }

    public int GetHasBeatenGameTimes()
    {
        return GetEventTimesFired(_hasBeatenGameEvent);
    }

    /// <summary>
    /// Returns -1 for a null argument, 0 when no copy is tracked yet, and otherwise the copy's
    /// TimesFired.
    /// </summary>
    public int GetEventTimesFired(RCG_Event _callIt)
    {
        if (_callIt == null)
        {
            return -1;
        }

        // Grab the real_call which is the real one that was initd and added in the ECEs
        var real_call = GetEventCalled(_callIt);

        if(real_call == null)
        {
            return 0;
        }

        return real_call.TimesFired;
    }

    /// <summary>
    /// Looks at quest copies whose Unity object name contains _eventName, ignoring case. It loads
    /// each one's quest on demand and returns the first whose quest ItemName equals the
    /// requirement's.
    /// </summary>
    public RCG_Event GetEventCalled(string _eventName, Data_QuestItemRequirement _item) {
        for (int i = 0; i < _calledEventList.Count; ++i) {
            if (_calledEventList[i] is RCG_Event_Quest && _calledEventList[i].name.ToLower().Contains(_eventName.ToLower())) {
                RCG_Event_Quest questEvent = _calledEventList[i] as RCG_Event_Quest;
                if (questEvent.AssociatedQuest == null) {
                    // Load the Quest
                    questEvent.LoadAssociatedQuest();
                }
                if (questEvent.AssociatedQuest.ItemName.Equals(_item.AssociatedQuest.ItemName)) {
                    return questEvent;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Rebuilds memory from PersistentData, skipping records that have no template in _allEventList
    /// with the same EventName or whose template name is empty.
    /// </summary>
    public void LoadAllPreviouslyExecutedEvents()
    {
        // Clear all current memory
        _calledEventList.Clear();

        foreach (PersistentData.EventSystemDataValue value in PersistentData.Instance.EventSystemDataValues)
        {
            RCG_Event foundEvent = _allEventList.Find(eventItem => eventItem.EventName == value.EventName);
            if (foundEvent == null || String.IsNullOrEmpty(foundEvent.EventName))
            {
                continue;
            }

            // The copy receives the saved counters and quest name first. Init is then given the
            // copy itself as its source, and UpdateValues afterwards takes the template, in that
            // order.
            var _eventData = foundEvent.CreateInstance();
            _eventData.EventName = value.EventName;
            _eventData.TimesFired = value.TimesFired;
            _eventData.MaxFires = value.MaxFires;
            if (_eventData is RCG_Event_Quest)
            {
                (_eventData as RCG_Event_Quest).QuestName = value.QuestName;
            }
            _calledEventList.Add(_eventData);
            _calledEventList[_calledEventList.Count - 1].Init(_eventData);
            _calledEventList[_calledEventList.Count - 1].UpdateValues(foundEvent);
        }
    }
}
