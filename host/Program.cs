// The start: plays the Unity player's part and nothing more. It registers the boot assets that the game's
// files name (Resources "RequiredAssets"), runs the [RuntimeInitializeOnLoadMethod] methods, creates the
// first scene's InitialLoader, then drives frames until Application.Quit or the frame count given.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
        Boot.Start(Path.Combine(Path.GetTempPath(), "rcg-host"));
        PlayerLoopDriver.Tick(frames);
        Debug.Log("Host: stopped after " + Time.frameCount + " frames in scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        return 0;
    }
}

public static class Boot
{
    // The prefabs of RequiredAssets: each a GameObject named as the game names it, holding its manager.
    static readonly string[] Managers =
    {
        "SceneLoader", "PlayerManager", "PlayerDeathManager", "InventoryDatabase", "PlayerGlobalInventory", "PlayerAttributes",
        "ActTracker", "UI_Saving", "UI_CorruptSave", "AchievementTracker", "EventManager", "SteamInit", "PlayerMoves",
        "SessionManager", "PS4TrophyManager", "UI_Debug_EnemyDeathMessages",
        "UI_SceneTransitioner", "HitstopManager", "GameplayTweaks", "RumbleDefs", "BusStopData", "MapDataManager",
        "RCGAnalytics", "AudioBankLoader",
    };

    // Registers Resources "RequiredAssets" and starts the game as the player does; save data lives in dataPath.
    public static void Start(string dataPath)
    {
        Directory.CreateDirectory(dataPath);
        Application.SetPersistentDataPath(dataPath);
        RegisterRequiredAssets();
        RegisterResources();
        PlayerLoopDriver.Boot();
        new GameObject("InitialLoader").AddComponent<InitialLoader>();
    }

    public static void RegisterRequiredAssets()
    {
        RequiredAssets required = ScriptableObject.CreateInstance<RequiredAssets>();
        required.RewiredInput = Prefab("RewiredInput", "Rewired.InputManager");
        required.RCGAudio = Prefab("RCGAudio", "RCGAudio");
        required.MusicManager = Prefab("MusicManager", "MusicManager");
        required.GlobalSettings = Prefab("GlobalSettings", "GlobalSettings");
        required.Localization = Prefab("Localization", "Localizer");
        Set(required.Localization.GetComponent<Localizer>(), "_database", ScriptableObject.CreateInstance<Data_LocalizationDatabase>());
        required.Assets = Array.ConvertAll(Managers, m => Prefab(m, m));
        FillPrefabData(required.Assets);

        GameObject holder = PlayerLoopDriver.CreatePrefab("RequiredAssets");
        holder.AddComponent<LoadRequiredAssetsGameObject>()._RequriedAsset = required;
        Resources.Register("RequiredAssets", holder);
    }

