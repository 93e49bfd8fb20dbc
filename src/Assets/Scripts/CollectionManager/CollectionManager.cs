using UnityEngine;
using VALLARIA;

public class CollectionManager : Singleton<CollectionManager>
{
    /// <summary>
    /// Get how many times an event has fired
    /// </summary>
    /// <param name="rcg_event"></param>
    /// <returns></returns>
    public static int GetEventTimesFired(RCG_Event rcg_event)
    {
        return EventManager.instance.GetEventTimesFired(rcg_event);
    }

    /// <summary>
    /// Check if an event has completed
    /// </summary>
    /// <param name="rcg_event"></param>
    /// <returns></returns>
    public static bool CollectionComplete(RCG_Event rcg_event)
    {
        return EventManager.instance.GetEventTimesFired(rcg_event) >= rcg_event.MaxFires;
    }
}
