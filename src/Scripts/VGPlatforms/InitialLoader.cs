/*
 * On its first Start, it loads the MainMenu scene in place of the current one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitialLoader : Singleton<InitialLoader>
{
    private void Start()
    {
        SceneManager.LoadScene("MainMenu");
    }
}
