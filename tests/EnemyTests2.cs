/*
 * Tests that take over where EnemyTests stops, using one EnemyTests instance for its room, prefab
 * and Lend helpers and handing cleanup to its Dispose. The first test boots the game and adds the
 * hallway to the loader's scene list. It names the hallway and an empty door as the save point,
 * then knocks out Kyoko. It expects the Continue-or-Exit menu, answers it with Jump and waits for
 * the scene to reload. The second test gives the combat manager a door far to the left and a
 * run-in row off the right edge of the screen. It then checks that the spawned thug appears by
 * that edge and runs into view. Every step is driven by PlayerLoopDriver.Tick frames.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using VALLARIA;
using ReInput = Rewired.ReInput;
using Xunit;

// What EnemyTests leaves: choosing Continue after the last girl dies, and spawns from off screen.
// The room, the girls' and the thug's prefabs and the GameplayUI are built by EnemyTests's helpers.
public class EnemyTests2 : System.IDisposable
{
    /// <summary>
    /// xUnit builds a new test-class instance for each test, so every test gets its own EnemyTests,
    /// which is disposed along with it.
    /// </summary>
    readonly EnemyTests _room = new EnemyTests();

    public void Dispose()
    {
        _room.Dispose();
    }

    [Fact]
    public void LastPlayerDiesAndContinueRestartsTheRoom()
    {
        // The loader's scene list holds every room of the game, this one too.
        Game.Boot();
        SceneLoader loader = Singleton<SceneLoader>.instance;
        // The entry is added to a copy, so the collection that Scenes returned is left as it was;
        // the copy is then placed in the private _allScenes field.
        var scenes = new System.Collections.Generic.List<SceneLoader.RCGScene>(loader.Scenes);
        scenes.Add(new SceneLoader.RCGScene { SceneName = "World_1_Hallway", CinematicName = "" });
        _room.Lend(loader, "_allScenes", scenes);
        _room.Room("World_1_Hallway", PlayerCharacters.Kyoko);
        // _doorData is lent its own current value, so the field passes through Lend before
        // SetRoomDoor writes to it.
        _room.Lend(RoomSwitch.instance, "_doorData", Game.Get(RoomSwitch.instance, "_doorData"));
        // The girls came in by a door (RoomSwitch keeps it, the save names the room and the door).
        RoomSwitch.instance.SetRoomDoor("World_1_Hallway", "");
        _room.Lend(PersistentData.Instance, "m_SaveScene", "World_1_Hallway");
        _room.Lend(PersistentData.Instance, "m_SaveDoor", "");
        Player player = PlayerManager.Instance.PlayerOne;
        EnemyEnitity thug = EnemyTests.Thug(new Vector3(10, 0, 0));
        // The marker is a plain object in the loaded scene, so a scene reload destroys it. Unity's
        // overloaded == then makes it compare equal to null, and that is how the restart is
        // detected.
        GameObject marker = new GameObject("Marker");
        // Two frames let the new objects start. The thug's brain is then switched off so it cannot
        // act during the rest of the test.
        PlayerLoopDriver.Tick(2);
        thug.FsmAIBrain.enabled = false;

        // The damage equals her whole current stamina, and Kyoko is the only girl in the room.
        player.DamageEvent(new DamageInfo(thug, player.Stamina));
        GameObject menu = (GameObject)Game.Get(Singleton<UI_ContinueOrExit>.instance, "_menu");
        // The loop waits at most 900 frames and stops as soon as the menu shows. If it never
        // shows, the assert that follows fails.
        for (int i = 0; i < 900 && !menu.activeSelf; i++)
            PlayerLoopDriver.Tick(1);
        Assert.True(menu.activeSelf);
        Assert.True(Singleton<UI_ContinueOrExit>.instance.IsContinueSelected());
        Assert.True(((GameObject)Game.Get(Singleton<UI_ContinueOrExit>.instance, "_continueHighlight")).activeSelf);

        // Jump is held for exactly one frame and then released. The menu is already gone within
        // that same frame, while Continue stays selected.
        PlayerLoopDriver.Tick(40);
        ReInput.players.GetPlayer(0).SetButton("Jump", true);
        PlayerLoopDriver.Tick(1);
        ReInput.players.GetPlayer(0).SetButton("Jump", false);
        Assert.False(menu.activeSelf);
        Assert.True(Singleton<UI_ContinueOrExit>.instance.IsContinueSelected());
        // There are two waits: the first for the old scene's marker to be destroyed, the second
        // for SceneLoader's loading flag to clear after that.
        for (int i = 0; i < 900 && marker != null; i++)
            PlayerLoopDriver.Tick(1);
        for (int i = 0; i < 900 && Singleton<SceneLoader>.instance._isSceneLoading; i++)
            PlayerLoopDriver.Tick(1);

        Assert.True(marker == null);
        Assert.Equal("World_1_Hallway", SceneManager.GetActiveScene().name);
        Assert.False(Singleton<SceneLoader>.instance._isSceneLoading);
        Assert.False(RoomSwitch.instance.IsChangingRoom());
        Assert.Equal("World_1_Hallway", PersistentData.Instance.SaveScene);
    }

    [Fact]
    public void RoomSpawnFarFromAnyDoorRunsInFromOffScreen()
    {
        // The callback builds the run-in row while its object is inactive. RunInSpawnLocation's
        // Awake and OnEnable therefore run only at SetActive(true), when allRunInSpawnPoint is
        // already filled.
        _room.Room("World_1_Hallway", () =>
        {
            // The room's run-in points: one just past the screen's right edge, one far down the hall.
            GameObject runIn = new GameObject("RunInSpawnLocation");
            runIn.SetActive(false);
            RunInSpawnLocationRow row = EnemyTests.Child<RunInSpawnLocationRow>(runIn, "Row");
            Transform near = EnemyTests.Child<Transform>(row.gameObject, "Near");
            near.position = new Vector3(8.5f, 0, -2);
            Transform far = EnemyTests.Child<Transform>(row.gameObject, "Far");
            far.position = new Vector3(30, 0, -2);
            Game.Set(row, "allRunInSpawnPoint", new[] { near, far });
            runIn.AddComponent<RunInSpawnLocation>();
            runIn.SetActive(true);
        }, PlayerCharacters.Kyoko);
        Player player = PlayerManager.Instance.PlayerOne;
        // One thug is spawned with 300 starting stamina.
        _room.RoomSpawns("World_1_Hallway", EnemyTests.Stats("Thug", 300), 1);
        CombatEnitityMainManager manager = CombatEnitityMainManager.GetInstance();
        // The room's only door is far from the girl, so the enemy comes in from off screen.
        Transform door = new GameObject("Door").transform;
        // The door at x = -20 is the only set location, and both spawn setups name the same thug
        // prefab.
        door.position = new Vector3(-20, 0, 0);
        GameObject thug = EnemyTests.EnemyPrefab("Thug", CombatEnitityMainManager.EnemyClassType.MaleThug);
        Game.Set(manager, "mSpawnSetup_SetLocations", new[] { new CombatEnitityMainManager.SpawningSetup { mSpawningLocation = door,
            mAllSpawnData = new[] { new CombatEnitityMainManager.SpawnData { mPrefabToSpawn = thug } } } });
        Game.Set(manager, "mSpawnSetup_LeftOfScreen", new CombatEnitityMainManager.SpawningSetup_SideOfCamera {
            mAllSpawnData = new[] { new CombatEnitityMainManager.SpawnData { mPrefabToSpawn = thug } } });
        GameObject controller = new GameObject("EnemySpawnController");
        controller.SetActive(false);
        // HowLongForEachSpawn (0.5) is set while the controller is inactive, so it is in place
        // before the controller first runs.
        Game.Set(controller.AddComponent<EnemySpawnController>(), "HowLongForEachSpawn", 0.5f);
        controller.SetActive(true);

        EnemyEnitity enemy = null;
        // The test polls for up to 600 frames and takes the first entity on the Enemy team.
        for (int i = 0; i < 600 && enemy == null; i++)
        {
            PlayerLoopDriver.Tick(1);
            var enemies = manager.GetListOfCombatEntity(TeamType.Enemy);
            enemy = enemies.Count > 0 ? (EnemyEnitity)enemies[0] : null;
        }
        Assert.NotNull(enemy);
        float cameraX = Camera.main.transform.position.x;
        // A spawn x between 7.5 and 8.6 means the near run-in point at 8.5 was used, not the door
        // at -20 or the far point at 30. The camera x is read at that moment for the final check.
        Assert.InRange(enemy.transform.position.x, 7.5f, 8.6f);
        PlayerLoopDriver.Tick(1);
        Assert.IsType<AI_RunInFromOffscreen>(enemy.FsmAIBrain.GetCurrentState());
        Assert.Same(player, enemy._target);
        Assert.Equal(300, enemy.StartingStamina);

        // Once the run-in state ends, the enemy must sit closer to the camera than
        // RunIntoTheScreenFromOffscreen_FromCamera.
        for (int i = 0; i < 300 && enemy.FsmAIBrain.GetCurrentState() is AI_RunInFromOffscreen; i++)
            PlayerLoopDriver.Tick(1);
        Assert.IsNotType<AI_RunInFromOffscreen>(enemy.FsmAIBrain.GetCurrentState());
        Assert.True(enemy.transform.position.x - cameraX < enemy._AISetting.RunIntoTheScreenFromOffscreen_FromCamera);
    }
}
