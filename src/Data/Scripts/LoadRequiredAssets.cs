/*
 * Makes sure a set of persistent prefabs exists once per run. It reads a RequiredAssets asset,
 * either passed in or taken from a RequiredAssets prefab under Resources. It then instantiates the
 * Rewired input manager, audio, music, localizer and global settings when none is found. For each
 * listed asset it reuses a same-named IAssetable already present or instantiates the prefab. The
 * resulting objects go into one list, which HasLoaded and GetLoadedComponent read and which
 * OnAllAssetsLoaded receives when loading ends.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public static class LoadRequiredAssets
{
    /// <summary>
    /// Set only after a RequiredAssets source is found, so later calls return early and the assets
    /// are not loaded twice.
    /// </summary>
    private static bool _initialized = false;
    public delegate void OnAllAssetsLoadedEvent(GameObject[] _assets);
    public static event OnAllAssetsLoadedEvent OnAllAssetsLoaded;
    private static RequiredAssets _requiredAssets;
    private static List<GameObject> _spawnedAssets;
    private static System.Action _pendingAction;

    public static bool HasLoaded()
    {
        // The list is created just before LoadAssets runs synchronously in the same call, so a
        // non-null list means loading has run.
        return _spawnedAssets != null;
    }
    
    /// <summary>
    /// Unity calls this automatically at startup; with no asset passed in, the Resources prefab is
    /// used as the source.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    public static void OnRuntimeMethodLoad()
    {
        OnRuntimeMethodLoad_Caller(null);
    }

    public static void OnRuntimeMethodLoad_Caller(RequiredAssets inEquiredAssets)
    {
        Debug.Log("LoadRequiredAssets.OnRuntimeMethodLoad()");
        if (_initialized)
            return;
        
        // If neither source yields a RequiredAssets, _initialized stays false, so a later call
        // such as LoadRequiredAssetsGameObject.Awake can still succeed.
        _requiredAssets = inEquiredAssets;
        if (_requiredAssets == null)
        {
            GameObject requiredAssetsGO = Resources.Load<GameObject>("RequiredAssets");
            if (requiredAssetsGO == null)
                return;

            LoadRequiredAssetsGameObject required = requiredAssetsGO.GetComponent<LoadRequiredAssetsGameObject>();
            if (required == null)
                return;

            _requiredAssets = required._RequriedAsset;
        }


        if (_initialized)
            return;
        
        if (_requiredAssets == null)
            return;

        _initialized = true;
        _spawnedAssets = new List<GameObject>();
        LoadAssets();
    }

    public static T GetLoadedComponent<T>()
    {
        // Returns the first listed object carrying T, in list order; call only once HasLoaded is
        // true, since the list is null before that.
        for (int i = 0; i < _spawnedAssets.Count; i++)
        {
            if (_spawnedAssets[i] != null && ( _spawnedAssets[i].GetComponent<T>()) != null)
            {
                return _spawnedAssets[i].GetComponent<T>();
            }
        }
        return default(T);
    }

    private static void LoadAssets()
    {
        LoadRewired();
        LoadRCGAudio();
        LoadMusicManager();
        LoadLocalizer();
        LoadGlobalSettings();
        // Collects IAssetable objects already present; Distinct drops duplicates so each is
        // checked once in the name lookups below.
        IList<IAssetable> loadedAssets = InterfaceHelper.FindObjects<IAssetable>(false);
        loadedAssets = loadedAssets.Distinct().ToList();

        for (int i = 0; i < _requiredAssets.Assets.Length; i++)
        {
            // Matching is by object name only. A null entry takes the else branch, where GetAsset
            // returns null, so one element per Assets entry is appended after any core objects
            // spawned above.
            if (_requiredAssets.Assets[i] != null && !AssetsContainsPrefab(loadedAssets.ToArray(), _requiredAssets.Assets[i]))
            {
                _spawnedAssets.Add(GameObject.Instantiate(_requiredAssets.Assets[i]));
            }
            else
            {
                _spawnedAssets.Add(GetAsset(loadedAssets, _requiredAssets.Assets[i]));
            }
        }

        // Removes LoadAssets from the save manager's post-load event, so it does not run again on
        // a later post-load if it was subscribed there.
        if (SaveManager_Main.PostLoad != null)
        {
            SaveManager_Main.PostLoad -= LoadAssets;
        }

        Debug.Log("LoadRequiredAssets.LoadAssets() Finished");

        if (OnAllAssetsLoaded != null)
        {
            OnAllAssetsLoaded(_spawnedAssets.ToArray());
        }
    }
    private static bool AssetsContainsPrefab(IAssetable[] _assets, GameObject _go)
    {
        for (int i = 0; i < _assets.Length; i++)
        {
            // Casts each found IAssetable to MonoBehaviour and compares names, so any scene object
            // with the prefab's name counts as already present.
            if (((MonoBehaviour)_assets[i]).name.Equals(_go.name))
            {
                return true;
            }
        }
        return false;
    }
    private static GameObject GetAsset(IList<IAssetable> _assets, GameObject _check)
    {
        if (_check == null)
            return null;

        for (int i = 0; i < _assets.Count; i++)
        {
            if (((MonoBehaviour)_assets[i]).name.Equals(_check.name))
            {
                return ((MonoBehaviour)_assets[i]).gameObject;
            }
        }
        return null;
    }

    private static void LoadRewired()
    {
        // Each core loader adds an instance only when none of that type is found and the prefab
        // slot is set; an existing instance is not added to the list.
        Rewired.InputManager loadedRes = GameObject.FindObjectOfType<Rewired.InputManager>();
        if (loadedRes == null && _requiredAssets.RewiredInput != null)
        {
            _spawnedAssets.Add(GameObject.Instantiate(_requiredAssets.RewiredInput));
        }
    }
    private static void LoadRCGAudio()
    {
        RCGAudio loadedRes = GameObject.FindObjectOfType<RCGAudio>();
        if (loadedRes == null && _requiredAssets.RCGAudio != null)
        {
            _spawnedAssets.Add(GameObject.Instantiate(_requiredAssets.RCGAudio));
        }
    }
    private static void LoadMusicManager()
    {
        MusicManager loadedRes = GameObject.FindObjectOfType<MusicManager>();
        if (loadedRes == null && _requiredAssets.MusicManager != null)
        {
            _spawnedAssets.Add(GameObject.Instantiate(_requiredAssets.MusicManager));
        }
    }
    private static void LoadLocalizer()
    {
        Localizer loadedRes = GameObject.FindObjectOfType<Localizer>();
        if (loadedRes == null && _requiredAssets.Localization != null)
        {
            _spawnedAssets.Add(GameObject.Instantiate(_requiredAssets.Localization));
        }
    }
    private static void LoadGlobalSettings()
    {
        GlobalSettings loadedRes = GameObject.FindObjectOfType<GlobalSettings>();
        if (loadedRes == null && _requiredAssets.GlobalSettings != null)
        {
            _spawnedAssets.Add(GameObject.Instantiate(_requiredAssets.GlobalSettings));
        }
    }
}
