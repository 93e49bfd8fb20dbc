/*
 * Keeps a serialized list of per-scene map entries and refreshes each entry's visited flag,
 * current-scene flag and icon visibility from the player's seen scenes and fired events. On enable
 * it becomes the static instance, persists across scene loads, refreshes once and subscribes to
 * scene loads. Each loaded scene whose name lacks "GameplayUI" is recorded as seen and becomes the
 * current scene, then a full refresh runs and raises OnMapUpdated. Icon visibility is a two-stage
 * test: show requirements must pass first, then hide requirements can veto.
 */
using UnityEngine;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine.SceneManagement;
using System;

public class MapDataManager : MonoBehaviour, IAssetable
{
    public static MapDataManager Instance;
    [SerializeField]
    private List<MapData> _mapData = new List<MapData>();
    public List<MapData> MapData
    {
        get
        {
            return _mapData;
        }
    }
    private string _currentSceneName = null;
    public string CurrentSceneName
    {
        get
        {
            // Reading this property fills and caches _currentSceneName from the active scene,
            // which lets later refreshes run before any sceneLoaded callback has arrived.
            return string.IsNullOrEmpty(_currentSceneName) ? GetCurrentScene() : _currentSceneName;
        }
    }

    [SerializeField]
    private bool _iNeedToLoadSceneNames;
    [SerializeField]
    [ShowIf("_iNeedToLoadSceneNames")]
    private SceneLoader _loader;

    public Action OnMapUpdated;

    [Button("Debug Clear")]
    protected void ClearOldData()
    {
        for (int i = 0; i < _mapData.Count; ++i)
        {
            _mapData[i].BeenHere = false;
            _mapData[i].CurrentlyHere = false;
        }
    }

    /// <summary>
    /// Only BeenHere is restored, by exact case-sensitive name match against every given scene;
    /// CurrentlyHere stays false until the next refresh.
    /// </summary>
    public void ResetMapData(string[] _seenScenes)
    {
        ClearOldData();
        for (int i = 0; i < _mapData.Count; ++i)
        {
            for (int j = 0; j < _seenScenes.Length; ++j)
            {
                if (_mapData[i].SceneName == _seenScenes[j])
                {
                    _mapData[i].BeenHere = true;
                }
            }
        }
    }

    /// <summary>
    /// Returns the first exact, case-sensitive match or null; a null name throws, because Equals is
    /// called on it.
    /// </summary>
    public MapData GetMapData(string _sceneName)
    {
        for (int i = 0; i < _mapData.Count; ++i)
        {
            if (_sceneName.Equals(_mapData[i].SceneName))
            {
                return _mapData[i];
            }
        }
        return null;
    }

    public void UpdateMap()
    {
        for (int i = 0; i < _mapData.Count; ++i)
        {
            UpdateMapData(i);
        }
        // if you need to do special things, let people who know about it (other scripts) do something.
        if (OnMapUpdated != null)
            OnMapUpdated();
    }

    private string GetCurrentScene()
    {
        _currentSceneName = SceneManager.GetActiveScene().name;
        return _currentSceneName;
    }

    /// <summary>
    /// An empty array returns true, since no event can fail the check.
    /// </summary>
    private bool CheckRequiresAllPassed(RCG_Event[] _events)
    {
        bool _passes = true;
        for (int i = 0; i < _events.Length; ++i)
        {
            if (!EventManager.instance.GetEventCalled(_events[i]))
            {
                _passes = false;
                break;
            }
        }

        return _passes;
    }

    /// <summary>
    /// An empty array returns false, since no event can pass the check.
    /// </summary>
    private bool CheckAnyPassed(RCG_Event[] _events)
    {
        bool _passes = false;
        for (int i = 0; i < _events.Length; ++i)
        {
            if (EventManager.instance.GetEventCalled(_events[i]))
            {
                _passes = true;
                break;
            }
        }
        return _passes;
    }

    private void UpdateMapData(int i)
    {
        var _index = _mapData[i];
        // Entries are left untouched until a current scene name is known, so the refresh in
        // OnEnable does nothing unless that name was already set.
        if (_index == null || _currentSceneName == null)
        {
            return;
        }
        _index.BeenHere = PlayerGlobalInventory.instance.HaveYouSeenScene(_index.SceneName);
        // Compared case-insensitively, unlike the exact matching in GetMapData.
        _index.CurrentlyHere = _index.SceneName.ToLower().Equals(_currentSceneName.ToLower());
        // need to update the icons as well
        for (int j = 0; j < _index.Icons.Length; ++j)
        {
            var _icon = _index.Icons[j];
            // for each icon grab the icons based on our requirements
            // Preconstruct our _show value
            bool _show = false;
            // Reset first so the flag reflects only this pass.
            _icon.ShowRequirementsMet = false;
            if ((_icon.ShowIconRequirements != null && _icon.ShowIconRequirements.Length > 0))
            {
                if (_icon.ShowRequiresAll)
                {
                    // check if all was passed on the event
                    _show = CheckRequiresAllPassed(_icon.ShowIconRequirements);
                }
                else
                {
                    _show = CheckAnyPassed(_icon.ShowIconRequirements);
                }
            }
            else
            {
                // if nothing is passed, it must just show then
                _show = true;
            }

            // The hide check runs only on icons that passed their show check. With empty hide
            // requirements, HideRequiresAll true gives !true, so the icon is hidden, while false
            // gives !false, so it stays shown.
            if (_show)
            {
                _icon.ShowRequirementsMet = true;
                if (_icon.HideRequiresAll)
                {
                    _show = !CheckRequiresAllPassed(_icon.HideIconRequirements);
                }
                else
                {
                    _show = !CheckAnyPassed(_icon.HideIconRequirements);
                }
            }
            _mapData[i].Icons[j].ShowingIcon = _show;
        }
    }

    /// <summary>
    /// Refreshes only the first matching entry and does not raise OnMapUpdated.
    /// </summary>
    private void UpdateSpecificScene(string _sceneName)
    {
        for (int i = 0; i < _mapData.Count; ++i)
        {
            if (_sceneName.Equals(_mapData[i].SceneName))
            {
                UpdateMapData(i);
                break;
            }
        }
    }

    [Button("Grab them scene names then buddy")]
    private void GrabSceneNames()
    {
        // The list is cleared before the loader check, so with no loader assigned it ends up
        // empty.
        _mapData.Clear();
        if(_loader == null)
        {
            return;
        }
        var _scenes = SceneLoader.instance.Scenes;
        for(int i = 0; i < _scenes.Count; ++i)
        {
            MapData _data = new MapData();
            _data.SceneName = _scenes[i].SceneName;
            _mapData.Add(_data);
        }
    }

    /// <summary>
    /// Scenes whose names contain "GameplayUI" are skipped, so loading one never replaces the
    /// current scene or marks it seen.
    /// </summary>
    private void OnSceneLoaded(Scene _scene, LoadSceneMode _mode)
    {
        //add it to the map if we havent seen it yet
        if (_scene.name.Contains("GameplayUI"))
        {
            return;
        }
        if (!PlayerGlobalInventory.instance.HaveYouSeenScene(_scene.name))
        {
            PlayerGlobalInventory.instance.AddSeenScene(_scene.name);
        }
        _currentSceneName = _scene.name;
        UpdateMap();
    
    }

    private void OnEnable()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        UpdateMap();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        // Unsubscribes so a disabled instance no longer reacts to scene loads.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
