/*
 * Keeps this object's Canvas pointed at the current main camera. It assigns the camera on enable
 * and again after every scene load, and unsubscribes on disable.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UI_CanvasUseMainCamera : Singleton<UI_CanvasUseMainCamera> 
{
    private Canvas _canvas;

    private void OnSceneLoaded(Scene _scene, LoadSceneMode _mode)
    {
        if (_canvas != null)
        {
            _canvas.worldCamera = Camera.main;
        }
    }

    private void OnEnable()
    {
        _canvas = GetComponent<Canvas>();
        _canvas.worldCamera = Camera.main;

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
