/*
 * Destroys its own GameObject on Awake, so no instance remains.
 */
using UnityEngine;

public class XboxOnePLMManager : Singleton<XboxOnePLMManager>
{
    private void Awake()
    {
        Destroy(gameObject);
    }
}
