using UnityEngine;

public class CreditsScreenResetCreditsDoor : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        if (Singleton<SceneLoader>.instance != null)
        {
            SceneLoader.RCGScene creditScene = Singleton<SceneLoader>.instance.GetCreditScene();
            if (creditScene != null)
            {
                // Clears the credits scene's intro cinematic, so later loads of that scene start
                // without it.
                creditScene.CinematicName = string.Empty;
                creditScene.HasIntroCinematic = false;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