    // What the managers' prefabs hold, in its plainest working form: the item databases (one basic move per
    // girl, nothing else), four girls' inventories, empty move lists, and the scenes the code names.
    static void FillPrefabData(GameObject[] prefabs)
    {
        Data_InventoryDatabase[] databases = Array.ConvertAll(new[] { InventoryItemTypes.Equip, InventoryItemTypes.Move,
            InventoryItemTypes.QuestItem, InventoryItemTypes.Quest, InventoryItemTypes.Useable }, Database);
        for (int i = 0; i < 4; i++)
            databases[1].ItemList.Add(Item<Data_MovesItem>(((PlayerCharacters)i) + "_Move", InventoryItemTypes.Move));
        Data_AllInventoryDatabases allItems = ScriptableObject.CreateInstance<Data_AllInventoryDatabases>();
        allItems.Databases = databases;

        foreach (GameObject prefab in prefabs)
        {
            switch (prefab.name)
            {
                case "PlayerAttributes":
                    // The effect managers read the attributes beside them on this prefab.
                    prefab.AddComponent<VALLARIA.PlayerEquipEffectManager>();
                    prefab.AddComponent<VALLARIA.PlayerUseableEffectManager>();
                    prefab.AddComponent<TutorialTrigger>();
                    VALLARIA.PlayerAttributes attributes = prefab.GetComponent<VALLARIA.PlayerAttributes>();
                    attributes.Players = Array.ConvertAll(new int[4], _ => new VALLARIA.PlayerAttributes.Attributes());
                    attributes.AttributeData = LevelTable();
                    break;
                case "PlayerManager":
                    prefab.AddComponent<TutorialTrigger>();
                    break;
                case "SessionManager":
                    Set(prefab.GetComponent<SessionManager>(), "_mainMenuScene", "MainMenu");
                    break;
                case "RumbleDefs":
                    // One preset per use, each on its own child as the prefab holds them.
                    foreach (System.Reflection.FieldInfo preset in typeof(RumbleDefs).GetFields())
                    {
                        RumbleAttachmentData data = Child<RumbleAttachmentData>(prefab, preset.Name);
                        data.intensity = 0.5f;
                        data.duration = 0.25f;
                        preset.SetValue(prefab.GetComponent<RumbleDefs>(), data);
                    }
                    break;
                case "PlayerMoves":
                    PlayerMovesData moves = ScriptableObject.CreateInstance<PlayerMovesData>();
                    moves.Characters = Array.ConvertAll(new string[4], _ => new PlayerMovesData.CharacterContainer());
                    Set(prefab.GetComponent<PlayerMoves>(), "_playerMovesData", moves);
                    break;
                case "InventoryDatabase":
                    InventoryDatabase database = prefab.GetComponent<InventoryDatabase>();
                    Set(database, "_equips", databases[0]);
                    Set(database, "_moves", databases[1]);
                    Set(database, "_questRequired", databases[2]);
                    Set(database, "_quests", databases[3]);
                    Set(database, "_useables", databases[4]);
                    break;
                case "PlayerGlobalInventory":
                    PlayerGlobalInventory inventory = prefab.GetComponent<PlayerGlobalInventory>();
                    Set(inventory, "_allItems", allItems);
                    prefab.AddComponent<QuestManager>().QuestInventory = Inventory(prefab, InventoryItemTypes.Quest, 16);
                    inventory.PlayerInventories = new PlayerFullInventory[4];
                    for (int i = 0; i < 4; i++)
                    {
                        GameObject holder = new GameObject(((PlayerCharacters)i) + "Inventory");
                        holder.transform.SetParent(prefab.transform);
                        inventory.PlayerInventories[i] = new PlayerFullInventory
                        {
                            BelongsTo = (PlayerCharacters)i,
                            UseablesInventory = Inventory(holder, InventoryItemTypes.Useable, 4),
                            EquipInventory = Inventory(holder, InventoryItemTypes.Equip, 4),
                            MoveInventory = Inventory(holder, InventoryItemTypes.Move, 32),
                        };
                    }
                    break;
                case "SceneLoader":
                    Set(prefab.GetComponent<SceneLoader>(), "_allScenes", new System.Collections.Generic.List<SceneLoader.RCGScene>(
                        Array.ConvertAll(Scenes, s => new SceneLoader.RCGScene { SceneName = s, CinematicName = "", IsFrontEnd = s == "MainMenu" })));
                    break;
                case "UI_SceneTransitioner":
                    UI_SceneTransitioner transitioner = prefab.GetComponent<UI_SceneTransitioner>();
                    foreach (string image in new[] { "_backgroundImage", "_flashbackImage", "_loadingIcon" })
                        Set(transitioner, image, Child<UnityEngine.UI.Image>(prefab, image));
                    foreach (string text in new[] { "_loadingText", "_displayText" })
                        Set(transitioner, text, Child<TMPro.TextMeshProUGUI>(prefab, text));
                    Set(transitioner, "_transitionCamera", Child<Camera>(prefab, "_transitionCamera"));
                    Set(transitioner, "_fadeTime", 0.5f);
                    Set(transitioner, "_fadeCurve", AnimationCurve.EaseInOut(0, 0, 1, 1));
                    break;
                case "UI_Saving":
                case "UI_CorruptSave":
                    Child<CanvasGroup>(prefab, "Canvas");
                    break;
                case "AchievementTracker":
                    prefab.GetComponent<AchievementTracker>().PreloadAchievements();
                    break;
                case "RCGAnalytics":
                    GameObject analytics = PlayerLoopDriver.CreatePrefab("GoogleAnalytics");
                    analytics.AddComponent<GoogleAnalyticsV4>();
                    Set(prefab.GetComponent<RCGAnalytics>(), "_googleAnalyticsPrefab", analytics);
                    break;
            }
        }
    }

