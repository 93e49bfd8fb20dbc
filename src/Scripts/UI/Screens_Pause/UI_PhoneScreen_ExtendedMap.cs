/*
 * Draws the phone's extended map: groups of room widgets for each world, the world tabs and the
 * current-location text. UpdateMap asks the MapDataManager to refresh, then paints each room whose
 * name matches a map-data scene name. Seen scenes show as explored, and the occupied room marks
 * its scene as seen and sets the location text. Exclamation and question marks are forced off
 * whenever static indicators are hidden. ShowMapIndicators plays a timed sequence that pins an
 * indicator on each listed room, waits for the A or B button to be released, tells the caller,
 * then removes the indicators and resumes the music. While the map is enabled, it also redraws
 * whenever a player dies.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;
using TMPro;

public class UI_PhoneScreen_ExtendedMap : MonoBehaviour
{
    [System.Serializable]
    public class World
    {
        /// <summary>
        /// ToggleWorlds and CoShowIndicators match this prefix against scene names as a
        /// case-insensitive substring.
        /// </summary>
        public string WorldPrefix;
        public Transform RoomsParent;
        /// <summary>
        /// Each RoomName must equal a map-data scene name. OnMapUpdated compares them
        /// case-insensitively, but CoShowIndicators compares them exactly.
        /// </summary>
        public List<MapLevelRoom> Rooms = new List<MapLevelRoom>();
    }

    [System.Serializable]
    public class MapLevelRoom
    {
        public string RoomName;
        public UI_ExtendedMap_Room Room;
    }

    public GameObject _debugMapDataManager;
    public MapDataManager _mapDataManager;
    public World[] _worlds;
    public UI_ExtendedMap_WorldTab[] _worldTabs;

    [SerializeField]
    TextMeshProUGUI _locationText;
    [SerializeField]
    ButtonPromptOnStart _exitMapText;

    [SerializeField]
    GameObject _mapIndicator;
    [SerializeField]
    [EventRef]
    string _mapIndicatorSFX;
    /// <summary>
    /// True only while the indicator sequence is waiting for A or B to be released.
    /// </summary>
    private bool _waitingForInput = false;

    /// <summary>
    /// All three are real seconds: the pause after the world is shown, the pause after each
    /// indicator, and the pause before input is awaited.
    /// </summary>
    [SerializeField]
    private float _initialMapIndicatorTime = 0.45f,
                  _showMapIndicatorTime = 0.3f,
                  _hideMapIndicatorTime = 0.5f;

    /// <summary>
    /// While this is false, OnMapUpdated hides every exclamation and question mark whatever the
    /// icon state. CoShowIndicators keeps it false for as long as it runs.
    /// </summary>
    private bool _showStaticExclamationPoints = true;

    public void HideStaticMapIndicators()
    {
        _showStaticExclamationPoints = false;
        UpdateMap();
    }
    public void ShowMapIndicators(UI_PhoneScreen_MapV2 _callMeWhenClosed)
    {
        StartCoroutine(CoShowIndicators(_callMeWhenClosed));
    }

    /// <summary>
    /// Only the first listed scene decides which world is shown and searched. Each room of that
    /// world is compared with every listed scene, and each exact match spawns a centred indicator,
    /// plays the sound and pauses before the search goes on.
    /// </summary>
    private IEnumerator CoShowIndicators(UI_PhoneScreen_MapV2 _callMeWhenClosed)
    {
        _showStaticExclamationPoints = false;
        ToggleWorlds(UI_MapIndicator.Instance.MapScenesToIndicate[0]);
        UpdateMap();
        yield return new WaitForSecondsRealtime(_initialMapIndicatorTime);

        int worlIdx = 0;
        bool forceBreak = false;

        List<GameObject> spawnedIndicators = new List<GameObject>();
        foreach (var worl in _worlds)
        {
            // The counter goes up once per world, so only worlds 0 to 5 are searched.
            if (worlIdx > 5)
            {
                break;
            }
            if (UI_MapIndicator.Instance.MapScenesToIndicate[0].ToLower().Contains(worl.WorldPrefix.ToLower()))
            {
                foreach (var MLR in worl.Rooms)
                {
                    for (int i = 0; i < UI_MapIndicator.Instance.MapScenesToIndicate.Count; i++)
                    {
                        string boops = UI_MapIndicator.Instance.MapScenesToIndicate[i];
                        if (MLR.RoomName.Equals(boops))
                        {
                            GameObject go = Instantiate(_mapIndicator, Vector3.zero, Quaternion.identity, MLR.Room.transform);
                            (go.transform as RectTransform).anchoredPosition = Vector3.zero;
                            spawnedIndicators.Add(go);
                            RCGAudio.instance.PlayOneShot(_mapIndicatorSFX, Vector3.zero);
                            yield return new WaitForSecondsRealtime(_showMapIndicatorTime);
                        }

                        if (i >= UI_MapIndicator.Instance.MapScenesToIndicate.Count)
                        {
                            forceBreak = true;
                            break;
                        }
                    }
                    if (forceBreak)
                    {
                        break;
                    }
                }
            }
            if (forceBreak)
            {
                break;
            }
            worlIdx++;
        }

        yield return new WaitForSecondsRealtime(_hideMapIndicatorTime);

        _waitingForInput = true;
        float autoCloseTime = 0f;
        // Checked every 0.015 real seconds; releasing either A or B ends the wait.
        while (_waitingForInput)
        {
            yield return new WaitForSecondsRealtime(0.015f);
            autoCloseTime += 0.015f;

            if (Singleton<GlobalInput>.instance.ButtonUp(GlobalInput.Buttons.A))
            {
                print("CLOSED VIA A");
                _waitingForInput = false;
            }

            if (Singleton<GlobalInput>.instance.ButtonUp(GlobalInput.Buttons.B))
            {
                print("CLOSED VIA B");
                _waitingForInput = false;
            }
        }

        // The caller is told first, then static marks are allowed again, and the spawned
        // indicators are destroyed.
        _callMeWhenClosed.CloseMapIndicators();
        _showStaticExclamationPoints = true;

        for (int i = 0; i < spawnedIndicators.Count; i++)
        {
            Destroy(spawnedIndicators[i]);
        }
        // The music resumes one real second after the indicators close.
        yield return new WaitForSecondsRealtime(1f);
        MusicManager.instance.OnUnpause();
    }

    public void OnTriggerToggleMap(int _map)
    {
        ToggleWorlds(_worlds[_map].WorldPrefix);
    }

    public void ToggleTabExplored(int _idx, bool _explored)
    {
        _worldTabs[_idx].SetDiscovered(_explored);
    }

    /// <summary>
    /// An empty scene falls back to the current scene. Worlds 0 to 5 and every tab follow the given
    /// scene, while worlds from index 6 on always follow the current scene. For example, with the
    /// scene "ABC_Room", a world with the prefix "abc" is shown. This needs at least six worlds,
    /// and no more tabs than worlds.
    /// </summary>
    public void ToggleWorlds(string _scene = "")
    {
        if (string.IsNullOrEmpty(_scene))
        {
            _scene = _mapDataManager.CurrentSceneName;
        }

        for (int i = 0; i < 6; i++)
        {
            _worlds[i].RoomsParent.gameObject.SetActive(_scene.ToLower().Contains(_worlds[i].WorldPrefix.ToLower()));
        }

        for (int i = 6; i < _worlds.Length; i++)
        {
            _worlds[i].RoomsParent.gameObject.SetActive(_mapDataManager.CurrentSceneName.ToLower().Contains(_worlds[i].WorldPrefix.ToLower()));
        }

        for (int i = 0; i < _worldTabs.Length; i++)
        {
            _worldTabs[i].SetSelected(_scene.ToLower().Contains(_worlds[i].WorldPrefix.ToLower()));
        }
    }

    public void UpdateMap()
    {
        _mapDataManager.UpdateMap();
        OnMapUpdated();
    }

    /// <summary>
    /// For each room, this scans all map data for a scene with the same name, ignoring case. The
    /// occupied state is set after the explored or unexplored background, and that scene is added
    /// to the seen list so later redraws count it as explored.
    /// </summary>
    private void OnMapUpdated()
    {
        for (int i = 0; i < _worlds.Length; i++)
        {
            for (int j = 0; j < _worlds[i].Rooms.Count; j++)
            {
                MapLevelRoom level = _worlds[i].Rooms[j];
                for (int k = 0; k < _mapDataManager.MapData.Count; k++)
                {
                    MapData data = _mapDataManager.MapData[k];
                    if (level.RoomName.ToLower().Equals(data.SceneName.ToLower()))
                    {
                        
                        if (PlayerGlobalInventory.instance.HaveYouSeenScene(data.SceneName))
                        {
                            level.Room.SetBackgroundExplored();
                        } else
                        {
                            level.Room.SetBackgroundUnexplored();
                        }

                        if (data.CurrentlyHere)
                        {
                            level.Room.SetBackgroundOccupied();
                            PlayerGlobalInventory.instance.AddSeenScene(data.SceneName);

                            _locationText.text = Localizer.instance.GetTranslatedKey(data.SceneName.ToUpper(), FontType.KOMTITA, ref _locationText);
                            _exitMapText.Relocalize();

                        }

                        for (int l = 0; l < data.Icons.Length; l++)
                        {
                            if (data.Icons[l].Icon.name.ToLower().Contains("exclamation") && data.Icons[l].ShowRequirementsMet)
                            {
                                level.Room.ToggleExclamationMark(_showStaticExclamationPoints ? data.Icons[l].ShowingIcon : false);
                            }
                            if (data.Icons[l].Icon.name.ToLower().Contains("question") && data.Icons[l].ShowRequirementsMet)
                            {
                                level.Room.ToggleQuestionMark(_showStaticExclamationPoints ? data.Icons[l].ShowingIcon : false);
                            }
                        }
                    } else
                    {
                        continue;
                    }
                }
            }
        }
    }

    private IEnumerator CoWaitForMapData()
    {
        yield return new WaitForSeconds(1f);
        
    }

    /// <summary>
    /// Subscribes to player deaths so the map redraws; OnDisable removes the same handler.
    /// </summary>
    private void OnEnable()
    {
        PlayerManager.Instance.OnPlayerDied += UpdateMap;
        StartCoroutine(CoWaitForMapData());
    }

    private void OnDisable()
    {
        PlayerManager.Instance.OnPlayerDied -= UpdateMap;
    }

    #region Debug

    /// <summary>
    /// Removes rooms with no widget; j is stepped back after each RemoveAt so the element that
    /// shifts into place is still checked.
    /// </summary>
    [Button]
    private void DEBUG_RemoveNullMaps()
    {
        for (int i = 0; i < _worlds.Length; i++)
        {
            for (int j = 0; j < _worlds[i].Rooms.Count; j++)
            {
                if (_worlds[i].Rooms[j].Room == null)
                {
                    _worlds[i].Rooms.RemoveAt(j);
                    j--;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds each world's rooms from the debug manager's map data. Scenes with "Cutscene" in
    /// their name are skipped, and the prefix check here is case-sensitive. Each room is then
    /// linked to the first child of RoomsParent whose name contains the room name.
    /// </summary>
    [Button]
    private void DEBUG_GenerateLevelRooms()
    {
        _mapDataManager = _debugMapDataManager.GetComponent<MapDataManager>();
        for (int i = 0; i < _worlds.Length; i++)
        {

            _worlds[i].Rooms = new List<MapLevelRoom>();
            for (int j = 0; j < _mapDataManager.MapData.Count; j++)
            {
                if (_mapDataManager.MapData[j].SceneName.Contains("Cutscene")) continue;
                if (_mapDataManager.MapData[j].SceneName.Contains(_worlds[i].WorldPrefix))
                {
                    _worlds[i].Rooms.Add(new MapLevelRoom());
                    _worlds[i].Rooms[_worlds[i].Rooms.Count - 1].RoomName = _mapDataManager.MapData[j].SceneName;
                }
            }

            for (int j = 0; j < _worlds[i].Rooms.Count; j++)
            {
                MapLevelRoom ____currRoom = _worlds[i].Rooms[j];
                for (int k = 0; k < _worlds[i].RoomsParent.childCount; k++)
                {
                    if (_worlds[i].RoomsParent.GetChild(k).name.Contains(____currRoom.RoomName))
                    {
                        ____currRoom.Room = _worlds[i].RoomsParent.GetChild(k).GetComponent<UI_ExtendedMap_Room>();
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// At runtime, the singleton replaces whatever manager was serialized or assigned by the debug
    /// button.
    /// </summary>
    private void Start()
    {
        _mapDataManager = MapDataManager.Instance;
    }

    #endregion
}
