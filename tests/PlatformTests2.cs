using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALLARIA;
using Xunit;

public class PlatformTests2
{
    /// <summary>
    /// The event path goes into the private _soundToPlay field by name.
    /// </summary>
    static RCGPlayAudioOnEnableDisable Sound(GameObject go, RCGPlayAudioOnEnableDisable.PlayMode mode, string path)
    {
        RCGPlayAudioOnEnableDisable sound = go.AddComponent<RCGPlayAudioOnEnableDisable>();
        sound._PlayMode = mode;
        Game.Set(sound, "_soundToPlay", path);
        return sound;
    }

    [Fact]
    public void SoundAttachmentsPlayTheirEventsOnAnimationEventsAndOnEnableOrDisable()
    {
        Game.Scene("World_1_Detention");

        // An animation's sound events: a one-shot, and one held until the fighter is hit.
        SfxAttachmentPlayer sfx = new GameObject("Girl").AddComponent<SfxAttachmentPlayer>();
        PlayerLoopDriver.Tick(1);
        // A plain sound event appears among the one-shots, while the play-until-hit event appears
        // among the started events.
        sfx.SfxAttachment_fmod(new AnimationEvent { stringParameter = "event:/SFX/Footstep" });
        Assert.Contains("event:/SFX/Footstep", RuntimeManager.PlayedOneShots);
        sfx.SfxAttachment_fmod_PlayUntilGetHit(new AnimationEvent { stringParameter = "event:/SFX/Charge" });
        Assert.Contains("event:/SFX/Charge", RuntimeManager.StartedEvents);

        // A door that sounds when it opens, when it closes, and hums while it is open.
        GameObject door = new GameObject("Door");
        // All three components sit on one inactive object, so none of them runs OnEnable until
        // SetActive(true) enables them together.
        door.SetActive(false);
        Sound(door, RCGPlayAudioOnEnableDisable.PlayMode.OnEnableOneTime, "event:/SFX/DoorOpen");
        Sound(door, RCGPlayAudioOnEnableDisable.PlayMode.OnDisableOneTime, "event:/SFX/DoorClose");
        RCGPlayAudioOnEnableDisable hum = Sound(door, RCGPlayAudioOnEnableDisable.PlayMode.OnEnableUntilDisable, "event:/SFX/DoorHum");
        door.SetActive(true);
        PlayerLoopDriver.Tick(1);
        Assert.Contains("event:/SFX/DoorOpen", RuntimeManager.StartedEvents);
        Assert.Contains("event:/SFX/DoorHum", RuntimeManager.StartedEvents);
        Assert.DoesNotContain("event:/SFX/DoorClose", RuntimeManager.StartedEvents);

        // SetActive(false) calls OnDisable at once, so the close sound is checked with no frame in
        // between. The hum's instance must no longer be playing.
        door.SetActive(false);
        Assert.Contains("event:/SFX/DoorClose", RuntimeManager.StartedEvents);
        ((EventInstance)Game.Get(hum, "_eventInstance")).getPlaybackState(out PLAYBACK_STATE state);
        Assert.NotEqual(PLAYBACK_STATE.PLAYING, state);
    }

