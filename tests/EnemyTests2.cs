using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALLARIA;
using ReInput = Rewired.ReInput;
using Xunit;

// Issue 11, the gaps EnemyTests leaves: choosing Continue after the last girl dies, and spawns from off screen.
// The room, the girls' and the thug's prefabs and the GameplayUI are built as EnemyTests builds them.
public class EnemyTests2 : System.IDisposable
{
    readonly System.Collections.Generic.List<System.Action> _undo = new System.Collections.Generic.List<System.Action>();

    // Sets a field of a manager that outlives the test, and puts the old value back when the test ends.
    void Lend(object target, string field, object value)
    {
        object held = Game.Get(target, field);
        _undo.Add(() => Game.Set(target, field, held));
        Game.Set(target, field, value);
    }

    public void Dispose()
    {
        for (int i = _undo.Count - 1; i >= 0; i--)
            _undo[i]();
    }

    // A UI prefab's references: each serialized GameObject or component field holds a child of that kind,
    // the game's own widgets filled the same way.
    static T Widgets<T>(T ui, int depth = 0) where T : Component
    {
        for (System.Type t = ui.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.GetValue(ui) as Object != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    continue;
                GameObject child = Child<Transform>(ui.gameObject, f.Name).gameObject;
                if (f.FieldType == typeof(GameObject))
                    f.SetValue(ui, child);
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                {
                    Component c = child.GetComponent(f.FieldType) ?? child.AddComponent(f.FieldType);
                    f.SetValue(ui, c);
                    if (depth < 2 && c is MonoBehaviour && c.GetType().Assembly == typeof(Player).Assembly)
                        Widgets(c, depth + 1);
                }
            }
        }
        return ui;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child.AddComponent<T>();
    }

    // What a combat entity's prefab holds beside its own component: body, animator, collider, team,
    // the sprite under "Avatar/Sprite" and the shadow.
    static GameObject Body(string name, TeamType team)
    {
        GameObject go = PlayerLoopDriver.CreatePrefab(name);
        go.AddComponent<Rigidbody>().useGravity = false;
        go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        BoxCollider body = go.AddComponent<BoxCollider>();
        body.center = new Vector3(0, 1, 0);
        body.size = new Vector3(1, 2, 0.5f);
        go.AddComponent<Team>().TeamType = team;
        Transform avatar = Child<Transform>(go, "Avatar");
        Child<RalleLio.SpriteComponent>(avatar.gameObject, "Sprite").sprite = new Sprite();
        return go;
    }

    static void Shadow(CombatEntity entity)
    {
        Game.Set(entity, "AvatarObject", entity.transform.Find("Avatar").gameObject);
        entity.ShadowObject = Child<RalleLio.SpriteComponent>(entity.gameObject, "Shadow").gameObject;
        entity.ShadowObject.GetComponent<RalleLio.SpriteComponent>().sprite = new Sprite();
    }

    static GameObject PlayerPrefab(string className)
    {
        GameObject go = Body(className, TeamType.Player);
        go.AddComponent<PlayerInput>();
        Player p = go.AddComponent<Player>();
        p.ClassName = className;
        Shadow(p);
        RalleLio.SpriteComponent angel = Child<RalleLio.SpriteComponent>(go, "DeathAngel");
        angel.sprite = new Sprite();
        angel.gameObject.AddComponent<VfxPlayOnEnableDisable>();
        Game.Set(p, "_deathAngel", angel);
        BoxCollider grab = Child<BoxCollider>(go, "ThrowCollider");
        grab.isTrigger = true;
        grab.gameObject.tag = "Throw";
        grab.center = new Vector3(0.5f, 1, 0);
        grab.size = new Vector3(0.6f, 1, 0.5f);
        Game.Set(p, "_PlayerDying_vfx_constance", PlayerLoopDriver.CreatePrefab("VfxDying"));
        Game.Set(p, "_PlayerDying_vfx_revive", PlayerLoopDriver.CreatePrefab("VfxRevive"));
        return go;
    }

    static GameObject EnemyPrefab(string className, CombatEnitityMainManager.EnemyClassType type)
    {
        return EnemyPrefab<EnemyEnitity>(className, type);
    }

    static GameObject EnemyPrefab<T>(string className, CombatEnitityMainManager.EnemyClassType type) where T : EnemyEnitity
    {
        GameObject go = Body(className, TeamType.Enemy);
        go.AddComponent<EnemyInput>();
        go.AddComponent<Fsm_AIBrain>();
        EnemyEnitity e = go.AddComponent<T>();
        e.ClassName = className;
        e.ClassType = type;
        e._AISetting = ScriptableObject.CreateInstance<AISetting>();
        e.mNavMeshAgent = go.AddComponent<EnemyNavMeshAgent>();
        BoxCollider defense = Child<BoxCollider>(go, "DefenseCollider");
        defense.isTrigger = true;
        defense.center = new Vector3(0, 1, 0);
        defense.size = new Vector3(0.8f, 2, 0.5f);
        defense.gameObject.AddComponent<DefenseCollider>();
        Shadow(e);
        return go;
    }

    // Prefabs the game loads from Resources, as the project holds them, when nothing registered them yet.
    static void Resource(string path, System.Action<GameObject> build)
    {
        if (Resources.Load<GameObject>(path) != null)
            return;
        GameObject prefab = PlayerLoopDriver.CreatePrefab(path.Substring(path.LastIndexOf('/') + 1));
        build(prefab);
        Resources.Register(path, prefab);
    }

    void Resources_()
    {
        Resource("Prefab/TestBedCanvas", p =>
        {
            UI_TestBed bed = p.AddComponent<UI_TestBed>();
            Game.Set(bed, "mMainPanel", Child<RectTransform>(p, "MainPanel").gameObject);
            Game.Set(bed, "allTMP", System.Array.ConvertAll(new int[5], i => Child<TMPro.TextMeshProUGUI>(p, "Text")));
        });
        Resource("Prefab/EnemyDataRoomSpawnsManager", p => p.AddComponent<EnemyDataRoomSpawns_Manager>());
        Resource("Prefab/RecruitAndAssistManager", p => p.AddComponent<RecruitAndAssistManager>().mAllSummonInfo = new RecruitAndAssistManager.SummonInfo[0]);
        // The manager's prefab lists every recruitable enemy: the thug's entry, should another prefab lack it.
        RecruitAndAssistManager recruits = RecruitAndAssistManager.Instance;
        if (recruits.GetSummonInfo(CombatEnitityMainManager.EnemyClassType.MaleThug) == null)
        {
            Lend(recruits, "mAllSummonInfo", recruits.mAllSummonInfo.Append(new RecruitAndAssistManager.SummonInfo
            {
                mEnemyType = CombatEnitityMainManager.EnemyClassType.MaleThug, mCoolDownDuration = 2,
                mWhomToSummon = EnemyPrefab("Thug", CombatEnitityMainManager.EnemyClassType.MaleThug),
                Variants = new[] { new RecruitAndAssistManager.VariantInfo { VariantType = CharacterVariationTypes.Variation1, VariationName = "Thug" } },
            }).ToArray());
        }
    }

    // A room as SceneLoader loads one (the scene, then its OnLoadingSceneFinished), with its floor on the Default layer, the combat
    // manager every room holds and the players' spawn point; PlayerManager spawns the girls from its prefabs.
    // (scenery: what else the room's scene holds, built before the room starts)
    void Room(string scene, PlayerCharacters girl, System.Action scenery = null)
    {
        Game.Boot();
        Resources_();
        Singleton<PlayerDeathManager>.instance.Reset();
        GameObject[] prefabs = new GameObject[4];
        for (int i = 0; i < 4; i++)
            prefabs[i] = PlayerPrefab(((PlayerCharacters)i).ToString());
        Lend(PlayerManager.Instance, "_playerPrefabs", prefabs);
        // Boot data that the host's prefabs do not hold yet: the ground layers, the localization database,
        // the scenes' (never null) cinematic names.
        if (GlobalSettings.instance.groundLayers.value == 0)
            Game.Set(GlobalSettings.instance, "_groundLayers", (LayerMask)1);
        if (Game.Get(Singleton<Localizer>.instance, "_database") == null)
            Game.Set(Singleton<Localizer>.instance, "_database", ScriptableObject.CreateInstance<Data_LocalizationDatabase>());
        foreach (SceneLoader.RCGScene loadable in Singleton<SceneLoader>.instance.Scenes)
            loadable.CinematicName = loadable.CinematicName ?? "";

        Singleton<SceneLoader>.instance.SetActiveRCGScene(scene);
        Game.Scene(scene);
        Lend(GlobalSettings.instance, "_player0Character", girl);
        Lend(GlobalSettings.instance, "_singlePlayer", true);
        Lend(GlobalSettings.instance, "_activePlayer", GlobalSettings.eActivePlayer.PlayerOneOnly);
        BoxCollider floor = new GameObject("Floor").AddComponent<BoxCollider>();
        floor.center = new Vector3(0, -0.5f, 0);
        floor.size = new Vector3(100, 1, 20);
        new GameObject("CombatEnitityMainManager").AddComponent<CombatEnitityMainManager>();
        GameObject spawn = new GameObject("PlayerSpawnPoint");
        Child<Transform>(spawn, "P1").localPosition = new Vector3(0, 0, 0);
        Child<Transform>(spawn, "P2").localPosition = new Vector3(-1, 0, 0);
        spawn.AddComponent<PlayerSpawnPoint>();
        GameplayUI();
        scenery?.Invoke();
        Singleton<SceneLoader>.instance.OnLoadingSceneFinished();
        PlayerLoopDriver.Tick(1);
    }

    // What the GameplayUI scene and the room's camera rig hold: the HUD, the continue menu, the iris, the camera.
    static void GameplayUI()
    {
        GameObject rig = new GameObject("GameplayCamera");
        rig.SetActive(false);
        Child<Camera>(rig, "Main Camera").gameObject.tag = "MainCamera";
        Child<Cinemachine.CinemachineVirtualCamera>(rig, "VirtualCamera");
        rig.AddComponent<GameplayCamera>();
        rig.SetActive(true);

        new GameObject("BackgroundDarken_Portraits").AddComponent<UnityEngine.UI.Image>();
        GameObject dialog = new GameObject("UI_DialogSystem");
        dialog.SetActive(false);
        dialog.AddComponent<RectTransform>();
        UI_DialogSystem dialogs = dialog.AddComponent<UI_DialogSystem>();
        Game.Set(dialogs, "_characterText", Child<TMPro.TextMeshProUGUI>(dialog, "Text"));
        Game.Set(dialogs, "_characters", ScriptableObject.CreateInstance<Data_CharacterTickerDatabase>());
        Widgets(dialog.AddComponent<UI_PortraitDialogSystem>());
        dialog.SetActive(true);
        GameObject ui = new GameObject("GameplayUI");
        ui.SetActive(false);
        ui.AddComponent<Canvas>();
        UI_HUDManager hud = ui.AddComponent<UI_HUDManager>();
        Game.Set(hud, "_playerHUDs", new[] { Widgets(Child<UI_HUD_Player>(ui, "P1")), Widgets(Child<UI_HUD_Player>(ui, "P2")) });
        Game.Set(hud, "_canvasGroup", ui.AddComponent<CanvasGroup>());
        Data_CharacterHUDDisplay[] displays = new Data_CharacterHUDDisplay[4];
        for (int i = 0; i < 4; i++)
        {
            displays[i] = ScriptableObject.CreateInstance<Data_CharacterHUDDisplay>();
            Game.Set(displays[i], "_character", (PlayerCharacters)i);
        }
        Game.Set(hud, "_HUDs", displays);
        ((GameObject)Game.Get(Widgets(Child<UI_ContinueOrExit>(ui, "ContinueOrExit")), "_menu")).SetActive(false);
        Child<RectTransform>(ui, "Iris").gameObject.AddComponent<UI_Iris>();
        ui.SetActive(true);
    }

    static EnemyDataActStats Stats(string enemy, params int[] staminaPerAct)
    {
        EnemyDataActStats stats = ScriptableObject.CreateInstance<EnemyDataActStats>();
        stats.EnemyName = enemy;
        stats.ActStats = new System.Collections.Generic.List<EnemyDataActStats.ActStat>();
        for (int i = 0; i < staminaPerAct.Length; i++)
            stats.ActStats.Add(new EnemyDataActStats.ActStat { Act = i + 1, Stamina = staminaPerAct[i] });
        return stats;
    }

    // The room spawns table: for this room, per act, which enemy and how many.
    void RoomSpawns(string room, EnemyDataActStats stats, params int[] amountPerAct)
    {
        EnemyDataRoomSpawns spawns = ScriptableObject.CreateInstance<EnemyDataRoomSpawns>();
        spawns.RoomName = room;
        spawns.ActSpawns = new System.Collections.Generic.List<EnemyDataRoomSpawns.ActSpawn>();
        for (int i = 0; i < amountPerAct.Length; i++)
        {
            var data = new EnemyDataRoomSpawns.EnemySpawnData { EnemyName = stats.EnemyName, SpawnAmount = amountPerAct[i] };
            spawns.ActSpawns.Add(new EnemyDataRoomSpawns.ActSpawn { Act = i, EnemySpawns = new System.Collections.Generic.List<EnemyDataRoomSpawns.EnemySpawnData> { data } });
        }
        EnemyData_RoomSpawns table = ScriptableObject.CreateInstance<EnemyData_RoomSpawns>();
        Game.Set(table, "_enemyStats", new[] { stats });
        Game.Set(table, "_loadedRoomSpawns", new System.Collections.Generic.List<EnemyDataRoomSpawns> { spawns });
        Lend(EnemyDataRoomSpawns_Manager.Instance, "_singlePlayerRoomSpawn", table);
        Lend(EnemyDataRoomSpawns_Manager.Instance, "_multiPlayerRoomSpawn", table);
    }

    static EnemyEnitity Thug(Vector3 position)
    {
        EnemyEnitity thug = Object.Instantiate(EnemyPrefab("Thug", CombatEnitityMainManager.EnemyClassType.MaleThug)).GetComponent<EnemyEnitity>();
        thug.transform.position = position;
        return thug;
    }

    [Fact]
    public void LastPlayerDiesAndContinueRestartsTheRoom()
    {
        // The loader's scene list holds every room of the game, this one too.
        Game.Boot();
        SceneLoader loader = Singleton<SceneLoader>.instance;
        var scenes = new System.Collections.Generic.List<SceneLoader.RCGScene>(loader.Scenes);
        scenes.Add(new SceneLoader.RCGScene { SceneName = "World_1_Hallway", CinematicName = "" });
        Lend(loader, "_allScenes", scenes);
        Room("World_1_Hallway", PlayerCharacters.Kyoko);
        Lend(RoomSwitch.instance, "_doorData", Game.Get(RoomSwitch.instance, "_doorData"));
        // The girls came in by a door (RoomSwitch keeps it, the save names the room and the door).
        RoomSwitch.instance.SetRoomDoor("World_1_Hallway", "");
        Lend(PersistentData.Instance, "m_SaveScene", "World_1_Hallway");
        Lend(PersistentData.Instance, "m_SaveDoor", "");
        Player player = PlayerManager.Instance.PlayerOne;
        EnemyEnitity thug = Thug(new Vector3(10, 0, 0));
        GameObject marker = new GameObject("Marker");
        PlayerLoopDriver.Tick(2);
        thug.FsmAIBrain.enabled = false;

        player.DamageEvent(new DamageInfo(thug, player.Stamina));
        GameObject menu = (GameObject)Game.Get(Singleton<UI_ContinueOrExit>.instance, "_menu");
        for (int i = 0; i < 900 && !menu.activeSelf; i++)
            PlayerLoopDriver.Tick(1);
        Assert.True(menu.activeSelf);
        Assert.True(Singleton<UI_ContinueOrExit>.instance.IsContinueSelected());
        Assert.True(((GameObject)Game.Get(Singleton<UI_ContinueOrExit>.instance, "_continueHighlight")).activeSelf);

        PlayerLoopDriver.Tick(40);
        ReInput.players.GetPlayer(0).SetButton("Jump", true);
        PlayerLoopDriver.Tick(1);
        ReInput.players.GetPlayer(0).SetButton("Jump", false);
        Assert.False(menu.activeSelf);
        Assert.True(Singleton<UI_ContinueOrExit>.instance.IsContinueSelected());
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
        Room("World_1_Hallway", PlayerCharacters.Kyoko, () =>
        {
            // The room's run-in points: one just past the screen's right edge, one far down the hall.
            GameObject runIn = new GameObject("RunInSpawnLocation");
            runIn.SetActive(false);
            RunInSpawnLocationRow row = Child<RunInSpawnLocationRow>(runIn, "Row");
            Transform near = Child<Transform>(row.gameObject, "Near");
            near.position = new Vector3(8.5f, 0, -2);
            Transform far = Child<Transform>(row.gameObject, "Far");
            far.position = new Vector3(30, 0, -2);
            Game.Set(row, "allRunInSpawnPoint", new[] { near, far });
            runIn.AddComponent<RunInSpawnLocation>();
            runIn.SetActive(true);
        });
        Player player = PlayerManager.Instance.PlayerOne;
        RoomSpawns("World_1_Hallway", Stats("Thug", 300), 1);
        CombatEnitityMainManager manager = CombatEnitityMainManager.GetInstance();
        // The room's only door is far from the girl, so the enemy comes in from off screen.
        Transform door = new GameObject("Door").transform;
        door.position = new Vector3(-20, 0, 0);
        GameObject thug = EnemyPrefab("Thug", CombatEnitityMainManager.EnemyClassType.MaleThug);
        Game.Set(manager, "mSpawnSetup_SetLocations", new[] { new CombatEnitityMainManager.SpawningSetup { mSpawningLocation = door,
            mAllSpawnData = new[] { new CombatEnitityMainManager.SpawnData { mPrefabToSpawn = thug } } } });
        Game.Set(manager, "mSpawnSetup_LeftOfScreen", new CombatEnitityMainManager.SpawningSetup_SideOfCamera {
            mAllSpawnData = new[] { new CombatEnitityMainManager.SpawnData { mPrefabToSpawn = thug } } });
        GameObject controller = new GameObject("EnemySpawnController");
        controller.SetActive(false);
        Game.Set(controller.AddComponent<EnemySpawnController>(), "HowLongForEachSpawn", 0.5f);
        controller.SetActive(true);

        EnemyEnitity enemy = null;
        for (int i = 0; i < 600 && enemy == null; i++)
        {
            PlayerLoopDriver.Tick(1);
            var enemies = manager.GetListOfCombatEntity(TeamType.Enemy);
            enemy = enemies.Count > 0 ? (EnemyEnitity)enemies[0] : null;
        }
        Assert.NotNull(enemy);
        float cameraX = Camera.main.transform.position.x;
        Assert.InRange(enemy.transform.position.x, 7.5f, 8.6f);
        PlayerLoopDriver.Tick(1);
        Assert.IsType<AI_RunInFromOffscreen>(enemy.FsmAIBrain.GetCurrentState());
        Assert.Same(player, enemy._target);
        Assert.Equal(300, enemy.StartingStamina);

        for (int i = 0; i < 300 && enemy.FsmAIBrain.GetCurrentState() is AI_RunInFromOffscreen; i++)
            PlayerLoopDriver.Tick(1);
        Assert.IsNotType<AI_RunInFromOffscreen>(enemy.FsmAIBrain.GetCurrentState());
        Assert.True(enemy.transform.position.x - cameraX < enemy._AISetting.RunIntoTheScreenFromOffscreen_FromCamera);
    }
}
