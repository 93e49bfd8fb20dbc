using System.Collections.Generic;
using UnityEngine;

public static class InterfaceHelper
{
    // Every MonoBehaviour in the loaded scenes (DontDestroyOnLoad ones too) that implements T.
    public static IList<T> FindObjects<T>(bool includeInactive = false)
    {
        List<T> found = new List<T>();
        MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>(includeInactive);

        for (int i = 0; i < behaviours.Length; i++)
        {
            if (behaviours[i] is T)
            {
                found.Add((T)(object)behaviours[i]);
            }
        }

        return found;
    }
}
