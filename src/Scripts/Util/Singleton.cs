/*
 * Generic base that gives each MonoBehaviour subclass a lazily found static instance: the getter
 * caches the first object of that type in the scene, or creates a new GameObject carrying one when
 * none exists.
 */
using UnityEngine;

public class Singleton<TYPE> : MonoBehaviour where TYPE : MonoBehaviour
{
    private static TYPE s_instance;

    public static TYPE instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = (TYPE)FindObjectOfType(typeof(TYPE)); // We need to cast the return as this is a generic Type.
            }

            if (s_instance == null)
            {
                Debug.LogError("Instance didn't exist! Creating one now!");
                s_instance = new GameObject("Singleton:" + typeof(TYPE).ToString(), typeof(TYPE)).GetComponent<TYPE>();
                Debug.LogError("Singleton Created: " + s_instance.name);
            }

            return s_instance;
        }
    }

    protected static void DestroyInstance()
    {
        // Only clears the cached reference, so the next access to instance searches the scene
        // again.
        s_instance = null;
    }

    public static bool HasInstance()
    {
        return (s_instance != null);
    }
}
