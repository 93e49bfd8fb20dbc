/*
 * A persistent gameplay canvas. On Start it spawns the configured UI prefabs under itself one at a
 * time with a delay between them, then reorders its children by _childSortOrder. After scene
 * loads, and once when MainMenu first becomes active, it hides the objects named in
 * _disableOnMainMenu on MainMenu and reactivates them in other scenes. Objects found while hiding
 * are remembered in disableOnMainMenuObjects, because GameObject.Find cannot locate inactive
 * objects later.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UI_GameplayCanvas : MonoBehaviour
{
    #region Singleton

    /// <summary>
    /// Holds the canvas GameObject itself, set in Start.
    /// </summary>
    public static GameObject Instance;

    public static void Cleanup()
    {
    }

    #endregion
    
    /// <summary>
    /// A spawned instance is renamed to PrefabName; a null Parent places it under this canvas.
    /// </summary>
    [System.Serializable]
    private class TransformPrefab
    {
        public string PrefabName;

        public GameObject Prefab;

        public Transform Parent;
    }
    
    //====================================================================================================

    [SerializeField]
    [ReorderableList]
    private TransformPrefab[] _prefabsToSpawn;

    [SerializeField]
    private float _timeBetweenPrefabs;

    [SerializeField]
    [ReorderableList]
    private string[] _childSortOrder;

    [SerializeField]
    private string[] _disableOnMainMenu;

    //==========================


    private bool _spawningPrefabs;

    /// <summary>
    /// Filled while hiding on MainMenu. Element 0 is later read for a UI_HUDManager.
    /// </summary>
    private List<GameObject> disableOnMainMenuObjects = new List<GameObject>();

    //====================================================================================================

    private void OnEnable()
    {
        // Subscribed in OnEnable and removed in OnDisable, so the handler only runs while this
        // object is enabled.
        Singleton<SceneLoader>.instance.OnLoadingSceneFinished += OnSceneLoaded;
    }

    private void OnDisable()
    {
        Singleton<SceneLoader>.instance.OnLoadingSceneFinished -= OnSceneLoaded;
    }

    //====================================================================================================


    private IEnumerator CoSpawnPrefabs()
    {
        yield return new WaitForSeconds(0.25f);

        _spawningPrefabs = true;

        for (int i = 0; i < _prefabsToSpawn.Length; i++)
        {
            GameObject go = Instantiate(_prefabsToSpawn[i].Prefab);
            print("Spawning: " + go.name);
            go.SetActive(true);

            go.name = _prefabsToSpawn[i].PrefabName;

            // Parent is applied after instantiation, so scale and position are reset afterward in
            // parent space.
            go.transform.SetParent(_prefabsToSpawn[i].Parent == null ? transform : _prefabsToSpawn[i].Parent);

            go.transform.localScale = Vector3.one;

            go.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            // Reuses the anchored position as local position with z forced to 0.
            Vector3 _pos = go.GetComponent<RectTransform>().anchoredPosition;
            _pos.z = 0f;


            go.transform.localPosition = _pos;
            
            // Any name containing "chain", in any letter case, is moved before all its siblings.
            if (go.name.ToLower().Contains("chain")) go.transform.SetAsFirstSibling();

            // A spawned object whose name matches an active object in this list is deactivated,
            // but only when the SceneLoader's active scene has a name and is not a front-end
            // scene.
            for (int j = 0; j < _disableOnMainMenu.Length; j++)
            {
                if (GameObject.Find(_disableOnMainMenu[j]) != null && GameObject.Find(_disableOnMainMenu[j]).name == go.name
                    && !string.IsNullOrEmpty(Singleton<SceneLoader>.instance.ActiveScene.SceneName) && !Singleton<SceneLoader>.instance.ActiveScene.IsFrontEnd)
                {
                    GameObject.Find(_disableOnMainMenu[j]).SetActive(false);
                }
            }

            yield return new WaitForSeconds(_timeBetweenPrefabs);
        }

        //Sort the children
        List<Transform> children = new List<Transform>();

        // Children are snapshotted first, because SetSiblingIndex reorders the live child list.
        for (int i = 0; i < transform.childCount; i++)
        {
            children.Add(transform.GetChild(i));
        }

        // Each listed name is placed at sibling index i, and later moves never disturb earlier
        // slots. For example, for order [A,B] and children [C,B,A], A goes to 0 giving [A,C,B],
        // then B goes to 1 giving [A,B,C].
        for (int i = 0; i < _childSortOrder.Length; i++)
        {
            foreach (Transform child in children)
            {
                if (child.name == _childSortOrder[i])
                {
                    child.SetSiblingIndex(i);
                    break;
                }
            }
        }

        _spawningPrefabs = false;
    }

    /// <summary>
    /// Keeps waiting until the active scene is named "MainMenu".
    /// </summary>
    public class WaitForMainMenu : CustomYieldInstruction
    {
        public override bool keepWaiting
        {
            get
            {
                return SceneManager.GetActiveScene().name != "MainMenu";
            }
        }
    }

    /// <summary>
    /// Runs the hide pass once, the first time MainMenu is active, independent of the SceneLoader
    /// event.
    /// </summary>
    private IEnumerator CoCheckForMainMenu()
    {
        yield return new WaitForMainMenu();

        OnSceneLoaded();
    }

    private void Start()
    {
        Instance = gameObject;
        DontDestroyOnLoad(this.gameObject);

        StartCoroutine(CoSpawnPrefabs());

        StartCoroutine(CoCheckForMainMenu());
    }

    private void OnSceneLoaded()
    {
        StartCoroutine(CoDisableMainMenuItems());
    }

    private IEnumerator CoDisableMainMenuItems()
    {
        // Waits 0.05 seconds before reading the active scene.
        yield return new WaitForSeconds(0.05f);

        Scene _scene = SceneManager.GetActiveScene();

        print(_scene.name);

        bool _shouldDisable = _scene.name == "MainMenu";

        // On "LoadFromSave", neither hiding nor reactivating happens.
        if (_scene.name == "LoadFromSave") { yield break; }

        if (_shouldDisable)
        {
            // Retries every 0.25 real seconds until no listed object is found active, since
            // objects may appear late. A name containing "Level" adds a 0.5 second wait before
            // each search for it.
            while (!AllDisableOnMainMenuOff())
            {
                for (int i = 0; i < _disableOnMainMenu.Length; i++)
                {
                    if (_disableOnMainMenu[i].Contains("Level")) { yield return new WaitForSeconds(0.5f); }

                    if (GameObject.Find(_disableOnMainMenu[i]) != null)
                    {
                        if (!disableOnMainMenuObjects.Contains(GameObject.Find(_disableOnMainMenu[i])))
                        {
                            disableOnMainMenuObjects.Add(GameObject.Find(_disableOnMainMenu[i]));
                        }

                        GameObject.Find(_disableOnMainMenu[i]).SetActive(!_shouldDisable);

                        if (!_shouldDisable && i == 0)
                        {
                            disableOnMainMenuObjects[0].GetComponent<UI_HUDManager>().RelocalizeHUDS();
                        }
                    }
                }

                yield return new WaitForSecondsRealtime(0.25f);
            }
        }
        else
        {
            // Outside MainMenu, every remembered object is reactivated, and the first one's HUDs
            // are relocalized.
            for (int i = 0; i < disableOnMainMenuObjects.Count; i++)
            {
                disableOnMainMenuObjects[i].SetActive(true);

                if (i == 0)
                {
                    disableOnMainMenuObjects[i].GetComponent<UI_HUDManager>().RelocalizeHUDS();
                }
            }
        }
    }

    /// <summary>
    /// Returns true when none of the named objects is found active, including when the list is
    /// empty.
    /// </summary>
    private bool AllDisableOnMainMenuOff()
    {
        bool _bool = true;

        for (int i = 0; i < _disableOnMainMenu.Length; i++)
        {
            if (GameObject.Find(_disableOnMainMenu[i]) != null && GameObject.Find(_disableOnMainMenu[i]).activeSelf)
            {
                _bool = false;
            }
        }

        return _bool;
    }

    /// <summary>
    /// Runs in the editor when gizmos draw, copying each prefab's asset name into PrefabName, which
    /// then names the spawned instance.
    /// </summary>
    private void OnDrawGizmos()
    {
        for (int i = 0; i < _prefabsToSpawn.Length; i++)
        {
            _prefabsToSpawn[i].PrefabName = _prefabsToSpawn[i].Prefab.name;
        }
    }
}
