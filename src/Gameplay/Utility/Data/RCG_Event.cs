/*
 * Named event asset with a fire counter capped at MaxFires. Init copies another event's name,
 * count and cap, and renames this object to match. With MaxFires 1, the first CallEvent raises
 * TimesFired to 1 and later calls do nothing. With MaxFires 0 the event can never be called.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RCG_Event_", menuName = "Assets/Events/Generic", order = 10)]
public class RCG_Event : ScriptableObject
{
    public string EventName = string.Empty;
    public int TimesFired;
    public int MaxFires;

    public virtual RCG_Event CreateInstance()
    {
        return (RCG_Event)ScriptableObject.CreateInstance<RCG_Event>();
    }

    public virtual void Init(RCG_Event _newData)
    {

        EventName = _newData.EventName;
        TimesFired = _newData.TimesFired;
        MaxFires = _newData.MaxFires;
        name = EventName;
    }

    public virtual bool CanCallEvent()
    {
        return TimesFired < MaxFires;
    }

    public virtual void CallEvent()
    {
        if (TimesFired >= MaxFires)
            return;

        TimesFired += 1;
    }

    /// <summary>
    /// Base version copies nothing; RCG_Event_Quest overrides it to take the cached quest.
    /// </summary>
    public virtual void UpdateValues(RCG_Event _newData)
    {

    }
}
