using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using DG.Tweening;

public class UI_MainMenu_CheckScene : MonoBehaviour
{
    public static bool AlreadyBeenHere = false;

    // Use this for initialization
    void OnEnable()
    {
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
    }

    void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        if (arg0.name.ToLower().Equals("mainmenu"))
        {
            if (AlreadyBeenHere == true)
            {
                StartCoroutine(CoDelayedSkip());
            }
            AlreadyBeenHere = true;
        }
    }

    IEnumerator CoDelayedSkip()
    {
        yield return new WaitForSeconds(0.075f);
        while (GameObject.Find("Screen_Intro") == null)
        {
            yield return new WaitForSeconds(0.075f);
        }

        GameObject.Find("Screen_Intro").GetComponent<UI_ScreenIntro>().TransitionToNextScreen(true);
    }
}
