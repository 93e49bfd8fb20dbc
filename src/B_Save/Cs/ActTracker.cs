/*
 * Reports act progress from how often each act's completion event has fired in the EventManager,
 * and survives scene loads.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ActTracker : Singleton<ActTracker>, IAssetable {

    [SerializeField]
    [FormerlySerializedAs("ActCompleteEvents")]
    private RCG_Event[] _actCompleteEvents = null;

	// Use this for initialization
	void Awake () {
        DontDestroyOnLoad(gameObject);
	}
	
    public bool IsActComplete(int act)
    {
        if (act <= 0)
        {
            return false;
        }

        // Act n reads array element n-1.
        return EventManager.instance.GetEventTimesFired(_actCompleteEvents[act - 1]) > 0;
    }

    public int LastActCompleted()
    {
        // Counting down returns the highest completed act, or 0 if none has fired.
        for (int act = _actCompleteEvents.Length; act > 0; --act)
        {
            if (IsActComplete(act))
            {
                return act;
            }
        }

        return 0;
    }
}
