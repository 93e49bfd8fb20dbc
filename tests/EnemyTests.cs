/*
 * Tests enemy behaviour inside a scene assembled by hand, with no scene assets: combat AI and
 * spawning, recruits and assists, player death and revival, screen locks and room spawn tables.
 * Each test first calls Room, which boots the game, fills missing boot data, loads the named
 * scene, lends the player choices to GlobalSettings, builds the floor, combat manager, spawn point
 * and UI, and then fires SceneLoader's load-finished callback. Enemies come from EnemyPrefab,
 * which puts the body, AI brain, input, nav agent, defense trigger and shadow together. Tests then
 * advance frames with PlayerLoopDriver.Tick, drive Rewired input and use Run to record FSM state
 * changes. Every change to a long-lived manager goes through Lend, and Dispose undoes those
 * changes in reverse order.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALLARIA;
using ReInput = Rewired.ReInput;
using Xunit;

// Enemy AI and spawning, recruits and assists, death and continue.
public class EnemyTests : System.IDisposable
{
    /// <summary>
    /// Restorers in the order their fields were lent. When Room runs twice in one test, the same
    /// field is lent twice: the second entry holds the first lent value and the first entry holds
    /// the pre-test value, so running them newest-first leaves the pre-test value in place.
    /// </summary>
    readonly System.Collections.Generic.List<System.Action> _undo = new System.Collections.Generic.List<System.Action>();

    // Sets a field of a manager that outlives the test, and puts the old value back when the test ends.
    internal void Lend(object target, string field, object value)
    {
        // Read before the write, so the closure restores the value the field had before this call
        // rather than the lent one.
        object held = Game.Get(target, field);
        // Registered before the write, so the field is put back even if the Set call below throws.
        _undo.Add(() => Game.Set(target, field, held));
        Game.Set(target, field, value);
    }

    public void Dispose()
    {
        // Reverse order. Each restorer undoes the one lend made after the restorers that have
        // already run, which unwinds repeated lends of the same field back to its oldest value.
        for (int i = _undo.Count - 1; i >= 0; i--)
            _undo[i]();
    }

    // A UI prefab's references: each serialized GameObject or component field holds a child of that kind,
    // the game's own widgets filled the same way.
    static T Widgets<T>(T ui, int depth = 0) where T : Component
    {
        // Walks the class chain from the concrete type up to MonoBehaviour without including it.
        // DeclaredOnly visits each field once, at the level that declares it, so private
        // serialized fields of base classes are filled too.
        for (System.Type t = ui.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Fields that already hold a Unity object are left alone, and so are fields Unity
                // would not serialize (non-public without SerializeField). Other serialized
                // fields, even ones with a non-object type, still get a child named after the
                // field.
                if (f.GetValue(ui) as Object != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    continue;
                // The child carries the field's name, so a prefab's references are rebuilt as a
                // tree of objects named after the fields that point at them.
                GameObject child = Child<Transform>(ui.gameObject, f.Name).gameObject;
                if (f.FieldType == typeof(GameObject))
                    f.SetValue(ui, child);
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                {
                    // A component the child already has, such as its Transform, is reused. Any
                    // other component type is added.
                    Component c = child.GetComponent(f.FieldType) ?? child.AddComponent(f.FieldType);
                    f.SetValue(ui, c);
                    // Recurses only into the game's own behaviours, those in Player's assembly,
                    // and at most two levels deep, so library components such as Image stay as
                    // they are and the fill ends at depth 2.
                    if (depth < 2 && c is MonoBehaviour && c.GetType().Assembly == typeof(Player).Assembly)
                        Widgets(c, depth + 1);
                }
            }
        }
        return ui;
    }

    /// <summary>
    /// Creates a new GameObject under parent. Passing false to SetParent keeps its local position,
    /// rotation and scale at identity relative to the parent, and the method returns the single
    /// component it adds.
    /// </summary>
    internal static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child.AddComponent<T>();
    }

    // What a combat entity's prefab holds beside its own component: body, animator, collider, team,
    // the sprite under "Avatar/Sprite" and the shadow.
    static GameObject Body(string name, TeamType team)
    {
        // Gravity is off, and the floor from Room carries the body: its collider below spans y 0
        // to 2, standing on the floor's top face at y 0.
        GameObject go = PlayerLoopDriver.CreatePrefab(name);
        go.AddComponent<Rigidbody>().useGravity = false;
        // An empty controller, so the Animator has a controller object without needing a clip
        // asset.
        go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        BoxCollider body = go.AddComponent<BoxCollider>();
        body.center = new Vector3(0, 1, 0);
        body.size = new Vector3(1, 2, 0.5f);
        go.AddComponent<Team>().TeamType = team;
        // Must be named "Avatar", because Shadow finds it by that name and stores it as the
        // entity's AvatarObject.
        Transform avatar = Child<Transform>(go, "Avatar");
        Child<RalleLio.SpriteComponent>(avatar.gameObject, "Sprite").sprite = new Sprite();
        return go;
    }

    static void Shadow(CombatEntity entity)
    {
        // Requires Body to have run first, since transform.Find returns null when the "Avatar"
        // child is missing.
        Game.Set(entity, "AvatarObject", entity.transform.Find("Avatar").gameObject);
        entity.ShadowObject = Child<RalleLio.SpriteComponent>(entity.gameObject, "Shadow").gameObject;
        entity.ShadowObject.GetComponent<RalleLio.SpriteComponent>().sprite = new Sprite();
    }

    internal static GameObject EnemyPrefab(string className, CombatEnitityMainManager.EnemyClassType type)
    {
        // The plain enemy case: the entity component is EnemyEnitity itself.
        return EnemyPrefab<EnemyEnitity>(className, type);
    }

    internal static GameObject EnemyPrefab<T>(string className, CombatEnitityMainManager.EnemyClassType type) where T : EnemyEnitity
    {
        GameObject go = Body(className, TeamType.Enemy);
        // Input and AI brain are added before the entity component T, so both already exist on the
        // object when T is added.
        go.AddComponent<EnemyInput>();
        go.AddComponent<Fsm_AIBrain>();
        EnemyEnitity e = go.AddComponent<T>();
        e.ClassName = className;
        e.ClassType = type;
        // A default AI setting. Tests that need a certain attack pattern replace it, as with
        // QuickAttacker.
        e._AISetting = ScriptableObject.CreateInstance<AISetting>();
        e.mNavMeshAgent = go.AddComponent<EnemyNavMeshAgent>();
        // A trigger 0.8 wide, slightly narrower than the 1-wide body collider but just as tall and
        // centred the same.
        BoxCollider defense = Child<BoxCollider>(go, "DefenseCollider");
        defense.isTrigger = true;
        defense.center = new Vector3(0, 1, 0);
        defense.size = new Vector3(0.8f, 2, 0.5f);
        defense.gameObject.AddComponent<DefenseCollider>();
        Shadow(e);
        return go;
    }

    void Resources_()
    {
        // The recruit manager's prefab lists every recruitable enemy: the thug's entry, should another prefab lack it.
        RecruitAndAssistManager recruits = RecruitAndAssistManager.Instance;
        // Only adds the entry when the lookup for MaleThug returns null. Lend then swaps the array
        // for the original again at Dispose, so the appended entry does not outlive the test.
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
    internal void Room(string scene, params PlayerCharacters[] girls)
    {
        // The same room with no extra scenery.
        Room(scene, null, girls);
    }

    // (scenery: what else the room's scene holds, built before the room starts)
    internal void Room(string scene, System.Action scenery, params PlayerCharacters[] girls)
    {
        // Order matters: boot, the summon entry and the death manager reset come first, then the
        // boot data, and only then the scene and the lent player settings.
        Game.Boot();
        Resources_();
        // Clears death state a previous test may have left, since the death manager outlives
        // tests.
        Singleton<PlayerDeathManager>.instance.Reset();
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
        // Player 0 is always the first girl. Player 1 keeps the current setting when only one girl
        // is given, but it is lent anyway so every test restores the same four fields.
        Lend(GlobalSettings.instance, "_player0Character", girls[0]);
        Lend(GlobalSettings.instance, "_player1Character", girls.Length > 1 ? girls[1] : GlobalSettings.instance.Player1Character);
        // Single player exactly when one girl is given. Two girls select PlayerBoth.
        Lend(GlobalSettings.instance, "_singlePlayer", girls.Length == 1);
        Lend(GlobalSettings.instance, "_activePlayer", girls.Length == 1 ? GlobalSettings.eActivePlayer.PlayerOneOnly : GlobalSettings.eActivePlayer.PlayerBoth);
        BoxCollider floor = new GameObject("Floor").AddComponent<BoxCollider>();
        // A box 100 wide, 1 high and 20 deep, centred half a unit down: its top face is at y 0 and
        // it spans x from -50 to 50.
        floor.center = new Vector3(0, -0.5f, 0);
        floor.size = new Vector3(100, 1, 20);
        new GameObject("CombatEnitityMainManager").AddComponent<CombatEnitityMainManager>();
        GameObject spawn = new GameObject("PlayerSpawnPoint");
        // P1 stands at the spawn point's origin and P2 one unit to her left. Both children exist
        // before PlayerSpawnPoint is added.
        Child<Transform>(spawn, "P1").localPosition = new Vector3(0, 0, 0);
        Child<Transform>(spawn, "P2").localPosition = new Vector3(-1, 0, 0);
        spawn.AddComponent<PlayerSpawnPoint>();
        GameplayUI();
        // Scenery is built before the load-finished callback, so whatever it adds is already in
        // the room when loading ends.
        scenery?.Invoke();
        Singleton<SceneLoader>.instance.OnLoadingSceneFinished();
        // One frame so the objects created above get their first update before the test goes on.
        PlayerLoopDriver.Tick(1);
    }

    // What the GameplayUI scene and the room's camera rig hold: the HUD, the continue menu, the iris, the camera.
    static void GameplayUI()
    {
        CameraTests.Rig();

        new GameObject("BackgroundDarken_Portraits").AddComponent<UnityEngine.UI.Image>();
        GameObject dialog = new GameObject("UI_DialogSystem");
        // Kept inactive while its fields are set. Unity runs Awake and OnEnable only once the
        // object becomes active, so those methods see the filled fields.
        dialog.SetActive(false);
        dialog.AddComponent<RectTransform>();
        UI_DialogSystem dialogs = dialog.AddComponent<UI_DialogSystem>();
        Game.Set(dialogs, "_characterText", Child<TMPro.TextMeshProUGUI>(dialog, "Text"));
        Game.Set(dialogs, "_characters", ScriptableObject.CreateInstance<Data_CharacterTickerDatabase>());
        Widgets(dialog.AddComponent<UI_PortraitDialogSystem>());
        dialog.SetActive(true);
        GameObject ui = new GameObject("GameplayUI");
        // Inactive for the same reason: the HUD, its player HUDs and the continue menu are wired
        // before any of them is enabled.
        ui.SetActive(false);
        ui.AddComponent<Canvas>();
        UI_HUDManager hud = ui.AddComponent<UI_HUDManager>();
        Game.Set(hud, "_playerHUDs", new[] { Widgets(Child<UI_HUD_Player>(ui, "P1")), Widgets(Child<UI_HUD_Player>(ui, "P2")) });
        Game.Set(hud, "_canvasGroup", ui.AddComponent<CanvasGroup>());
        // One HUD display per character value 0 to 3, each tagged with its character through the
        // cast.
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

    /// <summary>
    /// Acts are numbered from 1. For example, Stats("Thug", 300, 500) gives act 1 stamina 300 and
    /// act 2 stamina 500.
    /// </summary>
    internal static EnemyDataActStats Stats(string enemy, params int[] staminaPerAct)
    {
        EnemyDataActStats stats = ScriptableObject.CreateInstance<EnemyDataActStats>();
        stats.EnemyName = enemy;
        stats.ActStats = new System.Collections.Generic.List<EnemyDataActStats.ActStat>();
        for (int i = 0; i < staminaPerAct.Length; i++)
            stats.ActStats.Add(new EnemyDataActStats.ActStat { Act = i + 1, Stamina = staminaPerAct[i] });
        return stats;
    }

    // The room spawns table: for this room, per act, which enemy and how many.
    internal void RoomSpawns(string room, EnemyDataActStats stats, params int[] amountPerAct)
    {
        // Unlike Stats, acts here are numbered from 0. For example, RoomSpawns(room, stats, 2, 4)
        // makes act 0 spawn 2 of the enemy and act 1 spawn 4.
        EnemyDataRoomSpawns spawns = ScriptableObject.CreateInstance<EnemyDataRoomSpawns>();
        spawns.RoomName = room;
        spawns.ActSpawns = new System.Collections.Generic.List<EnemyDataRoomSpawns.ActSpawn>();
        for (int i = 0; i < amountPerAct.Length; i++)
        {
            var data = new EnemyDataRoomSpawns.EnemySpawnData { EnemyName = stats.EnemyName, SpawnAmount = amountPerAct[i] };
            spawns.ActSpawns.Add(new EnemyDataRoomSpawns.ActSpawn { Act = i, EnemySpawns = new System.Collections.Generic.List<EnemyDataRoomSpawns.EnemySpawnData> { data } });
        }
        EnemyData_RoomSpawns table = ScriptableObject.CreateInstance<EnemyData_RoomSpawns>();
        // The table knows only this one enemy's stats, and its single room entry is the one built
        // above.
        Game.Set(table, "_enemyStats", new[] { stats });
        Game.Set(table, "_loadedRoomSpawns", new System.Collections.Generic.List<EnemyDataRoomSpawns> { spawns });
        // The same table is lent for single player and for multiplayer, so any difference in
        // counts between one and two players comes from the spawning code, not from the data.
        Lend(EnemyDataRoomSpawns_Manager.Instance, "_singlePlayerRoomSpawn", table);
        Lend(EnemyDataRoomSpawns_Manager.Instance, "_multiPlayerRoomSpawn", table);
    }

    static AISetting QuickAttacker()
    {
        AISetting ai = ScriptableObject.CreateInstance<AISetting>();
        // The quick combo gets weight 1 and the attack-without-waiting percent is 1. The test
        // below waits for exactly that attack state.
        ai.AIAttackDetails_QuickCombo.Weight = 1;
        ai.Percent_AttackButNoWait = 1;
        return ai;
    }

    [Fact]
    public void SpawnedEnemyWalksToThePlayerAndAttacks()
    {
        Room("World_1_Hallway", PlayerCharacters.Kyoko);
        Player player = PlayerManager.Instance.PlayerOne;
        GameObject thug = EnemyPrefab("Thug", CombatEnitityMainManager.EnemyClassType.MaleThug);
        thug.GetComponent<EnemyEnitity>()._AISetting = QuickAttacker();
        // One thug in act 0. Its stats give act 1 stamina 300, which is the StartingStamina the
        // test expects.
        RoomSpawns("World_1_Hallway", Stats("Thug", 300, 500), 1);

        Transform door = new GameObject("Door").transform;
        // The door is 4 units to the player's right, and the thug enters from it moving left.
        door.position = new Vector3(4, 0, 0);
        var location = new CombatEnitityMainManager.SpawningSetup { mSpawningLocation = door, mHowToEnter = CombatEnitityMainManager.HowToEnter.MoveLeft,
            mAllSpawnData = new[] { new CombatEnitityMainManager.SpawnData { mPrefabToSpawn = thug } } };
        Game.Set(CombatEnitityMainManager.GetInstance(), "mSpawnSetup_SetLocations", new[] { location });
        GameObject controller = new GameObject("EnemySpawnController");
        // The spawn controller is inactive while its spawn interval is set to 0.5, so the value is
        // in place when it starts.
        controller.SetActive(false);
        Game.Set(controller.AddComponent<EnemySpawnController>(), "HowLongForEachSpawn", 0.5f);
        controller.SetActive(true);

        EnemyEnitity enemy = null;
        var states = new System.Collections.Generic.List<string>();
        // At most 900 frames. The loop stops on the first frame the first enemy's brain is in the
        // quick combo state.
        for (int i = 0; i < 900 && !(enemy != null && enemy.FsmAIBrain.GetCurrentState() is AI_DoAttack_QuickCombo); i++)
        {
            PlayerLoopDriver.Tick(1);
            var enemies = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy);
            enemy = enemies.Count > 0 ? (EnemyEnitity)enemies[0] : null;
            string state = enemy != null ? enemy.FsmAIBrain.GetCurrentState()?.GetType().Name : null;
            // Records a state only when it differs from the last one recorded, giving the sequence
            // of distinct states.
            if (state != null && (states.Count == 0 || states[states.Count - 1] != state))
                states.Add(state);
        }
        Assert.NotNull(enemy);
        Assert.Equal(300, enemy.StartingStamina);
        Assert.Contains("AI_MoveToAttackRange", states);
        Assert.IsType<AI_DoAttack_QuickCombo>(enemy.FsmAIBrain.GetCurrentState());
        Assert.Same(player, enemy._target);
        // The attack is expected from about a body-width away: between 0.95 and 1.55 units apart
        // along x.
        Assert.InRange(Mathf.Abs(enemy.transform.position.x - player.transform.position.x), 0.95f, 1.55f);
    }

    /// <summary>
    /// Advances frames and lists the FSM's states with consecutive repeats collapsed and null
    /// states skipped. For example, frames reading A, A, B, A give A, B, A.
    /// </summary>
    static System.Collections.Generic.List<string> Run(Fsm fsm, int frames)
    {
        var states = new System.Collections.Generic.List<string>();
        for (int i = 0; i < frames; i++)
        {
            PlayerLoopDriver.Tick(1);
            string state = fsm.GetCurrentState()?.GetType().Name;
            if (state != null && (states.Count == 0 || states[states.Count - 1] != state))
                states.Add(state);
        }
        return states;
    }

    internal static EnemyEnitity Thug(Vector3 position)
    {
        // Each call builds a fresh prefab and places an instance of it at the given position.
        EnemyEnitity thug = Object.Instantiate(EnemyPrefab("Thug", CombatEnitityMainManager.EnemyClassType.MaleThug)).GetComponent<EnemyEnitity>();
        thug.transform.position = position;
        return thug;
    }

    [Fact]
    public void LastPlayerDiesLosesAQuarterOfHerMoneyAndCanQuitToTheMainMenu()
    {
        Room("World_1_Hallway", PlayerCharacters.Kyoko);
        Player player = PlayerManager.Instance.PlayerOne;
        // Starting with 100, she keeps 75 after losing a quarter, which is what the assertion
        // below checks.
        PlayerGlobalInventory.instance.PlayerInventories[(int)PlayerCharacters.Kyoko].Money = 100;
        // The thug stays 10 units away, and its brain is switched off after two frames so it
        // cannot act.
        EnemyEnitity thug = Thug(new Vector3(10, 0, 0));
        PlayerLoopDriver.Tick(2);
        thug.FsmAIBrain.enabled = false;

        // Damage equal to her whole stamina.
        player.DamageEvent(new DamageInfo(thug, player.Stamina));
        var states = Run(player.Fsm, 900);

        // The five death states must follow in order from the first PlayerDeathFall. Any states
        // recorded before it are ignored.
        Assert.Equal(new[] { "PlayerDeathFall", "PlayerDeathLie", "PlayerDeathLie_SpawningAngel", "PlayerDeathLie_Down", "PlayerFadeout" },
            states.GetRange(states.IndexOf("PlayerDeathFall"), 5));
        Assert.Equal(75f, PlayerGlobalInventory.instance.PlayerInventories[(int)PlayerCharacters.Kyoko].Money);
        GameObject menu = (GameObject)Game.Get(Singleton<UI_ContinueOrExit>.instance, "_menu");
        Assert.True(menu.activeSelf);

        // Down for two frames moves the menu's selection. Jump for one frame confirms it, which
        // closes the menu with Continue not selected.
        ReInput.players.GetPlayer(0).SetAxis("MoveVertical", -1);
        PlayerLoopDriver.Tick(2);
        ReInput.players.GetPlayer(0).SetAxis("MoveVertical", 0);
        ReInput.players.GetPlayer(0).SetButton("Jump", true);
        PlayerLoopDriver.Tick(1);
        ReInput.players.GetPlayer(0).SetButton("Jump", false);
        Assert.False(menu.activeSelf);
        Assert.False(Singleton<UI_ContinueOrExit>.instance.IsContinueSelected());
        // Waits up to 900 frames for the main menu, then 60 more so the scene loading can finish.
        for (int i = 0; i < 900 && SceneManager.GetActiveScene().name != "MainMenu"; i++)
            PlayerLoopDriver.Tick(1);
        PlayerLoopDriver.Tick(60);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.False(Singleton<SceneLoader>.instance._isSceneLoading);
    }

    // The beaten enemy shows the XP it gives, blinks out and is removed.
    [Fact]
    public void ScreenLockHoldsTheRoomUntilItsEnemiesAreDefeated()
    {
        Room("World_1_Hallway", PlayerCharacters.Kyoko);
        Player player = PlayerManager.Instance.PlayerOne;
        EnemyEnitity thug = Thug(new Vector3(6, 0, 0));
        thug.EXPToGive = 5;
        // Built inactive so its walls, required kill count of one and starter trigger are set
        // before it runs. The 2 by 4 by 4 trigger at the origin covers the player at P1.
        GameObject room = new GameObject("ScreenLock");
        room.SetActive(false);
        ScreenLock screenLock = room.AddComponent<ScreenLock>();
        GameObject wall = Child<Transform>(room, "Wall").gameObject;
        Game.Set(screenLock, "m_Walls", new[] { wall });
        Game.Set(screenLock, "m_iRequiredKills", 1);
        BoxCollider trigger = Child<BoxCollider>(room, "Starter");
        trigger.isTrigger = true;
        trigger.size = new Vector3(2, 4, 4);
        trigger.gameObject.AddComponent<ScreenLockDefaultStarter>();
        room.SetActive(true);
        EnemySpawnController spawner = new GameObject("EnemySpawnController").AddComponent<EnemySpawnController>();
        var changes = new System.Collections.Generic.List<ScreenLock.State>();
        // Records the target state of every change, in order.
        screenLock.m_OnStateChanged += (from, to) => changes.Add(to);
        PlayerLoopDriver.Tick(5);

        Assert.Same(screenLock, ScreenLock.Instance);
        Assert.Equal(ScreenLock.State.Running, screenLock.GetState);
        Assert.True(wall.activeSelf);
        // The screen lock does not start spawning by itself: the spawner has spawned nothing yet.
        Assert.Equal(0, spawner.GetSpawnCount());

        // Game.Thrown is emptied here and checked to be empty once the defeat has played out.
        Game.Thrown.Clear();
        player.CurrentMove = ScriptableObject.CreateInstance<MoveDescription>();
        // Damage equal to the thug's whole stamina, with a MoveDescription set as the player's
        // current move.
        thug.DamageEvent(new DamageInfo(player, thug.Stamina));
        DamageText xp = null;
        for (int i = 0; i < 300 && xp == null; i++)
        {
            PlayerLoopDriver.Tick(1);
            xp = Object.FindObjectOfType<DamageText>();
        }
        Assert.Equal("EXP: 5", xp.GetTextMeshPro().text);
        // 90 more frames for the lock to unlock and finish after the one required kill.
        PlayerLoopDriver.Tick(90);

        Assert.Equal(new[] { ScreenLock.State.Running, ScreenLock.State.Unlocked, ScreenLock.State.Finished }, changes);
        Assert.False(wall.activeSelf);
        Assert.Null(ScreenLock.Instance);
        // Up to 1200 frames for the beaten thug to be destroyed. Unity's == reports a destroyed
        // object as null.
        for (int i = 0; i < 1200 && thug != null; i++)
            PlayerLoopDriver.Tick(1);
        Assert.True(thug == null);
        Assert.Empty(Game.Thrown);
    }

    // A beaten enemy's coins fall to the floor and Kyoko, walking over them, picks up every one, also when the pool's
    // coins are used again: here after the last room's coins fell a long way off its floor's edge.
    [Fact]
    public void ABeatenEnemysCoinsArePickedUpInFullInEveryRoom()
    {
        Room("World_1_Hallway", PlayerCharacters.Kyoko);
        // At x 60 the thug is 10 units past the floor's right edge at x 50, so its coins fall with
        // nothing under them. The 300 frames let them fall before the next room reuses the pool.
        Thug(new Vector3(60, 0, 0)).SpawnItems();
        PlayerLoopDriver.Tick(300);

        // A second Room in the same test. Its lends stack on the first room's lends, and Dispose
        // unwinds both.
        Room("World_1_Hallway", PlayerCharacters.Kyoko);
        Player kyoko = PlayerManager.Instance.PlayerOne;
        PlayerFullInventory bag = PlayerGlobalInventory.instance.PlayerInventories[(int)PlayerCharacters.Kyoko];
        float money = bag.Money;
        EnemyEnitity thug = Thug(new Vector3(3, 0, 0));
        // With 4.5 worth of coins, her money must rise by exactly 4.5 once all coins are picked
        // up.
        thug._ValueOfCoinsDropped = 4.5f;
        thug.EXPToGive = 0;     // no level-up (the room holds no level-up HUD)
        PlayerLoopDriver.Tick(2);
        thug.FsmAIBrain.enabled = false;
        kyoko.CurrentMove = ScriptableObject.CreateInstance<MoveDescription>();
        Game.Thrown.Clear();
        thug.DamageEvent(new DamageInfo(kyoko, thug.Stamina));
        PlayerLoopDriver.Tick(120);
        // 90 frames walking right carry her past x 4, over the spot where the coins fall from the
        // thug at x 3.
        ReInput.players.GetPlayer(0).SetAxis("MoveHorizontal", 1);
        PlayerLoopDriver.Tick(90);
        ReInput.players.GetPlayer(0).SetAxis("MoveHorizontal", 0);
        PlayerLoopDriver.Tick(30);
        Assert.True(kyoko.transform.position.x > 4f);
        Assert.Equal(money + 4.5f, bag.Money);
        Assert.Empty(Game.Thrown);
    }

    [Fact]
    public void PassiveEnemiesWakeWhenAPlayerWalksIntoTheirTrigger()
    {
        Room("World_1_Hallway", PlayerCharacters.Kyoko);
        GameObject prefab = EnemyPrefab("Thug", CombatEnitityMainManager.EnemyClassType.MaleThug);
        // Set on the prefab, so the instance starts in the passive idle loop.
        prefab.GetComponent<EnemyEnitity>()._StartAsPassiveIdle = true;
        EnemyEnitity thug = Object.Instantiate(prefab).GetComponent<EnemyEnitity>();
        thug.transform.position = new Vector3(6, 0, 0);
        GameObject group = new GameObject("Group");
        // The group is inactive while its enemy list is set. Its trigger first sits at x 20, away
        // from the player, so the thug stays passive.
        group.SetActive(false);
        BoxCollider trigger = group.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(2, 4, 4);
        Game.Set(group.AddComponent<GroupEnemyPassiveToActiveTrigger_IsTrigger>(), "_AllEnemies", new[] { thug });
        group.transform.position = new Vector3(20, 0, 0);
        group.SetActive(true);
        PlayerLoopDriver.Tick(30);
        Assert.True(thug.Fsm.IsCurrentState<EnemyPassiveIdle_Loop>());

        // Moving the trigger to the origin puts it over the player and wakes the thug.
        group.transform.position = Vector3.zero;
        var states = Run(thug.Fsm, 120);

        // After the loop states, the next two must be the transition and then EnemyIdle. Waking
        // also clears the passive flag.
        Assert.Equal(new[] { "EnemyPassiveIdle_Transition", "EnemyIdle" }, states.SkipWhile(st => st == "EnemyPassiveIdle_Loop").Take(2));
        Assert.False(thug._StartAsPassiveIdle);
    }

    // A button press; Player reads Recruit (a button-down of Update) in FixedUpdate, so a press on a frame
    // without a physics step is missed, as in the game: the player presses again.
    internal static void Press(string button, System.Func<bool> done)
    {
        // Up to three press-and-release cycles of two frames each. It stops as soon as done
        // returns true, and done is checked before each press, so nothing is pressed if done is
        // already true.
        for (int i = 0; i < 3 && !done(); i++)
        {
            ReInput.players.GetPlayer(0).SetButton(button, true);
            PlayerLoopDriver.Tick(1);
            ReInput.players.GetPlayer(0).SetButton(button, false);
            PlayerLoopDriver.Tick(1);
        }
    }

    [Fact]
    public void BeggingEnemyIsRecruitedAndLaterSummonedOnThePlayersTeam()
    {
        Room("World_1_Hallway", PlayerCharacters.Kyoko);
        Player player = PlayerManager.Instance.PlayerOne;
        EnemyEnitity thug = Thug(new Vector3(3, 0, 0));
        PlayerLoopDriver.Tick(2);
        thug.FsmAIBrain.enabled = false;
        player.CurrentMove = ScriptableObject.CreateInstance<MoveDescription>();

        // Beaten below a quarter of its stamina, the last enemy begs.
        thug.DamageEvent(new DamageInfo(player, thug.Stamina - 10));
        Assert.Contains("EnemyBegging", Run(thug.Fsm, 120));

        // The player walks into it and grabs it, then presses Recruit.
        thug.transform.position = player.transform.position + new Vector3(0.9f, 0, 0);
        thug.Facing.FaceLeft();
        ReInput.players.GetPlayer(0).SetAxis("MoveHorizontal", 1);
        PlayerLoopDriver.Tick(5);
        ReInput.players.GetPlayer(0).SetAxis("MoveHorizontal", 0);
        Assert.True(player.Fsm.IsCurrentState<PlayerMasterIdle>());
        Press("Recruit", () => thug.Fsm.IsCurrentState<EnemyRecruit>());

        Assert.True(thug.Fsm.IsCurrentState<EnemyRecruit>());
        Assert.Equal(CombatEnitityMainManager.EnemyClassType.MaleThug, player._playerRecruit.GetEnemyClassType());
        Assert.Equal((int)CombatEnitityMainManager.EnemyClassType.MaleThug, PersistentData.Instance.Recruit_Type.Get("Kyoko"));
        // Recruiting stores the thug's class and a health of 3 under Kyoko's name in persistent
        // data, unlocks its first variation and puts her recruit on cooldown.
        Assert.Equal(3, PersistentData.Instance.Recruit_Health.Get("Kyoko"));
        Assert.True(PersistentData.Instance.IsRecruitUnlocked(CombatEnitityMainManager.EnemyClassType.MaleThug, CharacterVariationTypes.Variation1));
        Assert.Equal(PlayerRecruit.RecruitState.OnCooldown, player._playerRecruit.State);

        // The phone's recruits screen shows the thug unlocked.
        GameObject phone = new GameObject("RecruitsScreen");
        // Built inactive so the option's widgets, dot, locked material and selectable list are set
        // before the screen starts. Reset then redraws the option from persistent data.
        phone.SetActive(false);
        UI_PhoneScreen_Recruits screen = phone.AddComponent<UI_PhoneScreen_Recruits>();
        UI_RecruitOption option = Widgets(Child<UI_InputSelectable>(phone, "Thug").gameObject.AddComponent<UI_RecruitOption>());
        option.EnemyType = CombatEnitityMainManager.EnemyClassType.MaleThug;
        Game.Set(option, "_altDots", new[] { Child<UnityEngine.UI.Image>(option.gameObject, "Dot") });
        Game.Set(option, "_lockedMaterial", new Material((Shader)null));
        Game.Set(screen, "_selectables", new System.Collections.Generic.List<UI_InputSelectable> { option.GetComponent<UI_InputSelectable>() });
        phone.SetActive(true);
        screen.Reset();
        Assert.Null(((UnityEngine.UI.Image)Game.Get(option, "_characterImage")).material);
        Assert.True(((RectTransform)Game.Get(option, "_altSelectedDot")).gameObject.activeSelf);

        // Once the cooldown is over, Recruit summons it as an assist on the player's team.
        for (int i = 0; i < 1200 && player._playerRecruit.State != PlayerRecruit.RecruitState.Idle; i++)
            PlayerLoopDriver.Tick(1);
        Assert.Equal(PlayerRecruit.RecruitState.Idle, player._playerRecruit.State);
        Press("Recruit", () => player._playerRecruit._EnemySummon != null);
        EnemyEnitity assist = player._playerRecruit._EnemySummon;
        Assert.NotNull(assist);
        // The assist is a new entity on the player's team, not the recruited thug.
        Assert.NotSame(thug, assist);
        Assert.Equal(TeamType.Player, assist.Team.TeamType);
        Assert.Contains(assist, CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Player));
        Assert.True(assist.IsRecruitAssistEntity());
        // 60 frames for the assist's jump-in to finish, after which it must be within 3 units of
        // her along x.
        Run(assist.Fsm, 60);
        Assert.True(assist.IsRecruitJumpInFinish);
        Assert.InRange(Mathf.Abs(assist.transform.position.x - player.transform.position.x), 0f, 3f);
    }

    [Fact]
    public void NpcHeadsForAFreeWaypointAndTurnsToWhoeverHitsIt()
    {
        Room("World_1_Hallway", PlayerCharacters.Kyoko);
        Player player = PlayerManager.Instance.PlayerOne;
        GameObject prefab = EnemyPrefab<NPCEntity>("Student", CombatEnitityMainManager.EnemyClassType.Nothing);
        prefab.GetComponent<NPCEntity>()._WhatActionDoesNPCTake = NPCEntity.NPC_Actions.SpecialWayPoint;
        GameObject waypoints = new GameObject("NPC_WayPoints");
        waypoints.SetActive(false);
        NPC_WayPoint_SingleLocation point = Child<NPC_WayPoint_SingleLocation>(waypoints, "Point");
        // The only waypoint is at x -2, right of the NPC at x -6, so heading there means a
        // horizontal direction of 1.
        point.transform.position = new Vector3(-2, 0, 0);
        waypoints.AddComponent<NPC_WayPointsMainController>();
        waypoints.SetActive(true);
        NPCEntity npc = Object.Instantiate(prefab).GetComponent<NPCEntity>();
        npc.transform.position = new Vector3(-6, 0, 0);

        PlayerLoopDriver.Tick(180);

        // It claims the free waypoint and heads for it (the walk itself is the clip's root motion).
        Assert.Same(npc, point._CurrentlyOwnedBy);
        Assert.IsType<NPC_AI_MoveToPoints>(npc.FsmAIBrain.GetCurrentState());
        Assert.Equal(1, npc.CombatInput.HorizontalDir);
        // Although it is built from the enemy prefab, the NPC is not listed among the enemies.
        Assert.DoesNotContain(npc, CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy));

        // Turned to face left first, so the facing sign of 1 after the hit shows it turned right,
        // toward the player who hit it.
        npc.Facing.FaceLeft();
        player.CurrentMove = ScriptableObject.CreateInstance<MoveDescription>();
        npc.DamageEvent(new DamageInfo(player, 10));
        PlayerLoopDriver.Tick(2);
        Assert.True(npc.Fsm.IsCurrentState<NPCHitReaction>());
        Assert.Equal(1, npc.Facing.FacingSign);
        // The 10 damage does not lower its stamina.
        Assert.Equal(npc.StartingStamina, npc.Stamina);
    }

    [Fact]
    public void DownedPlayerIsRevivedByHerPartnersHit()
    {
        Room("World_1_Hallway", PlayerCharacters.Kyoko, PlayerCharacters.Misako);
        Player downed = PlayerManager.Instance.PlayerOne;
        Player partner = PlayerManager.Instance.PlayerTwo;
        PlayerGlobalInventory.instance.PlayerInventories[(int)PlayerCharacters.Kyoko].Money = 100;
        EnemyEnitity thug = Thug(new Vector3(10, 0, 0));
        PlayerLoopDriver.Tick(2);
        thug.FsmAIBrain.enabled = false;

        downed.DamageEvent(new DamageInfo(thug, downed.Stamina));
        for (int i = 0; i < 600 && !downed.Fsm.IsCurrentState<PlayerDeathLie_Down>(); i++)
            PlayerLoopDriver.Tick(1);
        Assert.True(downed.PlayerDeath.IsDying());

        partner.CurrentMove = ScriptableObject.CreateInstance<MoveDescription>();
        // A hit marked to revive. ValidateHit must accept it before the revive states can follow.
        partner.CurrentMove.DamageInfo = new DamageInfo(partner, 10) { _ToRevivePlayer = true };
        Assert.True(downed.ValidateHit(partner.Collider, downed.Collider, partner, downed));
        var states = Run(downed.Fsm, 120);
        Assert.Equal(new[] { "PlayerDeathLie_GetHit", "PlayerResurrect" }, states.GetRange(0, 2));
        Assert.False(downed.IsDead);
        Assert.False(downed.PlayerDeath.IsDying());
        // She comes back with half her starting stamina, and her money stays at 100, unlike the
        // last-player death that costs a quarter.
        Assert.Equal(downed.StartingStamina / 2, downed.Stamina);
        Assert.Equal(100f, PlayerGlobalInventory.instance.PlayerInventories[(int)PlayerCharacters.Kyoko].Money);
    }

    // The room's spawns follow the last completed act (clamped to the last act listed), half again as
    // many with two players, and none while enemies placed in the room still stand.
    [Fact]
    public void RoomSpawnsFollowTheCompletedActAndThePlayerCount()
    {
        // Two act-complete events, act 1 and act 2, each firing at most once. They are lent to the
        // act tracker, and their called state is cleared at Dispose before the tracker gets its
        // old events back.
        RCG_Event[] acts = new RCG_Event[2];
        for (int i = 0; i < 2; i++)
        {
            acts[i] = ScriptableObject.CreateInstance<RCG_Event>();
            acts[i].EventName = "EnemyTests_Act" + (i + 1) + "Complete";
            acts[i].MaxFires = 1;
        }
        Lend(Singleton<ActTracker>.instance, "_actCompleteEvents", acts);
        _undo.Add(() => EventManager.instance.RemoveCalledEvents(acts));
        {
            // Builds a fresh single-enemy room whose table spawns 2 in act 0 and 4 in act 1, then
            // reads the new spawn controller's remaining count after one frame.
            int SpawnsLeft(params PlayerCharacters[] girls)
            {
                Room("World_1_Hallway", girls);
                RoomSpawns("World_1_Hallway", Stats("Thug", 300), 2, 4);
                EnemySpawnController controller = new GameObject("EnemySpawnController").AddComponent<EnemySpawnController>();
                PlayerLoopDriver.Tick(1);
                return controller.RoomSpawn_GetSpawnLeft();
            }

            // No act completed: act 0, 2 spawns. After act 1 completes: 4. Two players: 4 plus
            // half of 4, which is 6. After act 2: there is no act 2 entry, so the last listed act
            // gives 4.
            Assert.Equal(2, SpawnsLeft(PlayerCharacters.Kyoko));
            EventManager.instance.CallEvent(acts[0]);
            Assert.Equal(4, SpawnsLeft(PlayerCharacters.Kyoko));
            Assert.Equal(6, SpawnsLeft(PlayerCharacters.Kyoko, PlayerCharacters.Misako));
            EventManager.instance.CallEvent(acts[1]);
            Assert.Equal(4, SpawnsLeft(PlayerCharacters.Kyoko));

            // A thug placed in the room from the last SpawnsLeft call. While it stands, a new
            // controller has nothing left to spawn.
            Thug(new Vector3(8, 0, 0));
            EnemySpawnController standing = new GameObject("EnemySpawnController").AddComponent<EnemySpawnController>();
            PlayerLoopDriver.Tick(1);
            Assert.Equal(0, standing.RoomSpawn_GetSpawnLeft());
        }
    }
}
