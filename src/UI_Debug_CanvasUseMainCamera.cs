/*
 * Keeps a canvas pointed at the current main camera, assigning it in Start and again after every
 * scene load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UI_Debug_CanvasUseMainCamera : MonoBehaviour 
{
    #region Singleton

    public static UI_Debug_CanvasUseMainCamera Instance;

    #endregion

    //====================================================================================================

    private Canvas _canvas;

    private void OnSceneLoaded(Scene _scene, LoadSceneMode _mode)
    {
        // _canvas is only fetched in Start, so a scene load that comes earlier is ignored.
        if (_canvas != null)
        {
            _canvas.worldCamera = Camera.main;
        }
    }

    //====================================================================================================

    private void OnEnable()
    {
        // Instance is assigned on every enable and is never cleared here.
        Instance = this;
    }

    private void Start()
    {
        _canvas = GetComponent<Canvas>();
        _canvas.worldCamera = Camera.main;

        // The handler is added once, in Start, so camera reassignment begins only after this
        // object has started.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }
}
