/*
 * Drives the phone's Map, Moves, Character and Recruits tabs, and a gift card's store discount,
 * through a booted game. Play builds a WorldTests world with Tab as the factory for the phone's
 * tab screens, sends Misako into the hallway and points two tabs at their first row. Each test
 * then changes shared game state and pushes the matching restore onto _undo, which Dispose runs
 * newest first before disposing the world. OpenOn presses pad buttons to reach a tab, and Screen
 * and Text read the built screens back for the asserts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VALLARIA;
using Xunit;
using TMPro;

// Jobs of the phone's own tabs, played as WorldTests plays the phone: Misako in a room, the GameplayUI's phone whose
// map, moves, character and recruits tabs are the game's screens, opened and driven from the pad; and the gift card
// accessory at work in EconomyTests' store.
public class WorldTests3 : IDisposable
{
    /// <summary>
    /// Set only by Play; the store test never calls it, so it can stay null, which the
    /// null-conditional in Dispose allows.
    /// </summary>
    WorldTests _world;
    /// <summary>
    /// Each entry closes over a value a test captured before changing it.
    /// </summary>
    readonly List<Action> _undo = new List<Action>();

    public void Dispose()
    {
        // Walking from the end undoes changes newest first, so where two restores touch the same
        // state the earlier captured value is the one left.
        for (int i = _undo.Count - 1; i >= 0; i--)
            _undo[i]();
        // Disposed last, after every restore has run.
        _world?.Dispose();
    }

    static T Part<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = WorldTests.Child(parent, name);
        // An existing component is returned rather than a second one added; a Transform, which
        // every GameObject carries, comes back as is.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // A row of a phone list as its prefab holds it: the selectable, the row's display and its parts.
    static T Row<T>(GameObject go, params string[] parts) where T : Component
    {
        // Adding a RectTransform replaces the object's plain Transform, making the row a UI
        // element.
        go.AddComponent<RectTransform>();
        UI_InputSelectable selectable = go.AddComponent<UI_InputSelectable>();
        T row = go.AddComponent<T>();
        // Each named field gets a child object of the same name, or a component of the field's
        // type added to that child.
        WorldTests.Refs(row, parts);
        // Only display items get the selectable and unlock graphic; other rows, such as a move's
        // input icon, keep just their named parts.
        if (row is UI_BaseDisplayItem)
        {
            Game.Set(row, "_inputSelectable", selectable);
            Game.Set(row, "_unlockGraphic", Part<Image>(go, "Unlock"));
        }
        return row;
    }

    // The phone's tabs as the GameplayUI prefab holds them (Outfits and Settings stay plain phone screens).
    static UI_MenuScreen_Phone Tab(GameObject go)
    {
        switch (go.name)
        {
            case "Map":
                UI_PhoneScreen_MapV2 map = go.AddComponent<UI_PhoneScreen_MapV2>();
                WorldTests.Refs(map, "_expandWorldPrompt", "_buttonPrompt", "_expandMapText", "_minimapLocation", "_contentParent", "_scrollbar",
                    "_listCanvasGroup", "_expandedCanvasGroup");
                // A single overworld selectable with its own selectable and two images.
                UI_OverworldMapInputSelectable world = Part<UI_OverworldMapInputSelectable>(go, "World1");
                world.Selectable = world.gameObject.AddComponent<UI_InputSelectable>();
                WorldTests.Refs(world, "_groundImage", "_buildingImage");
                Game.Set(map, "_overworldMapSelectables", new[] { world });
                // The nested Minimap type is non-public, so an empty array of it is made through
                // reflection; the map gets no minimaps.
                Game.Set(map, "_minimaps", Array.CreateInstance(typeof(UI_PhoneScreen_MapV2).GetNestedType("Minimap", System.Reflection.BindingFlags.NonPublic), 0));
                UI_PhoneScreen_ExtendedMap extended = Part<UI_PhoneScreen_ExtendedMap>(go, "ExtendedMap");
                // new int[6] yields i from 0 to 5, so the worlds are World_1 to World_6, each with
                // a same-named child as its rooms parent.
                extended._worlds = Array.ConvertAll(new int[6], i => new UI_PhoneScreen_ExtendedMap.World
                    { WorldPrefix = "World_" + (i + 1), RoomsParent = WorldTests.Child(extended.gameObject, "World" + (i + 1)).transform });
                // One world tab only, with its background and text.
                extended._worldTabs = new[] { Part<UI_ExtendedMap_WorldTab>(extended.gameObject, "Tab1") };
                WorldTests.Refs(extended._worldTabs[0], "_backgroundImage", "_worldText");
                Game.Set(map, "_extendedMap", extended);
                // The quest row template handed to the map, with the collapsed parts whose texts
                // the map test reads.
                GameObject quest = PlayerLoopDriver.CreatePrefab("QuestItem");
                quest.AddComponent<RectTransform>();
                WorldTests.Refs(quest.AddComponent<UI_QuestItemDisplayV2>(), "_collapsedBackgroundImage", "_collapsedQuestNameText",
                    "_collapsedQuestLocationText", "_collapsedUnlockIcon", "_collapsedQuestCheckmark");
                quest.GetComponent<UI_QuestItemDisplayV2>().InputSelectable = quest.AddComponent<UI_InputSelectable>();
                Game.Set(map, "_questItemPrefab", quest);
                return map;
            case "Moves":
                UI_PhoneScreen_Moves moves = go.AddComponent<UI_PhoneScreen_Moves>();
                WorldTests.Refs(moves, "_contentParent", "_scrollbar");
                // The move row template; its input icon is a second template nested at the next
                // line.
                UI_MovesItemDisplay display = Row<UI_MovesItemDisplay>(PlayerLoopDriver.CreatePrefab("MovesItem"),
                    "_inputIconContainer", "_textTitle", "_textType", "_backgroundImage");
                Game.Set(display, "_inputIcon", Row<UI_MovesItemInput>(PlayerLoopDriver.CreatePrefab("MoveInput"), "_buttonPrompt", "_inputImage", "_inputText"));
                Game.Set(moves, "_movesItemPrefab", display);
                // A short lerp keeps the scrollbar's movement within the ticks a test runs.
                Game.Set(moves, "_scrollbarLerpTime", 0.1f);
                return moves;
            case "Character":
                UI_PhoneScreen_CharacterV2 character = go.AddComponent<UI_PhoneScreen_CharacterV2>();
                WorldTests.Refs(character, "_portaitImage", "_experienceTable", "_descItemImage", "_descItemName", "_descItemDescription", "_descItemBonus");
                WorldTests.Refs((Component)Game.Get(character, "_experienceTable"), "_currentLevelText", "_currentExpText", "_nextExpText", "_levelFill");
                Game.Set(character, "_characterPortraits", new Sprite[4]);
                Game.Set(character, "_characterStats", new UI_PhoneScreen_CharacterV2.CharacterStat[0]);
                // new int[8] gives slots Slot0 to Slot7, each an inventory row; their selectables,
                // in slot order, form the list Play takes the first of.
                Game.Set(character, "_selectables", new List<UI_InputSelectable>(Array.ConvertAll(new int[8], i =>
                    Row<UI_InventoryItemDisplay>(WorldTests.Child(go, "Slot" + i), "_selectedSprite", "_contentImage", "_backgroundImage").InputSelectable)));
                return character;
            case "Recruits":
                UI_PhoneScreen_Recruits recruits = go.AddComponent<UI_PhoneScreen_Recruits>();
                WorldTests.Refs(recruits, "_lastCharacterPortrait", "_characterPortrait", "_characterNameText", "_characterDescriptionText", "_characterDescriptionBox");
                List<UI_InputSelectable> options = new List<UI_InputSelectable>();
                // MaleThug comes first, so it is the first recruit row, which the dot assert in
                // the map test relies on.
                foreach (CombatEnitityMainManager.EnemyClassType type in new[] { CombatEnitityMainManager.EnemyClassType.MaleThug, CombatEnitityMainManager.EnemyClassType.Cheerleader })
                {
                    UI_RecruitOption recruit = Row<UI_RecruitOption>(WorldTests.Child(go, type.ToString()), "_characterImage", "_bgImage", "_altSelectedDot",
                        "_selectAnim", "_unselectAnim");
                    recruit.EnemyType = type;
                    // The selectable Row added to the same object.
                    recruit.Selectable = recruit.GetComponent<UI_InputSelectable>();
                    Game.Set(recruit, "_altDots", new[] { Part<Image>(recruit.gameObject, "Dot") });
                    options.Add(recruit.Selectable);
                }
                Game.Set(recruits, "_selectables", options);
                return recruits;
        }
        return null;
    }

    // Boots Misako into the hallway with the phone built, and points each tab at its first row as the prefab does.
    Player Play()
    {
        _world = new WorldTests();
        _world.StartPlaying(Tab);
        _world.OnRoom("World_1_Hallway", () => WorldTests.BuildDoor("DoorToDetention", new Vector3(20, 0, 0), "World_1_Detention", "DoorToHall"));
        RoomSwitch.instance.ChangeRoom(new DoorData { ToScene = "World_1_Hallway", ToDoor = "DoorToDetention" });
        PlayerLoopDriver.Tick(200);
        // The first entry of each list built in Tab becomes the tab's start selectable, so the
        // Character tab opens on Slot0.
        foreach (UI_MenuScreen tab in new UI_MenuScreen[] { Screen<UI_PhoneScreen_CharacterV2>(), Screen<UI_PhoneScreen_Recruits>() })
            Game.Set(tab, "_startSelectable", ((List<UI_InputSelectable>)Game.Get(tab, "_selectables"))[0]);
        return PlayerManager.Instance.PlayerOne;
    }

    /// <summary>
    /// Passing true includes inactive objects, so a tab is found even while it is not showing.
    /// </summary>
    static T Screen<T>() where T : UI_MenuScreen => UnityEngine.Object.FindObjectOfType<UI_PhoneDisplayManager>().GetComponentInChildren<T>(true);

    // Opens the phone (Start) if it is closed and turns to a tab with the right trigger.
    static void OpenOn(string tab)
    {
        // Start is pressed only when the phone is closed, so a second OpenOn call only turns tabs.
        if (!UI_PhoneManager.instance.Open)
            WorldTests.Press("Start", 3);
        UI_ScreenManager screens = UnityEngine.Object.FindObjectOfType<UI_PhoneDisplayManager>().GetComponent<UI_ScreenManager>();
        // At most six presses of Block; if the tab is still not reached, the assert below fails
        // instead of the loop spinning.
        for (int i = 0; i < 6 && screens.CurrentScreen.ScreenName != tab; i++)
            WorldTests.Press("Block", 1);
        Assert.Equal(tab, screens.CurrentScreen.ScreenName);
    }

    /// <summary>
    /// The field must hold a TMP_Text, or the cast throws.
    /// </summary>
    static string Text(Component c, string field) => ((TMP_Text)Game.Get(c, field)).text;

    // A on a useable in the character screen's bag eats it: the girl heals by its share of her stamina and the
    // item leaves her bag.
    [Fact]
    public void EatingAnItemChosenOnThePhonesCharacterScreenHealsTheGirlAndTakesItFromHerBag()
    {
        Player player = Play();
        Data_InventoryItem bento = EconomyTests.Item<Data_InventoryItem>("Bento", InventoryItemTypes.Useable, 5);
        // With regen 50 and stamina 10, the assert expects 10 + StartingStamina / 2, so a
        // StartingStamina of 100 would end at 60; the integer division drops any half.
        Game.Set(bento, "_staminaRegen", 50);
        PlayerInventory bag = PlayerGlobalInventory.instance.PlayerInventories[0].UseablesInventory;
        // A copy, so the restore puts back the items as they were before slot 0 is overwritten.
        List<Data_Item> held = new List<Data_Item>(bag.Items);
        _undo.Add(() => Game.Set(bag, "_items", held));
        bag.MatchInventoryToCount();
        bag.Items[0] = bento;
        player.Stamina = 10;

        OpenOn("Character");
        // Jump presses A on the start selectable, Slot0, where the bento now sits.
        WorldTests.Press("Jump");
        Assert.Equal(10 + player.StartingStamina / 2, player.Stamina);
        Assert.Null(bag.Items[0]);
    }

    // The map tab names the room the girl is in and lists her quests, the moves tab lists the moves she has
    // learnt with their buttons, the recruits tab shows which recruits she has unlocked.
    // Her move inventory as the boot fills it, a slot a move: the Moves tab lists her move.
    [Fact]
    public void ThePhonesMovesTabListsHerOwnMove()
    {
        StoryTests.Words("Misako_Move", "Misako's move");
        Play();
        // Cleared after the boot, so only exceptions thrown while the Moves tab opens are counted.
        Game.Thrown.Clear();
        OpenOn("Moves");
        UI_MovesItemDisplay[] lines = ((Transform)Game.Get(Screen<UI_PhoneScreen_Moves>(), "_contentParent")).GetComponentsInChildren<UI_MovesItemDisplay>();
        Assert.Equal(new[] { "Misako's move" }, Array.ConvertAll(lines, l => Text(l, "_textTitle")));
        Assert.Empty(Game.Thrown);
    }

    [Fact]
    public void ThePhonesTabsListTheRoomAndQuestsTheLearntMovesAndTheRecruits()
    {
        // Key and text pairs, so the asserts below compare shown words, not keys.
        StoryTests.Words("WORLD_1_HALLWAY", "Hallway", "QST_LOST_CAT", "Lost Cat", "LOC_SCHOOL", "School Front", "MOVE_SPIN_KICK", "Spin Kick");
        Play();
        PlayerInventory quests = QuestManager.instance.QuestInventory;
        // Copies of the quest list and its saved entries, taken before ClearQuests changes them.
        List<Data_Item> held = new List<Data_Item>(quests.Items);
        List<PersistentData.SaveDataInventoryItem> saved = PersistentData.Instance.QuestInventory;
        List<PersistentData.SaveDataInventoryItem> kept = new List<PersistentData.SaveDataInventoryItem>(saved);
        Data_QuestItem cat = ScriptableObject.CreateInstance<Data_QuestItem>();
        InventoryDatabase.instance.Quests.ItemList.Add(cat);     // the game's quest database holds it
        _undo.Add(() =>
        {
            Game.Set(quests, "_items", held);
            saved.Clear();
            saved.AddRange(kept);
            InventoryDatabase.instance.Quests.ItemList.Remove(cat);
        });
        cat.name = "Quest_LostCat";
        Game.Set(cat, "_itemName", "QST_LOST_CAT");
        Game.Set(cat, "_location", "LOC_SCHOOL");
        Game.Set(cat, "_questRequirements", new QuestRequirement[0]);
        // Clearing first leaves the cat as her only quest, so exactly one row is expected.
        QuestManager.instance.ClearQuests();        // her one quest
        QuestManager.instance.AddQuestToInventoryDirect(cat);

        PlayerInventory bag = PlayerGlobalInventory.instance.PlayerInventories[0].MoveInventory;
        // The list object itself; the field is replaced with a new list, so this one stays
        // untouched for the restore.
        List<Data_Item> known = bag.Items;
        _undo.Add(() => Game.Set(bag, "_items", known));
        Data_MovesDisplayInfo look = ScriptableObject.CreateInstance<Data_MovesDisplayInfo>();
        Game.Set(look, "_backgrounds", new Data_MovesDisplayInfo.MoveTypeSprite[0]);
        string[] names = { "MOVE_SPIN_KICK", "MOVE_DROPKICK" };
        Data_MovesItem[] moves = Array.ConvertAll(names, name => ScriptableObject.CreateInstance<Data_MovesItem>());
        for (int i = 0; i < 2; i++)
        {
            moves[i].name = names[i];
            Game.Set(moves[i], "_itemName", moves[i].name);
            Game.Set(moves[i], "_displayInfo", look);
            Game.Set(moves[i], "_inputs", new[] { MoveInputs.X, MoveInputs.A });
            // i * 99 gives 0 for the spin kick and 99 for the dropkick, and only Spin Kick is
            // expected on the Moves tab.
            Game.Set(moves[i], "_autoUnlockLevel", i * 99);     // the dropkick is learnt at the dojo
        }
        Game.Set(bag, "_items", new List<Data_Item>(moves));

        RecruitAndAssistManager recruits = RecruitAndAssistManager.Instance;
        RecruitAndAssistManager.SummonInfo[] summons = recruits.mAllSummonInfo;
        _undo.Add(() => recruits.mAllSummonInfo = summons);
        // Two summon entries, MaleThug then Cheerleader, each with one default variant named after
        // its type; that name is what the Recruits tab shows.
        recruits.mAllSummonInfo = Array.ConvertAll(new[] { CombatEnitityMainManager.EnemyClassType.MaleThug, CombatEnitityMainManager.EnemyClassType.Cheerleader },
            type => new RecruitAndAssistManager.SummonInfo { mEnemyType = type, Variants = new[] { new RecruitAndAssistManager.VariantInfo
                { VariantType = CharacterVariationTypes.Default, VariationName = type.ToString(), DescriptionLocKey = "" } } });
        List<PersistentData.SaveDataRecruitUnlock> unlocks = PersistentData.Instance.RecruitUnlocks;
        List<PersistentData.SaveDataRecruitUnlock> unlocked = new List<PersistentData.SaveDataRecruitUnlock>(unlocks);
        _undo.Add(() => { unlocks.Clear(); unlocks.AddRange(unlocked); });
        // Emptied, then only MaleThug unlocked, so the dots read true for MaleThug and false for
        // Cheerleader.
        unlocks.Clear();
        PersistentData.Instance.UnlockRecruit(CombatEnitityMainManager.EnemyClassType.MaleThug, CharacterVariationTypes.Default);

        OpenOn("Map");
        UI_PhoneScreen_MapV2 map = Screen<UI_PhoneScreen_MapV2>();
        Assert.Equal("Hallway", Text(map, "_minimapLocation"));
        UI_QuestItemDisplayV2[] rows = ((RectTransform)Game.Get(map, "_contentParent")).GetComponentsInChildren<UI_QuestItemDisplayV2>();
        // Each quest row is read as name and location, both looked up from the words set above.
        Assert.Equal(new[] { "Lost Cat School Front" }, Array.ConvertAll(rows, r => Text(r, "_collapsedQuestNameText") + " " + Text(r, "_collapsedQuestLocationText")));

        OpenOn("Moves");
        UI_MovesItemDisplay[] lines = ((Transform)Game.Get(Screen<UI_PhoneScreen_Moves>(), "_contentParent")).GetComponentsInChildren<UI_MovesItemDisplay>();
        Assert.Equal(new[] { "Spin Kick" }, Array.ConvertAll(lines, l => Text(l, "_textTitle")));
        // Each of the move's inputs, X then A, shows as a sprite tag in its icon's text.
        Assert.Equal(new[] { "<sprite name=\"X\">", "<sprite name=\"A\">" }, Array.ConvertAll(lines[0].GetComponentsInChildren<UI_MovesItemInput>(), i => Text(i, "_inputText")));

        OpenOn("Recruits");
        UI_PhoneScreen_Recruits screen = Screen<UI_PhoneScreen_Recruits>();
        Assert.Equal("MaleThug", Text(screen, "_characterNameText"));
        Assert.Equal(new[] { true, false }, Array.ConvertAll(screen.GetComponentsInChildren<UI_RecruitOption>(),
            o => ((RectTransform)Game.Get(o, "_altSelectedDot")).gameObject.activeSelf));
    }

    // The level the girl has reached is shown on the phone's character screen (the HUD's level text is only the
    // "Level" label): its experience table shows her level, the XP she has and the XP the next level needs.
    [Fact]
    public void ThePhonesCharacterScreenShowsTheLevelAndXpTheGirlHasReached()
    {
        Play();
        PlayerAttributes attributes = PlayerAttributes.Instance;
        PlayerData_Attributes.LoadedPlayerAttribute first = attributes.AttributeData.PlayerAttributes.Stats[0];
        // MemberwiseClone is protected, so reflection calls it; the shallow copy shares every
        // other value with the first row.
        PlayerData_Attributes.LoadedPlayerAttribute second = (PlayerData_Attributes.LoadedPlayerAttribute)typeof(object)
            .GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(first, null);
        second.Level = 2;
        second.XPRequired = 150;
        attributes.AttributeData.PlayerAttributes.Stats = new[] { first, second };    // the room's table, with a second level
        attributes.Players[0].Level = 2;                                                // as a level-up leaves her
        attributes.Players[0].CurrentXPAmount = 5;

        OpenOn("Character");
        UI_ExperienceTable table = (UI_ExperienceTable)Game.Get(Screen<UI_PhoneScreen_CharacterV2>(), "_experienceTable");
        // Shown zero-padded: level 2 as "02", 5 XP as "000005", and the second row's 150 as
        // "000150".
        Assert.Equal(new[] { "02", "000005", "000150" },
            new[] { Text(table, "_currentLevelText"), Text(table, "_currentExpText"), Text(table, "_nextExpText") });
    }

    // Worn in the store, the gift card accessory (LowerPrices10) gives back 5% of an item's price as the girl buys it.
    [Fact]
    public void TheGiftCardWornInTheStoreGivesBackPartOfThePrice()
    {
        using EconomyTests.World w = EconomyTests.World.Build();
        Data_EquipItem bow = EconomyTests.Item<Data_EquipItem>("HairBow", InventoryItemTypes.Equip, 20);
        Data_EquipItem giftCard = EconomyTests.Item<Data_EquipItem>("GiftCard", InventoryItemTypes.Equip, 20);
        // A price of 20 gives back 1, as the last assert expects.
        Game.Set(giftCard, "_equipEffect", EquipEffect.LowerPrices10);
        List<Data_Item> sold = InventoryDatabase.instance.Equips.ItemList;
        sold.Add(bow);
        _undo.Add(() => sold.Remove(bow));
        UI_StoreScreenV2 store = EconomyTests.Store(out InteractEntity_Store shop, PlayerGlobalInventory.instance.AllItems, StoreTypes.Regular, "HairBow");
        // Set after the store is built, directly on her first equip slot.
        PlayerAttributes.Instance.Players[0].Equips[0] = giftCard;      // worn, as the phone's outfits screen leaves it
        PlayerFullInventory misako = PlayerGlobalInventory.instance.PlayerInventories[0];
        misako.Money = 25f;

        shop.Interact(0, out _);
        // Enough frames for the store screen to open before its rows are read.
        PlayerLoopDriver.Tick(240);
        UI_InputSelectable row = ((List<UI_InputSelectable>)Game.Get(store, "_selectables"))[0];
        // A is pressed twice on the bow's row, 30 frames apart; the asserts expect the bow bought
        // after the second.
        EconomyTests.PressA(store, row);
        PlayerLoopDriver.Tick(30);
        EconomyTests.PressA(store, row);
        PlayerLoopDriver.Tick(30);
        Assert.True(misako.EquipInventory.Contains(bow));
        // 25 minus the 20 price plus the 1 given back leaves 6.
        Assert.Equal(25f - 20f + 1f, misako.Money);
    }
}
