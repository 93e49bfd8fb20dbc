/*
 * Destroys its own GameObject on Awake, so no instance remains.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class XboxOneUserManager : Singleton<XboxOneUserManager>
{
    private void Awake()
    {
        Destroy(gameObject);
    }
}
