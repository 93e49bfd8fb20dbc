/*
 * On start, fires the quest-slot event and, in a new-game-plus run, the new-game-plus event, then
 * waits one second and loads the saved scene. If no scene is saved, it falls back to a default
 * start scene and resets run time. Before loading, it records the entry door and marks the scene's
 * map as seen.
 */
using System.Collections;
using UnityEngine;

public class LoadFromSaveScene : MonoBehaviour
{
    [SerializeField]
    private RCG_Event _questSlotChosen;

    [SerializeField]
    private RCG_Event _newGamePlus;

    [SerializeField]
    private string _gameplayUI;
    //--------------------------------------------------------------------
    private void Start()
    {
        EventManager.instance.CallEvent(_questSlotChosen);

        // The GetEventCalled check keeps the new-game-plus event from firing a second time once it
        // has already been called.
        if (PersistentData.Instance.IsNewGamePlus && _newGamePlus != null && EventManager.instance.GetEventCalled(_newGamePlus) == false)
        {
            EventManager.instance.CallEvent(_newGamePlus);
        }
        StartCoroutine(LoadScene());
    }

    private IEnumerator LoadScene()
    {
        Singleton<SceneLoader>.instance.SecondaryScenes.Clear();

        yield return new WaitForSeconds(1f);

        string toScene = SaveScene.Get();

        // An empty save means no scene was stored, so the run starts fresh at the default scene
        // with its play time set to zero.
        if(string.IsNullOrEmpty(toScene))
        {
            toScene = "World_1_Detention";
            SaveScene.Set(toScene, SaveScene.GetDoor());
            PersistentData.Instance.TimePlayedThisRun = 0u;
        }

        Singleton<RoomSwitch>.instance.SetRoomDoor(toScene, SaveScene.GetDoor());

        MapData _mapData = MapDataManager.Instance.GetMapData(toScene);
        if(_mapData != null)
        {
            PlayerGlobalInventory.instance.AddSeenScene(_mapData.SceneName);
        }

        Singleton<SceneLoader>.instance.SetActiveRCGScene(toScene);

        Singleton<SceneLoader>.instance.LoadActiveScene(-1f, false);
    }
}
