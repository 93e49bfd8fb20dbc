/*
 * Shows the active scene's name, the sprite name on the object named "GameplayBackground" and the
 * count of Door components in three text fields on a canvas kept across scene loads. The text
 * refreshes at Start and after every scene load, through a coroutine that waits a quarter second
 * first. The canvas starts hidden, and Toggle flips it.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneInfoDisplay : Singleton<SceneInfoDisplay>, IAssetable {
    [SerializeField] private TextMeshProUGUI _sceneNameText;
    [SerializeField] private TextMeshProUGUI _imageNameText;
    [SerializeField] private TextMeshProUGUI _doorCountText;

    private Canvas _canvas;

    private void Awake() {
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
        _canvas = GetComponent<Canvas>();
    }

    private void Start() {
        UpdateSceneInfo();
        // Hiding the canvas doesn't stop the coroutine, so the text stays current while hidden.
        _canvas.enabled = false;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode) {
        UpdateSceneInfo();
    }

    private void UpdateSceneInfo() {
        StartCoroutine(_UpdateSceneInfo());
    }

    private IEnumerator _UpdateSceneInfo() {
        yield return new WaitForSeconds(0.25f);
        _sceneNameText.text = "Scene Name: " + SceneManager.GetActiveScene().name;
        _imageNameText.text = "Image Name: " + ImageName();

        var doorCount = CountDoors();
        _doorCountText.text = "Door Count: " + doorCount;
    }

    private string ImageName() {
        // GameObject.Find sees only active objects.
        var gameObject = GameObject.Find("GameplayBackground");
        if (gameObject == null) {
            return "N/A";
        }

        var spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        return spriteRenderer != null && spriteRenderer.sprite != null ? spriteRenderer.sprite.name : "N/A";
    }

    private int CountDoors() {
        var doors = FindObjectsOfType<Door>();
        return doors.Length;
    }

    public void Toggle() {
        _canvas.enabled = !_canvas.enabled;
    }
}
