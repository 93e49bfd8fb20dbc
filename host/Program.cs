// The start: plays the Unity player's part and nothing more. It registers the boot assets that the game's
// files name (Resources "RequiredAssets"), runs the [RuntimeInitializeOnLoadMethod] methods, creates the
// pads' reader GlobalInput and the first scene's InitialLoader, then drives frames until Application.Quit or the frame count given.
using System;
using System.IO;
using UnityEngine;
using VALLARIA;

public static class Program
{
    public static int Main(string[] args)
    {
        // The frame count defaults to 300; a first argument that is not a whole number makes
        // int.Parse throw before anything boots.
        int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
        // Save data goes to a fixed "rcg-host" folder under the temp path, so a saved game is
        // still there on the next run.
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
        // The folder is created before it becomes the persistent data path, so the first save has
        // somewhere to write.
        Directory.CreateDirectory(dataPath);
        Application.SetPersistentDataPath(dataPath);
        // Both registrations come before Boot runs the [RuntimeInitializeOnLoadMethod] methods, so
        // the assets they load from Resources are already in place.
        RegisterRequiredAssets();
        RegisterResources();
        PlayerLoopDriver.Boot();
        // GlobalInput is kept across scene loads; the pads' reader has to outlive the first scene.
        UnityEngine.Object.DontDestroyOnLoad(new GameObject("GlobalInput").AddComponent<GlobalInput>().gameObject);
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
        // The Localizer gets an empty localization database.
        Set(required.Localization.GetComponent<Localizer>(), "_database", ScriptableObject.CreateInstance<Data_LocalizationDatabase>());
        // Each manager's name is both its GameObject's name and the type that Prefab resolves, so
        // an entry in Managers must match a type name.
        required.Assets = Array.ConvertAll(Managers, m => Prefab(m, m));
        // FillPrefabData switches on prefab.name, so it relies on the names that the line above
        // gives.
        FillPrefabData(required.Assets);

        GameObject holder = PlayerLoopDriver.CreatePrefab("RequiredAssets");
        // _RequriedAsset is spelled as the field is declared.
        holder.AddComponent<LoadRequiredAssetsGameObject>()._RequriedAsset = required;
        Resources.Register("RequiredAssets", holder);
    }

