/*
 * Destroys its own GameObject on Awake, so no instance remains.
 */
using UnityEngine;

public class XboxOneDataPlatform : Singleton<XboxOneDataPlatform>
{
    private void Awake()
    {
        Destroy(gameObject);
    }
}