    [Fact]
    public void TheTestBedOverlayLoadsFromResourcesShowsAPanelAndCountsTheMoneyPickedUp()
    {
        Game.Scene("World_1_Detention");
        // Any overlay left by an earlier test is destroyed immediately, so the Instance getter
        // below has to load a new one.
        System.Reflection.FieldInfo instance = typeof(UI_TestBed).GetField("_instance",
            System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        UI_TestBed old = (UI_TestBed)instance.GetValue(null);
        if (old != null)
            Object.DestroyImmediate(old.gameObject);
        // Misako's money is saved here and written back in the finally block.
        PlayerFullInventory misako = PlayerGlobalInventory.instance.PlayerInventories[0];
        float money = misako.Money;
        try
        {
            // The first caller loads the overlay; it starts hidden and outlives the room.
            UI_TestBed overlay = UI_TestBed.Instance;
            Assert.True(overlay != null && overlay.IsEnabled);
            GameObject panel = (GameObject)Game.Get(overlay, "mMainPanel");
            // The fourth entry of allTMP is the one that shows the money total.
            TMPro.TextMeshProUGUI moneyText = ((TMPro.TextMeshProUGUI[])Game.Get(overlay, "allTMP"))[3];
            Assert.False(panel.activeSelf || moneyText.gameObject.activeSelf);
            // After a scene reload, Instance still returns the same overlay object.
            SceneManager.LoadScene("World_1_Detention");
            PlayerLoopDriver.Tick(1);
            Assert.True(overlay == UI_TestBed.Instance);

            // Its money test turned on (as its toggle key does) shows the panel and counts what the girls pick up.
            typeof(UI_TestBed).GetMethod("Toggle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(overlay, new object[] { moneyText, (System.Action<TMPro.TextMeshProUGUI>)(t => { }) });
            Assert.True(panel.activeSelf && moneyText.gameObject.activeSelf);
            // The 2.5 received is shown to two decimals, as "2.50".
            PlayerGlobalInventory.instance.ReceiveMonies(PlayerCharacters.Misako, 2.5f);
            Assert.Contains("Total Money collected = 2.50", moneyText.text);
        }
        finally
        {
            misako.Money = money;
        }
    }

    /// <summary>
    /// GetComponent is tried first, so asking for a component the new object already carries
    /// returns that one instead of adding another.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child.GetComponent<T>() ?? child.AddComponent<T>();
    }

    // The debug menu as its canvas holds it, its option and value-holder prefabs.
    internal static UI_DebugMenu_Manager DebugMenu(out GameObject valueHolder)
    {
        // The value-holder prefab is given name and increment texts and is made selectable by
        // input. The option prefab spawns value holders under its own transform.
        valueHolder = PlayerLoopDriver.CreatePrefab("ValueHolder");
        UI_DebugMenu_ValueHolder holder = valueHolder.AddComponent<UI_DebugMenu_ValueHolder>();
        Game.Set(holder, "_valueNameText", Child<TMPro.TextMeshProUGUI>(valueHolder, "Name"));
        Game.Set(holder, "_incrementHolder", Child<TMPro.TextMeshProUGUI>(valueHolder, "Increment"));
        valueHolder.AddComponent<UI_DebugMenu_InputSelectable>();
        GameObject option = PlayerLoopDriver.CreatePrefab("Option");
        UI_DebugMenu_Option optionComponent = option.AddComponent<UI_DebugMenu_Option>();
        Game.Set(optionComponent, "_valueHolderSpawnParent", option.transform);
        Game.Set(optionComponent, "_valueHolder", valueHolder);
        Game.Set(optionComponent, "_titleText", Child<TMPro.TextMeshProUGUI>(option, "Title"));
        option.AddComponent<UI_DebugMenu_InputSelectable>();

        // The manager's fields are all set while it is inactive, so it first runs with them
        // filled. Its options parent is named "Options", which is the name PlatformTests looks up.
        GameObject debug = new GameObject("DebugMenu");
        debug.SetActive(false);
        UI_DebugMenu_Manager menu = debug.AddComponent<UI_DebugMenu_Manager>();
        Game.Set(menu, "_menu", new GameObject("Menu"));
        Game.Set(menu, "_inputSystem", debug.AddComponent<UI_DebugMenu_InputSystem>());
        Game.Set(menu, "_debuggableOptionSpawnParent", Child<RectTransform>(debug, "Options"));
        Game.Set(menu, "_debuggableOption", option);
        debug.SetActive(true);
        return menu;
    }

    [Fact]
    public void TheDebugMenusSceneListJumpsToTheChosenWorldScene()
    {
        Game.Scene("World_1_Detention");
        SceneLoader loader = Singleton<SceneLoader>.instance;
        // The active scene is saved here and put back in the finally block.
        SceneLoader.RCGScene active = loader.ActiveScene;
        UI_DebugMenu_Manager menu = DebugMenu(out GameObject valueHolder);
        UI_DebugMenu_SceneOptionLoader scenes = menu.gameObject.AddComponent<UI_DebugMenu_SceneOptionLoader>();
        // Only scenes whose names start with "World_" are listed, which in this loader's list
        // comes to exactly two entries.
        Game.Set(scenes, "_worldPrefix", "World_");
        Game.Set(scenes, "_sceneLoader", loader.gameObject);
        Game.Set(scenes, "_debugParameter", valueHolder);
        RectTransform sceneList = Child<RectTransform>(menu.gameObject, "Scenes");
        Game.Set(scenes, "_debugParameterSpawnParent", sceneList);
        try
        {
            scenes.SpawnParameters();
            UI_DebugMenu_ValueHolder[] listed = sceneList.GetComponentsInChildren<UI_DebugMenu_ValueHolder>();
            string[] names = System.Array.ConvertAll(listed, h => h.name);
            Assert.Equal(new[] { "World_1_Detention", "World_6_TowerEntrance" }, names);

            menu.OpenMenu();
            PlayerLoopDriver.Tick(1);
            // Choosing the second entry leaves the game in Playing. Within 300 frames that scene
            // is loaded and loader.Scenes[4] is the active scene.
            listed[1].SetValue();
            Assert.Equal(GameStates.Playing, GameState.CurrentState);
            PlayerLoopDriver.Tick(300);
            Assert.Equal("World_6_TowerEntrance", SceneManager.GetActiveScene().name);
            Assert.Same(loader.Scenes[4], loader.ActiveScene);
        }
        finally
        {
            loader.ActiveScene = active;
        }
    }

    [Fact]
    public void TheDebugMenuOpensItsEquipStoreOnTheStoreScreen()
    {
        Actors.Room();
        // A one-coin equip item is added to the database and removed again in the finally block.
        Data_EquipItem choker = ScriptableObject.CreateInstance<Data_EquipItem>();
        choker.name = "DebugChoker";
        Game.Set(choker, "_itemType", InventoryItemTypes.Equip);
        Game.Set(choker, "_itemName", choker.name);
        Game.Set(choker, "_itemNameEnglish", choker.name);
        Game.Set(choker, "_itemPrice", 1);
        InventoryDatabase.instance.Equips.ItemList.Add(choker);
        try
        {
            Actors.Player("Misako");
            Data_Store debugStore = ScriptableObject.CreateInstance<Data_Store>();
            debugStore.name = "DebugEquipStore";
            // The store takes its items from AllItems but names only the choker. Each voice-over
            // list holds a single empty entry.
            Game.Set(debugStore, "_allItems", PlayerGlobalInventory.instance.AllItems);
            Game.Set(debugStore, "_itemNames", new[] { choker.name });
            foreach (string vo in new[] { "_voOnEnter", "_voOnPurchase", "_voOnExit" })
                Game.Set(debugStore, vo, new[] { "" });

            // The room's HUD and store screen, as the UI scene holds them.
            GameObject hud = new GameObject("HUD");
            UI_HUDManager hudManager = hud.AddComponent<UI_HUDManager>();
            Game.Set(hudManager, "_canvasGroup", hud.AddComponent<CanvasGroup>());
            // The two player HUDs are wired by EconomyTests' helper.
            Game.Set(hudManager, "_playerHUDs", new[] { EconomyTests.Wire(Child<UI_HUD_Player>(hud, "P1")), EconomyTests.Wire(Child<UI_HUD_Player>(hud, "P2")) });
            UI_StoreScreenV2 store = EconomyTests.Store(out _, PlayerGlobalInventory.instance.AllItems, StoreTypes.Regular);

            UI_DebugMenu_Manager menu = DebugMenu(out GameObject _);
            Game.Set(menu, "_debugEquipStoreData", debugStore);
            PlayerLoopDriver.Tick(5);
            menu.OpenMenu();
            PlayerLoopDriver.Tick(1);
            // OpenEquipStore closes the debug menu and hands the debug store to the store screen,
            // while the game stays paused at timeScale 0.
            menu.OpenEquipStore();
            Assert.False(menu.Open);
            Assert.Same(debugStore, store.StoreDisplayData);
            Assert.Equal(GameStates.Paused, GameState.CurrentState);
            Assert.Equal(0f, Time.timeScale);
            // Even with timeScale at 0, the store must be open after 240 frames, showing a single
            // item: the choker.
            PlayerLoopDriver.Tick(240);
            Assert.True((bool)Game.Get(store, "_inStore"));
            var shown = (System.Collections.Generic.List<UI_StoreItemDisplayV2>)Game.Get(store, "_spawnedItems");
            Assert.Same(choker, Assert.Single(shown).Item);
        }
        finally
        {
            // The finally block removes the item, restores normal speed and the Playing state, and
            // then calls Actors.Leave.
            InventoryDatabase.instance.Equips.ItemList.Remove(choker);
            Time.timeScale = 1f;
            GameState.CurrentState = GameStates.Playing;
            Actors.Leave();
        }
    }
}