    // What the managers' prefabs hold, in its plainest working form: the item databases (one basic move per
    // girl, nothing else), four girls' inventories, empty move lists, and the scenes the code names.
    static void FillPrefabData(GameObject[] prefabs)
    {
        // The order here fixes the indexes used below: 0 Equip, 1 Move, 2 QuestItem, 3 Quest, 4
        // Useable.
        Data_InventoryDatabase[] databases = Array.ConvertAll(new[] { InventoryItemTypes.Equip, InventoryItemTypes.Move,
            InventoryItemTypes.QuestItem, InventoryItemTypes.Quest, InventoryItemTypes.Useable }, Database);
        // Each girl's basic move as the phone's Moves tab shows it: a quick attack (X), no icons or backgrounds.
        Data_MovesDisplayInfo look = ScriptableObject.CreateInstance<Data_MovesDisplayInfo>();
        Set(look, "_backgrounds", new Data_MovesDisplayInfo.MoveTypeSprite[0]);
        // The values 0 to 3 are cast to PlayerCharacters, so each item is named "<girl>_Move".
        for (int i = 0; i < 4; i++)
        {
            Data_MovesItem move = Item<Data_MovesItem>(((PlayerCharacters)i) + "_Move", InventoryItemTypes.Move);
            Set(move, "_displayInfo", look);
            Set(move, "_inputs", new[] { MoveInputs.X });
            databases[1].ItemList.Add(move);
        }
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
                    // new int[4] only sets the length: one Attributes entry for each of the four
                    // girls.
                    attributes.Players = Array.ConvertAll(new int[4], _ => new VALLARIA.PlayerAttributes.Attributes());
                    attributes.AttributeData = LevelTable();
                    break;
                case "PlayerManager":
                    prefab.AddComponent<TutorialTrigger>();
                    // The player prefabs are given in this order: Misako, Kyoko, Kunio, Riki.
                    Set(prefab.GetComponent<PlayerManager>(), "_playerPrefabs", Array.ConvertAll(new[] { PlayerCharacters.Misako, PlayerCharacters.Kyoko, PlayerCharacters.Kunio, PlayerCharacters.Riki }, Girl));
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
                    // The indexes follow the type order of databases above.
                    Set(database, "_equips", databases[0]);
                    Set(database, "_moves", databases[1]);
                    Set(database, "_questRequired", databases[2]);
                    Set(database, "_quests", databases[3]);
                    Set(database, "_useables", databases[4]);
                    break;
                case "PlayerGlobalInventory":
                    PlayerGlobalInventory inventory = prefab.GetComponent<PlayerGlobalInventory>();
                    Set(inventory, "_allItems", allItems);
                    // The quest inventory has 16 slots and sits on this prefab itself, not on a
                    // girl's holder.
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
                            // One slot a move of hers (her moves fill it when the first room loads).
                            MoveInventory = Inventory(holder, InventoryItemTypes.Move, databases[1].ItemList.FindAll(m => m.name.Contains(((PlayerCharacters)i).ToString())).Count),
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
                    // Achievements are preloaded while the prefab is built, before any instance
                    // exists.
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

    // A girl's prefab as the fight reads it: the fighter, her pad input and recruit, the reach that finds what she
    // can pick up or interact with, the camera's target, her dying and level-up effects, and the moves her states play
    // (idle leads to a quick, heavy and special attack; a grab's idle and its break).
    static GameObject Girl(PlayerCharacters girl)
    {
        string className = girl.ToString();
        GameObject prefab = Fighter(className, TeamType.Player);
        prefab.tag = "Player";
        PlayerInput input = prefab.AddComponent<PlayerInput>();
        prefab.AddComponent<PlayerRecruit>();
        GameObject reach = Child<Transform>(prefab, "InteractableEntityCollider").gameObject;
        // The reach gets its own layer, apart from the body's EntityCollision layer.
        reach.layer = LayerMask.NameToLayer("DetectEntity");
        Trigger(reach, new Vector3(0f, 0.5f, 0f), new Vector3(1f, 1f, 0.6f));
        Set(reach.AddComponent<InteractableEntityCollider>(), "_playerInput", input);
        // The angel that hovers over her while she lies dying, and the effects of dying and reviving.
        RalleLio.SpriteComponent angel = Child<RalleLio.SpriteComponent>(prefab, "DeathAngel");
        angel.sprite = new Sprite();
        angel.gameObject.AddComponent<VfxPlayOnEnableDisable>();
        // The point the gameplay camera follows, above her sprite.
        CameraTarget target = Child<CameraTarget>(prefab, "CameraTarget");
        Set(target, "_targetSprite", prefab.transform.Find("Avatar/Sprite").GetComponent<RalleLio.SpriteComponent>());
        Set(target, "_heightOffset", 1f);
        // Damage: idle 0, quick 20, heavy 40 (knockdown), special 50 (blownback, costs 25
        // special).
        MoveDescription idle = Move<MoveDescription>(className + "Idle", 0);
        MoveDescription quick = Move<MoveDescription>(className + "Quick1", 20);
        MoveDescription heavy = Move<MoveDescription>(className + "Heavy", 40, ReactionType.Knockdown);
        MoveDescription special = Move<MoveDescription>(className + "Special", 50, ReactionType.Blownback);
        special.SpecialCost = 25f;
        // Idle is the only move with links. The other moves, the Master pair included, lead
        // nowhere.
        Link(idle, quick, ComboInputs.Quick);
        Link(idle, heavy, ComboInputs.Heavy);
        Link(idle, special, ComboInputs.Special);
        Player player = Finish(prefab, prefab.AddComponent<Player>(), className, Moves(idle, quick, heavy, special,
            Move<MoveDescription>(className + "MasterIdle", 0), Move<MoveDescription>(className + "MasterBreak", 10)));
        player.VfxLevelUp = PlayerLoopDriver.CreatePrefab("VfxLevelUp");
        Set(player, "_deathAngel", angel);
        Set(player, "_PlayerDying_vfx_constance", PlayerLoopDriver.CreatePrefab("VfxDying"));
        Set(player, "_PlayerDying_vfx_revive", PlayerLoopDriver.CreatePrefab("VfxRevive"));
        return prefab;
    }

    // A fighter's prefab: the entity's rigidbody body with its animator, collision shape and team, the Avatar/Sprite
    // child, the shadow, a DefenseCollider, a ThrowCollider (its grab) and an AttackCollider (switched on by the
    // animation at the hit frame).
    public static GameObject Fighter(string className, TeamType team)
    {
        GameObject prefab = PlayerLoopDriver.CreatePrefab(className);
        prefab.layer = LayerMask.NameToLayer("EntityCollision");
        Rigidbody body = prefab.AddComponent<Rigidbody>();
        // Unity's gravity is off; the entity's EntityPhysics gets its own gravity in Finish.
        body.useGravity = false;
        // Frozen rotation keeps the fighter upright when collisions push it.
        body.constraints = RigidbodyConstraints.FreezeRotation;
        BoxCollider collider = prefab.AddComponent<BoxCollider>();
        collider.center = new Vector3(0f, 0.5f, 0f);
        collider.size = new Vector3(0.5f, 1f, 0.2f);
        prefab.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        prefab.AddComponent<RalleLio.CollisionShape>();
        prefab.AddComponent<Team>().TeamType = team;
        Child<RalleLio.SpriteComponent>(Child<Transform>(prefab, "Avatar").gameObject, "Sprite").sprite = new Sprite();
        Child<RalleLio.SpriteComponent>(prefab, "Shadow").sprite = new Sprite();
        GameObject defense = Child<Transform>(prefab, "DefenseCollider").gameObject;
        defense.layer = LayerMask.NameToLayer("DefenseCollision");
        Trigger(defense, new Vector3(0f, 0.5f, 0f), new Vector3(0.6f, 1f, 0.3f));
        defense.AddComponent<DefenseCollider>();
        GameObject grab = Child<Transform>(prefab, "ThrowCollider").gameObject;
        grab.layer = LayerMask.NameToLayer("Attack");
        grab.tag = "Throw";
        // The grab and attack boxes sit ahead of the body on +x (0.4 and 0.6), at mid height.
        Trigger(grab, new Vector3(0.4f, 0.5f, 0f), new Vector3(0.3f, 0.6f, 0.3f));
        GameObject attack = Child<Transform>(prefab, "AttackCollider").gameObject;
        attack.layer = LayerMask.NameToLayer("Attack");
        // The attack box starts disabled so that it hits nothing until it is switched on.
        Trigger(attack, new Vector3(0.6f, 0.5f, 0f), new Vector3(0.6f, 0.4f, 0.3f)).enabled = false;
        return prefab;
    }

    // The entity of a fighter's prefab: its class, moves (none given: an empty list), shadow, block spark, the point
    // where what it picks up is held, its (inactive) AnimMoverTag and its body's physics.
    public static T Finish<T>(GameObject prefab, T entity, string className, CharacterDescription moves) where T : CombatEntity
    {
        entity.ClassName = className;
        // A null moves asset becomes an empty one, so Reactions always has a description to fill.
        entity.CharacterDescription = Reactions(moves ?? Moves(), className);
        entity.ShadowObject = prefab.transform.Find("Shadow").gameObject;
        Set(entity, "VfxBlockPrefab", PlayerLoopDriver.CreatePrefab("BlockSpark"));
        entity.PickupAttach = Child<Transform>(prefab, "PickupAttach");
        entity.PickupAttach.localPosition = new Vector3(0.3f, 1f, 0f);
        GameObject mover = Child<AnimMoverTag>(prefab, "AnimMoverTag").gameObject;
        mover.SetActive(false);
        Set(entity, "AnimMoverTag", mover.GetComponent<AnimMoverTag>());
        // Gravity acts on y only and is scaled by 5.
        entity.EntityPhysics.Gravity = new Vector3(0f, -9.8f, 0f);
        entity.EntityPhysics.GravityScale = 5f;
        // Drag damps x and z but not y, so falls are not slowed.
        entity.EntityPhysics.Drag = new Vector3(10f, 0f, 10f);
        return entity;
    }

    // One reaction a ReactionType, each with its animation clip.
    public static CharacterDescription Reactions(CharacterDescription moves, string className)
    {
        // Any existing reactions are replaced.
        moves.ReactionsList = new System.Collections.Generic.List<ReactionDescription>();
        // Enum.GetValues returns the values in value order, so the list index follows the
        // ReactionType values. Clip names look like "<class>GetHitKnockdown".
        foreach (ReactionType type in Enum.GetValues(typeof(ReactionType)))
        {
            ReactionDescription reaction = ScriptableObject.CreateInstance<ReactionDescription>();
            reaction.Animation = new AnimationClip { name = className + "GetHit" + type };
            moves.ReactionsList.Add(reaction);
        }
        return moves;
    }

    public static BoxCollider Trigger(GameObject go, Vector3 center, Vector3 size)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = center;
        box.size = size;
        return box;
    }

