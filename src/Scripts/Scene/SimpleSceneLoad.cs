/*
 * Loads a scene behind a fade. LoadScene fades to black and subscribes to the transitioner's
 * fade-out event. The handler starts an asynchronous load held before activation, and a coroutine
 * waits for it, then activates the new scene and fades back to clear.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class SimpleSceneLoad : MonoBehaviour
{
    [SerializeField] private UI_SceneTransitioner _transitioner;
    private AsyncOperation _op;
    private string _nextScene;

    public void LoadScene(string _sceneName)
    {
        _nextScene = _sceneName;
        _transitioner.FadeToColor(Color.black, -1f, false);
        _transitioner.OnFadeOutComplete += OnFadeOutComplete;
        _transitioner.IncludeDisplayText();
    }

    public void OnFadeOutComplete()
    {
        _op = SceneManager.LoadSceneAsync(_nextScene);
        // Holding activation makes progress stop at 0.9, which is the value the coroutine polls
        // for.
        _op.allowSceneActivation = false;
        StartCoroutine(CoWaitForLoad());
    }

    IEnumerator CoWaitForLoad()
    {
        while (_op.progress < 0.9f)
        {
            yield return null;
        }

        SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene().buildIndex);
        _op.allowSceneActivation = true;
        _transitioner.FadeToColor(Color.clear, -1f, false);
        _transitioner.OnFadeOutComplete -= OnFadeOutComplete;
    }
}