    // Gives each empty component or GameObject reference of a prefab's component a child holding it (its sprite,
    // its shadow...), as the prefab does.
    static T Wire<T>(T component) where T : Component
    {
        for (Type t = component.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
            {
                bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                if (!serialized || f.GetValue(component) != null || f.FieldType.IsAbstract)
                    continue;
                if (f.FieldType == typeof(GameObject))
                    f.SetValue(component, Child<Transform>(component.gameObject, f.Name).gameObject);
                else if (typeof(Component).IsAssignableFrom(f.FieldType))
                    f.SetValue(component, Child<Transform>(component.gameObject, f.Name).gameObject.AddComponent(f.FieldType));
            }
        }
        return component;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child.AddComponent<T>();
    }

    // The prefabs that the code loads from Resources by path.
    static void RegisterResources()
    {
        GameObject coin = PlayerLoopDriver.CreatePrefab("MoneyObject");
        coin.AddComponent<Rigidbody>();
        VALLARIA.InteractEntity_DropV2 drop = Wire(coin.AddComponent<VALLARIA.InteractEntity_DropV2>());
        Set(drop, "_autoInteract", true);
        Set(drop, "ColliderMain", coin.AddComponent<BoxCollider>());
        GameObject pool = PlayerLoopDriver.CreatePrefab("MoneyObjectPool");
        Set(pool.AddComponent<MoneyObjectPool>(), "_PrefabMoneyObject", coin);
        Resources.Register("Prefab/MoneyObjectPool", pool);
    }

    // The girls' level table: level n needs 10n XP; stamina grows every level, luck every second one.
    static VALLARIA.PlayerData_Attributes LevelTable()
    {
        VALLARIA.PlayerData_Attributes.LoadedPlayerAttribute[] stats = new VALLARIA.PlayerData_Attributes.LoadedPlayerAttribute[30];
        for (int i = 0; i < stats.Length; i++)
            stats[i] = new VALLARIA.PlayerData_Attributes.LoadedPlayerAttribute
            {
                Level = i + 1, StaminaLevel = i + 1, StaminaValue = 100 + 10 * i, SpecialLevel = 1, SpecialValue = 50,
                AgilityLevel = 1, AgilityValue = 1f, WeaponsLevel = 1, WeaponsValue = 1f, AttackLevel = 1, AttackValue = 1f,
                LuckLevel = 1 + i / 2, LuckValue = 1f + (i / 2) * 0.1f, InventorySlots = 4 + i / 5, XPRequired = 10 * (i + 1),
            };
        VALLARIA.PlayerData_Attributes table = ScriptableObject.CreateInstance<VALLARIA.PlayerData_Attributes>();
        Set(table, "_playerAttributes", new VALLARIA.PlayerData_Attributes.LoadedPlayerAttributes { Stats = stats });
        return table;
    }

    static Data_InventoryDatabase Database(InventoryItemTypes type)
    {
        Data_InventoryDatabase database = ScriptableObject.CreateInstance<Data_InventoryDatabase>();
        Set(database, "_itemType", type);
        return database;
    }

    static T Item<T>(string name, InventoryItemTypes type) where T : Data_Item
    {
        T item = ScriptableObject.CreateInstance<T>();
        item.name = name;
        Set(item, "_itemType", type);
        Set(item, "_itemName", name);
        return item;
    }

    static PlayerInventory Inventory(GameObject holder, InventoryItemTypes type, int slots)
    {
        PlayerInventory inventory = holder.AddComponent<PlayerInventory>();
        Set(inventory, "_inventoryType", type);
        inventory.SetInventoryCount(slots);
        return inventory;
    }

    // The stand-in's first scene, then the scenes the game's code names.
    static readonly string[] Scenes = { "Boot", "MainMenu", "LoadFromSave", "World_1_Detention", "World_6_TowerEntrance", "Credits" };

    static void Set(object target, string field, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (f != null)
            {
                f.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    static GameObject Prefab(string name, string typeName)
    {
        Type type = typeof(RequiredAssets).Assembly.GetType(typeName) ?? typeof(PlayerLoopDriver).Assembly.GetType(typeName)
            ?? typeof(RequiredAssets).Assembly.GetType("VALLARIA." + typeName);
        if (type == null)
        {
            Debug.LogWarning("Host: " + typeName + " is not in the build yet");
            return null;
        }
        GameObject prefab = PlayerLoopDriver.CreatePrefab(name);
        prefab.AddComponent(type);
        return prefab;
    }
}
