/*
 * Destroys its own GameObject on Awake, so no instance remains.
 */
using UnityEngine;

public class XboxOneRichPresence : Singleton<XboxOneRichPresence>
{
    private void Awake()
    {
        Destroy(gameObject);
    }
}
