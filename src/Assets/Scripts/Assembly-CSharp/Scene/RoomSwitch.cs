/*
 * Persistent singleton that moves players between scenes through doors. ChangeRoom stores the
 * target DoorData, handles carried bodies and dying players, marks the map as seen and starts the
 * scene load. It also keeps carried pickups alive across the load. When the loader reports it has
 * finished, OnLoadingFinished places players at the target door, hands pickups back, picks the
 * scene and door to save as the resume point, and saves. bChangingRoom blocks a second change
 * until that callback runs.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using VALLARIA;

public class RoomSwitch : Singleton<RoomSwitch>
{
    /// <summary>
    /// Holds the door data of the last different scene entered, kept when _ChangeRoom moves to a
    /// new scene.
    /// </summary>
    private DoorData _doorData_Previous;
    private DoorData _doorData;
    /// <summary>
    /// Set by ChangeRoom and cleared only in OnLoadingFinished.
    /// </summary>
    private bool bChangingRoom;
    private PlayerPersist _playerPersistOne = new PlayerPersist();
    private PlayerPersist _playerPersistTwo = new PlayerPersist();

    void Awake()
    {
        // Keeps this object, and with it the door data and persisted pickups, alive through the
        // scene loads it starts.
        GameObject.DontDestroyOnLoad(this);
    }

    public bool IsChangingRoom()
    {
        return bChangingRoom;
    }

    public void ClearDoorData()
    {
        _doorData.ToScene = string.Empty;
        _doorData.ToDoor = string.Empty;
    }

    public void SetRoomDoor(string toScene = "", string toDoor = "")
    {
        _doorData.ToScene = toScene;
        _doorData.ToDoor = toDoor;
    }

    public void ChangeRoom_Reload()
    {
        // Reloads through the last door used. With no recorded target scene it falls back to the
        // fixed World_1_Detention scene, using the same -1 fade value that ChangeRoom uses by
        // default.
        if (!string.IsNullOrEmpty(_doorData.ToScene))
        {
            ChangeRoom(_doorData);
        }
        else
        {
            string worldOneEntranceSceneName = "World_1_Detention";
            Singleton<SceneLoader>.instance.SetActiveRCGScene(worldOneEntranceSceneName);
            Singleton<SceneLoader>.instance.LoadActiveScene(-1.0f, false);
        }
    }

    public void ChangeRoom_Boss()
    {
    }

    public void ChangeRoom(DoorData doorData, float overrideFadeTime = -1.0f, bool _irisInTransistion = false)
    {
        if (bChangingRoom == true) return;

        bChangingRoom = true;

        StartCoroutine(_ChangeRoom(doorData, overrideFadeTime, _irisInTransistion));
    }

    IEnumerator _ChangeRoom(DoorData doorData, float overrideFadeTime = -1.0f, bool _irisInTransistion = false)
    {
        // Previous data is replaced only when the target scene differs, so re-entering the same
        // scene keeps the older previous entry.
        if (_doorData.ToScene != doorData.ToScene)
        {
            _doorData_Previous = _doorData;
        }

        _doorData = doorData;

        Player[] players = PlayerManager.Instance.Players;
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] != null)
            {
                Player p = players[i];
                if (p.IsCarryingPickupObject() == true)
                {
                    // Only carried Weapon_EnemyBody objects are dropped here, before
                    // SavePlayerPersist reads each player's pickup.
                    if (p.PickupObject is Weapon_EnemyBody)
                    {
                        p.DropPickupObject();
                    }
                }
                if (players[i].IsDead == false && players[i].PlayerDeath.IsDying() == true)
                {
                    //forcefully kill player so players don't suicide by changing rooms...
                    Singleton<PlayerDeathManager>.instance.Die(players[i]);
                }
            }
        }

        MapData md = MapDataManager.Instance.GetMapData(doorData.ToScene);
        if (md != null)
        {
            PlayerGlobalInventory.instance.AddSeenScene(md.SceneName);
        }

        Singleton<SceneLoader>.instance.SetActiveRCGScene(doorData.ToScene);
        Singleton<SceneLoader>.instance.LoadActiveScene(overrideFadeTime, _irisInTransistion);
        // Subscribed after the load call; the handler unsubscribes itself once it runs.
        Singleton<SceneLoader>.instance.OnLoadingSceneFinished += OnLoadingFinished;

        // Carried pickups are detached and marked DontDestroyOnLoad so they survive the scene
        // unload; RemoveWeapon clears them instead.
        SavePlayerPersist(_doorData.RemoveWeapon);

        yield return null;
    }

    void OnLoadingFinished()
    {
        Debug.Log("DoorData: " + _doorData.ToScene + ", to door: " + _doorData.ToDoor);
        bChangingRoom = false;

        // Positioning and pickup hand-back run against the door and players of the newly loaded
        // scene.
        SetPlayerPositions();
        SetPlayerStates();

        string nextSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        string nextSceneDoorName = _doorData.ToDoor;
        // Leaving Credits with extras shown saves World_6_TowerEntrance and DoorLobby as the
        // resume point instead of the credits scene.
        if (nextSceneName == "Credits" && UI_ScreenCredits.ShowExtras == true)
        {
            nextSceneName = "World_6_TowerEntrance";
            nextSceneDoorName = "DoorLobby";
        }
        else
        {
            BossDoorDataOnDeath _bossDoorDataOnDeath = GameObject.FindObjectOfType<BossDoorDataOnDeath>();
            // Otherwise, a BossDoorDataOnDeath in the scene whose door has a target scene
            // redirects the save to that door's destination.
            if (_bossDoorDataOnDeath != null && _bossDoorDataOnDeath._door != null && string.IsNullOrEmpty(_bossDoorDataOnDeath._door.DoorData.ToScene) == false)
            {
                nextSceneName = _bossDoorDataOnDeath._door.DoorData.ToScene;
                nextSceneDoorName = _bossDoorDataOnDeath._door.DoorData.ToDoor;
            }
        }

        SaveScene.Set(nextSceneName, nextSceneDoorName);
        PersistentData.Instance.SaveAll();

        if (Singleton<SceneLoader>.instance.OnLoadingSceneFinished != null)
        {
            Singleton<SceneLoader>.instance.OnLoadingSceneFinished -= OnLoadingFinished;
        }
    }

    private void SetPlayerPositions()
    {
        Door door = FindDoor();
        // With no Door anywhere in the scene, players keep their loaded positions and no door is
        // disabled.
        if (door == null)
        {
            return;
        }

        SetPlayerPosition(door, 0);
        SetPlayerPosition(door, 1);

        if (_doorData.DisableDoorAfterPositioning)
        {
            door.gameObject.SetActive(false);
        }
    }

    private void SetPlayerPosition(Door door, int id)
    {
        Player player = GetPlayer(id);
        if (player == null)
        {
            return;
        }

        // Player ID 0 takes SpawnPoint1 and any other ID takes SpawnPoint2; only IDs 0 and 1 are
        // requested.
        Transform spawnPoint = id == 0 ? door.DoorData.SpawnPoint1 : door.DoorData.SpawnPoint2;

        Bounds b = spawnPoint.GetComponent<MeshCollider>().bounds;
        // Puts the player's feet on the bottom of the spawn mesh, centred horizontally: bounds
        // centre (2, 1, 5) with min y 0 gives (2, 0, 5).
        Vector3 position = new Vector3(b.center.x, b.min.y, b.center.z);
        player.transform.position = position;
        player.Facing.SetFacingFromSign(door.DoorData.FaceRight ? 1 : -1);
    }

    private Player GetPlayer(int id)
    {
        Player[] RCGplayers = Player.FindObjectsOfType<Player>();

        // Matches by PlayerInput.PlayerID and returns null when no Player has that ID.
        return RCGplayers.FirstOrDefault(player => player.GetComponent<PlayerInput>().PlayerID == id);
    }

    private Door FindDoor()
    {
        Door door = null;

        GameObject go = GameObject.Find(_doorData.ToDoor);
        if (go != null)
        {
            door = go.GetComponent<Door>();
        }

        // Falls back to whichever Door FindObjectOfType returns when the named object is missing
        // or has no Door.
        if (door == null)
        {
            Debug.Log("Could not find door \"" + _doorData.ToDoor + "\" in scene + " + _doorData.ToScene + " finding random door");
            door = GameObject.FindObjectOfType<Door>();
        }
        return door;
    }

    private void SavePlayerPersist(bool removeWeapon = false)
    {
        Player RCGp1 = PlayerManager.Instance.GetPlayer(0);

        if (RCGp1 != null)
        {
            if (removeWeapon == false)
            {
                // The pickup is kept in _playerPersistOne and handed back by SetPlayerStates after
                // the load.
                _playerPersistOne.PickupObject = RCGp1.PickupObject;
                if (_playerPersistOne.PickupObject != null)
                {
                    _playerPersistOne.PickupObject.transform.SetParent(null);
                    GameObject.DontDestroyOnLoad(_playerPersistOne.PickupObject.gameObject);
                }
            }
            else
            {
                _playerPersistOne.PickupObject = null;
            }
        }

        Player RCGp2 = PlayerManager.Instance.GetPlayer(1);
        if (RCGp2 != null)
        {
            if (removeWeapon == false)
            {
                _playerPersistTwo.PickupObject = RCGp2.PickupObject;
                if (_playerPersistTwo.PickupObject != null)
                {
                    _playerPersistTwo.PickupObject.transform.SetParent(null);
                    GameObject.DontDestroyOnLoad(_playerPersistTwo.PickupObject.gameObject);
                }
            }
            else
            {
                _playerPersistTwo.PickupObject = null;
            }
        }
    }

    private void SetPlayerStates()
    {
        Player RCGp1 = PlayerManager.Instance.PlayerOne;
        // SceneTransitionPickup gives the persisted object to the player in the same slot in the
        // new scene.
        if (_playerPersistOne.PickupObject != null && RCGp1 != null)
        {
            _playerPersistOne.PickupObject.SceneTransitionPickup(RCGp1);
        }

        Player RCGp2 = PlayerManager.Instance.PlayerTwo;
        if (_playerPersistTwo.PickupObject != null && RCGp2 != null)
        {
            _playerPersistTwo.PickupObject.SceneTransitionPickup(RCGp2);
        }
    }
}