    // A character's moves asset: the named MoveDescriptions with their damage and combo links.
    public static CharacterDescription Moves(params MoveDescription[] moves)
    {
        CharacterDescription description = ScriptableObject.CreateInstance<CharacterDescription>();
        description.MovesList.AddRange(moves);
        // CreateInstance already ran OnEnable while the list was empty. It is called again so that
        // it sees the moves.
        description.OnEnable();
        return description;
    }

    public static T Move<T>(string name, int damage, ReactionType reaction = ReactionType.Normal) where T : MoveDescription
    {
        T move = ScriptableObject.CreateInstance<T>();
        move.name = name;
        move.DamageInfo = new DamageInfo(null, damage, 10f);
        move.DamageInfo.StandReaction.ReactionType = reaction;
        return move;
    }

    // A combo link: from this move, the input leads to the next move (ComboMove with an InputCondition).
    public static ComboMove Link(MoveDescription from, MoveDescription to, ComboInputs input)
    {
        InputCondition condition = ScriptableObject.CreateInstance<InputCondition>();
        condition.ComboInputs = input;
        ComboMove link = new ComboMove { ToMove = to };
        link.Conditions.Add(condition);
        from.ComboList.Add(link);
        return link;
    }

    // Gives each empty component or GameObject reference of a prefab's component a child holding it (its sprite,
    // its shadow...), as the prefab does.
    static T Wire<T>(T component) where T : Component
    {
        // The walk stops below MonoBehaviour, so T must derive from MonoBehaviour. Otherwise t
        // reaches null and GetFields throws.
        for (Type t = component.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            // DeclaredOnly visits each level's fields, private ones too, exactly once.
            foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
            {
                bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                // Fields that are not serialized, already set, or of an abstract type are left
                // alone, since an abstract type cannot be added.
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
        // A new child is made on every call and existing ones are never looked up, so the same
        // name can appear twice (five "Text" children below).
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
        Set(drop, "_hasSpawnAnim", true);
        // This BoxCollider is added on the coin itself, apart from the children that Wire made.
        Set(drop, "ColliderMain", coin.AddComponent<BoxCollider>());
        Set(Resource("MoneyObjectPool", typeof(MoneyObjectPool)).GetComponent<MoneyObjectPool>(), "_PrefabMoneyObject", coin);

        Resource("RecruitAndAssistManager", typeof(RecruitAndAssistManager)).GetComponent<RecruitAndAssistManager>().mAllSummonInfo = new RecruitAndAssistManager.SummonInfo[0];
        Resource("WeaponSpawnManager", typeof(WeaponSpawnManager));
        Resource("EnemyDataRoomSpawnsManager", typeof(EnemyDataRoomSpawns_Manager));
        // The text shown above a fighter (its XP, its damage): it floats up and goes after a second.
        GameObject damageText = Resource("DamageText", typeof(DamageText), typeof(UI2DFloatyText));
        Set(damageText.GetComponent<DamageText>(), "_textMesh", Child<TMPro.TextMeshProUGUI>(damageText, "Text"));
        // The debug overlay: its panel and one text a test (death, XP, distance, money, time), all hidden.
        GameObject testBed = Resource("TestBedCanvas", typeof(UI_TestBed));
        Set(testBed.GetComponent<UI_TestBed>(), "mMainPanel", Child<RectTransform>(testBed, "MainPanel").gameObject);
        // new int[5] only sets the count: five texts, one for each test.
        Set(testBed.GetComponent<UI_TestBed>(), "allTMP", Array.ConvertAll(new int[5], _ => Child<TMPro.TextMeshProUGUI>(testBed, "Text")));
        // The icons shown above an enemy that begs or can be recruited.
        Resource("BeggingIcon", typeof(RalleLio.SpriteComponent)).GetComponent<RalleLio.SpriteComponent>().sprite = new Sprite();
        Resource("CanRecruitIcon", typeof(RalleLio.SpriteComponent)).GetComponent<RalleLio.SpriteComponent>().sprite = new Sprite();
    }

    // Registers Resources "Prefab/<name>": a prefab holding the components given.
    static GameObject Resource(string name, params Type[] components)
    {
        GameObject prefab = PlayerLoopDriver.CreatePrefab(name);
        foreach (Type component in components)
            prefab.AddComponent(component);
        // The prefab is registered under "Prefab/<name>", the path the code loads it by.
        Resources.Register("Prefab/" + name, prefab);
        return prefab;
    }

    // The girls' level table: level n needs 10n XP; stamina grows every level, luck every second one.
    static VALLARIA.PlayerData_Attributes LevelTable()
    {
        // 30 levels. Integer division steps luck every 2 levels and slots every 5. Level 1:
        // stamina 100, 10 XP, luck 1, 4 slots. Level 30: stamina 390, 300 XP, luck 15 (value 2.4),
        // 9 slots.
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
        // The asset name and _itemName are given the same text.
        Set(item, "_itemName", name);
        return item;
    }

    static PlayerInventory Inventory(GameObject holder, InventoryItemTypes type, int slots)
    {
        PlayerInventory inventory = holder.AddComponent<PlayerInventory>();
        Set(inventory, "_inventoryType", type);
        // Fills the inventory with empty (null) slots up to the count.
        inventory.SetInventoryCount(slots);
        return inventory;
    }

    // The stand-in's first scene, then the scenes the game's code names.
    static readonly string[] Scenes = { "Boot", "MainMenu", "LoadFromSave", "World_1_Detention", "World_6_TowerEntrance", "Credits" };

    static void Set(object target, string field, object value)
    {
        // GetField does not return a base class's private fields, so each base type is searched in
        // turn.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (f != null)
            {
                f.SetValue(target, value);
                return;
            }
        }
        // A misspelt or renamed field fails here, at boot, rather than leaving a value unset.
        throw new MissingFieldException(target.GetType().Name, field);
    }

    static GameObject Prefab(string name, string typeName)
    {
        // The type is looked up in the game's assembly, then in the host's assembly, then in the
        // game's assembly under the VALLARIA namespace.
        Type type = typeof(RequiredAssets).Assembly.GetType(typeName) ?? typeof(PlayerLoopDriver).Assembly.GetType(typeName)
            ?? typeof(RequiredAssets).Assembly.GetType("VALLARIA." + typeName);
        GameObject prefab = PlayerLoopDriver.CreatePrefab(name);
        prefab.AddComponent(type);
        return prefab;
    }
}
