/*
 * Exercises the game's economy through its own managers: XP and levelling, enemy and crate drops,
 * eaten items and accessories, and store purchases. Each fact opens a World with using, so Build
 * swaps the shared singletons' state for known values and Dispose hands the saved values back even
 * when an assertion throws. The helpers build objects as their prefabs would, filling private
 * serialized fields by name through Game.Set and reading them through Game.Get. Time passes only
 * through PlayerLoopDriver.Tick, so its frame counts are what let coroutines, animations and
 * pickups finish before each assertion.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using VALLARIA;
using Xunit;

public class EconomyTests
{
    [Fact]
    public void KillingAnEnemyGivesXPAndLevelsUp()
    {
        using World w = World.Build();
        // Players[0] is Misako; the same index 0 picks her inventory here and her saved level
        // further down.
        PlayerAttributes.Attributes misako = PlayerAttributes.Instance.Players[0];
        int level = misako.Level;
        Data_MovesItem move = ScriptableObject.CreateInstance<Data_MovesItem>();
        Game.Set(move, "_itemType", InventoryItemTypes.Move);
        // The move unlocks at the next level, so the level-up that the kill causes is what should
        // mark it Acquired.
        Game.Set(move, "_autoUnlockLevel", level + 1);
        PlayerGlobalInventory.instance.PlayerInventories[0].MoveInventory.Items.Add(move);     // a slot more for it
        // Read before the kill so that the level-up's stamina growth can be seen; the World's
        // table raises StaminaValue by 10 per level.
        int stamina = w.Player.StartingStamina;

        GameObject enemy = new GameObject("Thug");
        EnemyEnitity thug = enemy.AddComponent<EnemyEnitity>();
        // Five XP more than she still needs, so one level is gained and five are carried over:
        // with 10 left, the thug gives 15, she levels and CurrentXPAmount ends at 5.
        thug.EXPToGive = PlayerAttributes.Instance.XPLeftToLevel(PlayerCharacters.Misako) + 5;
        w.Player.KilledSomething(thug, new DamageInfo(w.Player, 10, 0f));
        // Sixty frames let the XP gain, the level-up and the HUD update run before the checks.
        PlayerLoopDriver.Tick(60);

        Assert.Equal(level + 1, misako.Level);
        Assert.Equal(5, misako.CurrentXPAmount);
        Assert.True(w.Player.StartingStamina > stamina);
        Assert.True(move.Acquired);
        // LevelUpText is the level bar's text on the HUD copy that World.Build puts live.
        Assert.Equal("Lvl " + (level + 1), w.LevelUpText.text);
        PersistentData.SetSaveFileName(PersistentData.kSaveFile_Default);    // reads the file back
        // Index 0 of the saved levels is Misako's, matching Players[0].
        Assert.Equal(level + 1, PersistentData.Instance.Level.Get(0));

        // Kyoko, who is not playing, levels up on XP given to her too, and her level is kept.
        int kyoko = PlayerAttributes.Instance.Players[1].Level;
        // Exactly what Kyoko still needs, so she gains one level and nothing is carried over,
        // although no Player object exists for her.
        PlayerAttributes.Instance.GainXP(PlayerCharacters.Kyoko, PlayerAttributes.Instance.XPLeftToLevel(PlayerCharacters.Kyoko));
        PlayerLoopDriver.Tick(20);
        // Her level is read from the save data at index 1, so it is checked as stored and not only
        // as raised in memory.
        Assert.Equal(kyoko + 1, PersistentData.Instance.Level.Get(1));
    }

    // A quest's reward card levels Misako up: the level-up tutorial card opens inside the reward, the reward ends,
    // and once she closes the card the game plays on.
    [Fact]
    public void ALevelUpInsideARewardPlaysOnAfterTheTutorialCloses()
    {
        using World w = World.Build();
        Data_QuestItem quest = ScriptableObject.CreateInstance<Data_QuestItem>();
        // The quest's XP reward is five past her next level, in the same way as the thug's XP
        // above.
        Game.Set(quest, "_xpReward", PlayerAttributes.Instance.XPLeftToLevel(PlayerCharacters.Misako) + 5);
        int level = PlayerAttributes.Instance.Players[0].Level;
        UI_TutorialSlideIn tutorial = StoryTests.TutorialCard();
        StoryTests.ItemPickupCard().ShowItemPickupMenu(quest);
        Rewired.Player pad = Rewired.ReInput.players.GetPlayer(0);
        // Up to six rounds of waiting 30 frames and then holding Jump for a single Tick, stopping
        // as soon as the tutorial card is open; the button is down for one Tick and then up again.
        for (int i = 0; i < 6 && !tutorial.Open; i++)
        {
            PlayerLoopDriver.Tick(30);
            pad.SetButton("Jump", true);
            PlayerLoopDriver.Tick(1);
            pad.SetButton("Jump", false);
        }
        // If six presses were not enough, the card is still closed and the failure shows here
        // rather than later.
        Assert.True(tutorial.Open);
        Assert.Equal(level + 1, PlayerAttributes.Instance.Players[0].Level);
        // After 60 frames, one more press closes the tutorial, and five frames let the close
        // finish.
        PlayerLoopDriver.Tick(60);
        pad.SetButton("Jump", true);
        PlayerLoopDriver.Tick(1);
        pad.SetButton("Jump", false);
        PlayerLoopDriver.Tick(5);
        Assert.False(tutorial.Open);
        Assert.Equal(GameStates.Playing, GameState.CurrentState);
        // A timeScale of 1 shows that the pause taken for the cards was undone.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void XpShortOfTheTableKeepsTheLevelAndTheLastLevelTakesNoMore()
    {
        using World w = World.Build();
        PlayerAttributes attributes = PlayerAttributes.Instance;
        PlayerAttributes.Attributes misako = attributes.Players[0];
        int level = misako.Level;
        // One XP short: the level stays and exactly one XP is left to the next level.
        attributes.GainXP(PlayerCharacters.Misako, attributes.XPLeftToLevel(PlayerCharacters.Misako) - 1);
        Assert.Equal(level, misako.Level);
        Assert.Equal(1, attributes.XPLeftToLevel(PlayerCharacters.Misako));

        // Level 30 is the last of the World table's 30 rows, so 1000 XP finds no further row to
        // move to.
        misako.Level = 30;
        attributes.GainXP(PlayerCharacters.Misako, 1000);
        Assert.Equal(30, misako.Level);
    }

    [Fact]
    public void DefeatedEnemyDropsCoinsAndABrokenCrateDropsHealthThatThePlayerPicksUp()
    {
        using World w = World.Build();

        GameObject enemy = new GameObject("Thug");
        EnemyEnitity thug = enemy.AddComponent<EnemyEnitity>();
        // One frame so that the new enemy's startup runs before it is killed.
        PlayerLoopDriver.Tick(1);
        // Money is read after that frame, so only the death's drops count in the difference.
        float money = PlayerGlobalInventory.instance.PlayerInventories[0].Money;
        thug.DeathEvent(new DamageInfo(w.Player, 10, 0f));
        thug.SpawnItems();          // the death animation's event
        // 120 frames for the coins to spawn, reach Misako and be picked up.
        PlayerLoopDriver.Tick(120);
        Assert.Equal(money + 3.75f, PlayerGlobalInventory.instance.PlayerInventories[0].Money);

        // The health drop as its prefab holds it, with a body and a collider for the pickup to
        // work through.
        GameObject health = Prefab("HealthDrop", typeof(Rigidbody), typeof(BoxCollider));
        health.GetComponent<Rigidbody>().isKinematic = true;    // the drop moves itself (MovePosition)
        health.layer = Actors.Interactables;    // a pickup the girls' bodies pass through
        // Wire fills the drop's empty serialized parts; _autoInteract is set because nothing
        // presses a button to pick it up.
        Game.Set(Wire(health.AddComponent<InteractEntity_Drop>()), "_autoInteract", true);
        // Heals half of StartingStamina: with a StartingStamina of 100, stamina 20 becomes 70, as
        // asserted below.
        Game.Set(health.AddComponent<InteractEntity_DropHealth>(), "m_healPercentage", 0.5f);
        DropTable table = ScriptableObject.CreateInstance<DropTable>();
        // A single entry with weight 1, so the health drop is the only thing the table can give.
        Game.Set(table, "m_dropEntries", new[] { new DropTable.DropEntry { prefab = health, weight = 1f } });
        GameObject crate = new GameObject("WoodCrate");
        // The crate stands where Misako stands, so what it drops lands on her.
        crate.transform.position = w.Player.transform.position;
        Game.Set(crate.AddComponent<WorldBreakable>(), "_onDeathDropTable", table);
        // Twenty stamina leaves room for the heal to show in the check below.
        w.Player.Stamina = 20;
        crate.GetComponent<WorldBreakable>().DeathEvent(new DamageInfo(w.Player, 10, 0f));
        PlayerLoopDriver.Tick(120);
        // Integer division: an odd StartingStamina such as 101 expects 20 + 50 = 70.
        Assert.Equal(20 + w.Player.StartingStamina / 2, w.Player.Stamina);
    }

    [Fact]
    public void EatingAnItemHealsStartsItsEffectAndAddsItsStatOnceAndAnAccessoryChangesTheEffectQueries()
    {
        using World w = World.Build();
        Data_InventoryItem bento = Item<Data_InventoryItem>("Bento", InventoryItemTypes.Useable, 5);
        // A _staminaRegen of 50 is expected to heal half of StartingStamina, as the check after
        // eating shows.
        Game.Set(bento, "_staminaRegen", 50);
        // One point of stamina stat, read back through AddedStamina.
        Game.Set(bento, "_stat_ST", 1);
        Game.Set(bento, "_specialEffect", UseableSpecialEffect.MaxAG20Seconds);
        // Stamina starts at 10 so the heal is visible: with a StartingStamina of 100 she ends at
        // 60.
        w.Player.Stamina = 10;

        // What the phone's character screen calls when the girl eats the item from her useables.
        int added = PlayerAttributes.Instance.Players[0].AddedStamina;
        // Returns true when the item was applied.
        Assert.True(Helper_ApplyItemToPlayer.ApplyItemToPlayer(PlayerCharacters.Misako, bento));
        Assert.Equal(10 + w.Player.StartingStamina / 2, w.Player.Stamina);
        Assert.Equal(added + 1, PlayerAttributes.Instance.Players[0].AddedStamina);
        Assert.True(PlayerUseableEffectManager.Instance.IsInEffectSpecial(PlayerCharacters.Misako, UseableSpecialEffect.MaxAG20Seconds));
        Assert.False(Helper_ApplyItemToPlayer.ApplyItemToPlayer(PlayerCharacters.Misako, bento));   // the stat comes once
        Assert.Equal(added + 1, PlayerAttributes.Instance.Players[0].AddedStamina);
        // 60 * 21 frames, which is 21 seconds at 60 frames each, outlast the 20 seconds that the
        // effect's name gives.
        PlayerLoopDriver.Tick(60 * 21);
        Assert.False(PlayerUseableEffectManager.Instance.IsInEffectSpecial(PlayerCharacters.Misako, UseableSpecialEffect.MaxAG20Seconds));

        // An accessory saved as Riki's is put on when his inventory loads, and the effect queries see it.
        Data_EquipItem giftCard = Item<Data_EquipItem>("GiftCard", InventoryItemTypes.Equip, 20);
        Game.Set(giftCard, "_equipEffect", EquipEffect.LowerPrices10);
        // The accessory goes into the equips database so that the saved name "GiftCard" can be
        // matched to it when Riki's inventory loads.
        InventoryDatabase.instance.Equips.ItemList.Add(giftCard);
        // Before anything is worn, the gift card query for Riki gives 0 for a price of 100.
        Assert.Equal(0f, PlayerEquipEffectManager.Instance.GiftCardEffect(PlayerCharacters.Riki, 100f));
        // Riki's two saved accessory slots: the gift card in the first, the second empty.
        PersistentData.Instance.EquippedItems.Set((int)PlayerCharacters.Riki, new List<string> { "GiftCard", "" });
        PlayerGlobalInventory.instance.InitSelectedPlayerInventory(PlayerCharacters.Riki);
        // Twenty frames for the load to put the saved accessory on.
        PlayerLoopDriver.Tick(20);
        Assert.True(PlayerEquipEffectManager.Instance.IsInEffect(PlayerCharacters.Riki, EquipEffect.LowerPrices10));
        // Once the card is worn, the same query on 100 gives 5.
        Assert.Equal(5f, PlayerEquipEffectManager.Instance.GiftCardEffect(PlayerCharacters.Riki, 100f));
    }

    [Fact]
    public void TheStoreSellsWhatTheGirlCanAffordAndLeavingResumesPlay()
    {
        using World w = World.Build();
        // Both items cost 5, so 7 of money pays for one and leaves 2, which cannot pay for the
        // other.
        Data_EquipItem choker = Item<Data_EquipItem>("Choker", InventoryItemTypes.Equip, 5);
        Data_EquipItem earrings = Item<Data_EquipItem>("Earrings", InventoryItemTypes.Equip, 5);
        InventoryDatabase.instance.Equips.ItemList.AddRange(new[] { choker, earrings });
        // The store's data looks the two items up by name in the global inventory's databases.
        UI_StoreScreenV2 store = Store(out InteractEntity_Store shop, PlayerGlobalInventory.instance.AllItems, StoreTypes.Regular, "Choker", "Earrings");

        PlayerFullInventory misako = PlayerGlobalInventory.instance.PlayerInventories[0];
        misako.Money = 7f;
        // Misako, player index 0, uses the shop door; 240 frames let the store screen open.
        shop.Interact(0, out _);
        PlayerLoopDriver.Tick(240);
        // The store pauses the game while it is open, and _inStore is the screen's own flag for
        // being open.
        Assert.Equal(GameStates.Paused, GameState.CurrentState);
        Assert.True((bool)Game.Get(store, "_inStore"));

        // A on the first row opens "Buy it?", A again buys it.
        List<UI_InputSelectable> rows = (List<UI_InputSelectable>)Game.Get(store, "_selectables");
        PressA(store, rows[0]);
        PlayerLoopDriver.Tick(30);
        PressA(store, rows[0]);
        PlayerLoopDriver.Tick(30);
        // 7 - 5 = 2 after the choker.
        Assert.Equal(2f, misako.Money);
        Assert.True(misako.EquipInventory.Contains(choker));

        // The same two presses on the second row, but she has 2 and the earrings cost 5.
        PressA(store, rows[1]);
        PlayerLoopDriver.Tick(30);
        PressA(store, rows[1]);
        UI_StoreItemDisplayV2 second = rows[1].GetComponent<UI_StoreItemDisplayV2>();
        // The not-enough background on the earrings' row is turned on, and no purchase goes
        // through.
        Assert.True(((UnityEngine.UI.Image)Game.Get(second, "_selectDialogBackgroundNotEnough")).enabled);
        Assert.Equal(2f, misako.Money);
        Assert.False(misako.EquipInventory.Contains(earrings));

        // LeaveStore, then 120 frames for the screen to close and for play to resume at normal
        // speed.
        store.LeaveStore();
        PlayerLoopDriver.Tick(120);
        Assert.Equal(GameStates.Playing, GameState.CurrentState);
        Assert.Equal(1f, Time.timeScale);
    }

    // A store selling the named items as the room holds it: its data, the store screen with its item row, and the shop door.
    internal static UI_StoreScreenV2 Store(out InteractEntity_Store shop, Data_AllInventoryDatabases all, StoreTypes type, params string[] items)
    {
        // The store's data: its type, the databases to search and the item names to sell, with the
        // asset named after the type, for example RegularStore.
        Data_Store data = ScriptableObject.CreateInstance<Data_Store>();
        data.name = type + "Store";
        Game.Set(data, "_storeType", type);
        Game.Set(data, "_allItems", all);
        Game.Set(data, "_itemNames", items);
        // Each voice-over field gets a one-entry array.
        foreach (string vo in new[] { "_voOnEnter", "_voOnPurchase", "_voOnExit" })
            Game.Set(data, vo, new[] { "" });
        // The row prefab is a RectTransform and a selectable, and its display is then wired with
        // children for its parts.
        GameObject row = Prefab("StoreItem", typeof(RectTransform), typeof(UI_InputSelectable));
        Wire(row.AddComponent<UI_StoreItemDisplayV2>());
        ((UnityEngine.UI.Image)Game.Get(row.GetComponent<UI_StoreItemDisplayV2>(), "_itemImage")).gameObject.AddComponent<UnityEngine.UI.Shadow>();
        // The canvas holds the screen manager; its one child holds the input system and the store
        // screen.
        GameObject canvas = Prefab("StoreCanvas");
        UI_ScreenManager manager = canvas.AddComponent<UI_ScreenManager>();
        GameObject screen = Child<Transform>(canvas).gameObject;
        UI_InputSystem input = screen.AddComponent<UI_InputSystem>();
        UI_StoreScreenV2 store = Wire(screen.AddComponent<UI_StoreScreenV2>());
        store.StoreDisplayData = data;
        FieldInfo films = typeof(UI_Store_DojoMoveDisplay).GetField("_moveAnimations", BindingFlags.Instance | BindingFlags.NonPublic);
        films.SetValue(Game.Get(store, "_dojoMoveDisplay"), Activator.CreateInstance(films.FieldType));    // no move films
        Game.Set(store, "_storeItemPrefab", row);
        // Four empty wallet sprites.
        Game.Set(store, "_characterWalletSprites", new Sprite[4]);
        // The screen's only intro object is a new RectTransform child.
        Game.Set(store, "_introObjectOrder", new[] { Child<RectTransform>(screen) });
        Game.Set(store, "_screenManager", manager);
        // The manager and the input system point at each other, and the manager's only screen is
        // the store.
        Game.Set(input, "_screenManager", manager);
        Game.Set(manager, "_inputSystem", input);
        Game.Set(manager, "_screens", new UI_MenuScreen[] { store });
        // _startDisabled, together with every child of the screen being made inactive, keeps the
        // store hidden until the door opens it.
        Game.Set(manager, "_startDisabled", true);
        foreach (Transform child in screen.transform)
            child.gameObject.SetActive(false);
        // The canvas built above serves as a template; the store on the live copy is what gets
        // returned, and the template is left as it is.
        store = UnityEngine.Object.Instantiate(canvas).GetComponentInChildren<UI_StoreScreenV2>();
        // A LevelMusic object for the room.
        new GameObject("LevelMusic").AddComponent<LevelMusic>();
        GameObject door = new GameObject("StoreDoor");
        shop = door.AddComponent<InteractEntity_Store>();
        // The door shows the same data as the screen and gets a collider to interact through.
        Game.Set(shop, "_storeToDisplay", data);
        Game.Set(shop, "_interactCollider", door.AddComponent<BoxCollider>());
        // Five frames for the copy's startup before the caller uses it.
        PlayerLoopDriver.Tick(5);
        return store;
    }

    // The objects a gameplay room holds for these jobs: the persistent managers as their prefabs hold them, one
    // player (Misako) and the level-up UI.
    internal sealed class World : IDisposable
    {
        /// <summary>
        /// The values that Build replaces on shared singletons, kept so that Dispose can put them
        /// back; Player and LevelUpText are the fields the facts use.
        /// </summary>
        int _fileSlot;
        LayerMask _groundLayers;
        PlayerData_Attributes _table;
        PlayerAttributes.Attributes[] _girls;
        float _money;
        List<Data_Item>[] _items;

        public Player Player;
        public TMPro.TextMeshProUGUI LevelUpText;

        public static World Build()
        {
            // Loads the detention room scene before anything is built into it.
            Game.Scene("World_1_Detention");
            World w = new World();


            // The PlayerAttributes prefab's table, the girls' attributes and its tutorial; the two effect managers
            // read the attributes from the object that holds them.
            // These rooms play on save slot 3, which no other job uses; Misako's wallet and bags are given back after.
            w._fileSlot = PersistentData.Instance.CurrentFileSlot;
            PersistentData.Instance.SetCurrentFileSlot(3);
            PlayerFullInventory bags = PlayerGlobalInventory.instance.PlayerInventories[0];
            // Her money and a copy of each bag's item list, in the order that Bags returns them;
            // the copies keep later changes from reaching the saved contents.
            w._money = bags.Money;
            w._items = Array.ConvertAll(Bags(bags), b => new List<Data_Item>(b.Items));
            PlayerAttributes attributes = PlayerAttributes.Instance;
            w._table = attributes.AttributeData;
            w._girls = attributes.Players;
            // The World's own table and four new, empty attribute sets replace the prefab's for as
            // long as the World lives.
            attributes.AttributeData = Table();
            attributes.Players = Array.ConvertAll(new int[4], _ => new PlayerAttributes.Attributes());
            // The trigger is added only when absent, so repeated builds do not stack trigger
            // components.
            if (attributes.GetComponent<TutorialTrigger>() == null)
                attributes.gameObject.AddComponent<TutorialTrigger>();
            Game.Set(PlayerUseableEffectManager.Instance, "_playerAttributes", attributes);
            Game.Set(PlayerEquipEffectManager.Instance, "_playerAttributes", attributes);

            // The HUD's level-up indicators (left for player one) and the combat instructions.
            GameObject hud = Prefab("HUD");
            // Two indicators, one per HUD player.
            UI_LevelUpIndicator[] indicators = new UI_LevelUpIndicator[2];
            for (int i = 0; i < 2; i++)
            {
                UI_LevelUpIndicator ind = indicators[i] = Child<UI_LevelUpIndicator>(hud);
                Game.Set(ind, "_animator", ind.gameObject.AddComponent<Animator>());
                Game.Set(ind, "_backgroundImage", Child<UnityEngine.UI.Image>(ind.gameObject));
                Game.Set(ind, "_backgroundSprites", new Sprite[6]);
                Game.Set(ind, "_barIntroAnimationCurve", AnimationCurve.EaseInOut(0, 0, 1, 1));
                Game.Set(ind, "_VFX_levelUpBar", PlayerLoopDriver.CreatePrefab("LevelUpBarVFX"));
                // Seven bars, each with a text child: the first is the level bar and the other six
                // are the stat bars.
                RectTransform[] bars = new RectTransform[7];
                for (int b = 0; b < 7; b++)
                {
                    bars[b] = Child<RectTransform>(ind.gameObject);
                    Child<TMPro.TextMeshProUGUI>(bars[b].gameObject);
                }
                Game.Set(ind, "_levelBar", bars[0]);
                Game.Set(ind, "_statBars", bars[1..]);
            }
            Game.Set(hud.AddComponent<UI_LevelUpManager>(), "_indicators", indicators);
            GameObject instructions = Prefab("CombatInstructions");
            Game.Set(instructions.AddComponent<UI_CombatInstructionManager>(), "_combatInstructions",
                new[] { Child<UI_CombatInstruction>(instructions), Child<UI_CombatInstruction>(instructions) });
            // Fresh removes the boot's instruction manager and puts a copy of this one live.
            Fresh<UI_CombatInstructionManager>(instructions);
            UI_HUDManager hudManager = hud.AddComponent<UI_HUDManager>();
            Game.Set(hudManager, "_playerHUDs", new[] { Wire(Child<UI_HUD_Player>(hud)), Wire(Child<UI_HUD_Player>(hud)) });
            // Fresh on the HUD destroys every live object holding a UI_LevelUpManager or a
            // UI_HUDManager and instantiates this HUD; the level text is then taken from the copy,
            // not from the template.
            GameObject liveHud = Fresh<UI_LevelUpManager>(hud).gameObject;
            // The first text under the first indicator sits on its level bar, because the
            // background image child that comes before it has no text.
            w.LevelUpText = liveHud.GetComponentsInChildren<UI_LevelUpIndicator>()[0].GetComponentInChildren<TMPro.TextMeshProUGUI>();

            // The Localization prefab's database (no keys: every text reads "null").
            if (Game.Get(Localizer.instance, "_database") == null)
                Game.Set(Localizer.instance, "_database", ScriptableObject.CreateInstance<Data_LocalizationDatabase>());

            // The room's floor, on the ground layers that the GlobalSettings prefab names.
            w._groundLayers = GlobalSettings.instance.groundLayers;
            // Layer mask 1 is layer 0, the layer that new GameObjects start on, so the floor below
            // counts as ground.
            Game.Set(GlobalSettings.instance, "_groundLayers", (LayerMask)1);
            BoxCollider floor = new GameObject("Floor").AddComponent<BoxCollider>();
            // A 100 by 100 slab one unit thick, centred at -0.5 so that its top is at height 0.
            floor.size = new Vector3(100, 1, 100);
            floor.transform.position = new Vector3(0, -0.5f, 0);

            Actors.Layers(true);
            w.Player = Actors.Player("Misako");
            // Misako fills player one's slot, and player two's slot is null.
            Game.Set(PlayerManager.Instance, "m_players", new Player[] { w.Player, null });
            PlayerLoopDriver.Tick(30);      // the girl loads her save
            return w;
        }

        // Gives the shared managers back what they held before the test.
        public void Dispose()
        {
            // Undoes Build: layers, attribute table and girls, ground layers and file slot, then
            // Misako's money and her three bags' lists.
            Actors.Layers(false);
            PlayerAttributes.Instance.AttributeData = _table;
            PlayerAttributes.Instance.Players = _girls;
            Game.Set(GlobalSettings.instance, "_groundLayers", _groundLayers);
            PersistentData.Instance.SetCurrentFileSlot(_fileSlot);
            PlayerFullInventory bags = PlayerGlobalInventory.instance.PlayerInventories[0];
            bags.Money = _money;
            // Each bag index matches the order in which Build copied the lists through Bags.
            for (int i = 0; i < 3; i++)
                Game.Set(Bags(bags)[i], "_items", _items[i]);
        }

        static PlayerInventory[] Bags(PlayerFullInventory girl)
        {
            // This order (useables, equips, moves) is the index used for the saved lists.
            return new[] { girl.UseablesInventory, girl.EquipInventory, girl.MoveInventory };
        }

        // PlayerData_Attributes: level n needs 10*n XP; stamina grows every level, luck every second one.
        static PlayerData_Attributes Table()
        {
            // Worked rows: row 0 is level 1, needing 10 XP, with 100 stamina; row 29 is level 30,
            // needing 300 XP, with 390 stamina, luck level 15 with value 2.4, and 9 inventory
            // slots.
            var stats = new PlayerData_Attributes.LoadedPlayerAttribute[30];
            for (int i = 0; i < 30; i++)
                stats[i] = new PlayerData_Attributes.LoadedPlayerAttribute
                {
                    Level = i + 1, StaminaLevel = i + 1, StaminaValue = 100 + 10 * i, SpecialLevel = 1, SpecialValue = 50,
                    AgilityLevel = 1, AgilityValue = 1f, WeaponsLevel = 1, WeaponsValue = 1f, AttackLevel = 1, AttackValue = 1f,
                    LuckLevel = 1 + i / 2, LuckValue = 1f + (i / 2) * 0.1f, InventorySlots = 4 + i / 5, XPRequired = 10 * (i + 1),
                };
            PlayerData_Attributes table = ScriptableObject.CreateInstance<PlayerData_Attributes>();
            // The rows go into the asset's private field, wrapped in a LoadedPlayerAttributes.
            Game.Set(table, "_playerAttributes", new PlayerData_Attributes.LoadedPlayerAttributes { Stats = stats });
            return table;
        }
    }

    // Destroys the live instances of a prefab's managers (the boot's) and puts a copy of the prefab in their place.
    static T Fresh<T>(GameObject prefab) where T : Component
    {
        // For each MonoBehaviour type on the prefab, FindObjectsOfType<T>(true) is called through
        // reflection so that inactive objects are found too, and the whole GameObject holding each
        // match is destroyed at once.
        foreach (MonoBehaviour c in prefab.GetComponents<MonoBehaviour>())
            foreach (Component old in (Component[])typeof(UnityEngine.Object).GetMethod("FindObjectsOfType", new[] { typeof(bool) })
                .MakeGenericMethod(c.GetType()).Invoke(null, new object[] { true }))
                if (old)
                    UnityEngine.Object.DestroyImmediate(old.gameObject);
        // The copy is made only after the old objects are gone, so the search cannot reach it.
        return UnityEngine.Object.Instantiate(prefab).GetComponent<T>();
    }

    // Gives each null serialized component or GameObject reference of a prefab's component a child holding it,
    // as the prefab wires them (two levels deep for the game's own components).
    internal static T Wire<T>(T c, int depth = 1) where T : Component
    {
        // Walks from the component's own class up to MonoBehaviour, stopping before it, and reads
        // only the fields that each class declares.
        for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                // Skips fields that Unity would not serialize (neither public nor marked
                // SerializeField), fields already set, and abstract types that cannot be added.
                if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null || ft.IsAbstract)
                    continue;
                // Only GameObject and Component fields get a child; fields of any other type are
                // left alone.
                if (ft != typeof(GameObject) && !typeof(Component).IsAssignableFrom(ft))
                    continue;
                GameObject go = new GameObject(f.Name);
                go.transform.SetParent(c.transform);
                // A GameObject field on a UI component gets a RectTransform, so the child is a UI
                // part as well.
                if (ft == typeof(GameObject) && c.GetComponent<RectTransform>() != null)
                    go.AddComponent<RectTransform>();     // a UI part
                // A new GameObject already has a Transform, so a Transform field reuses it instead
                // of adding a second one.
                Component part = ft == typeof(GameObject) ? null : go.GetComponent(ft) ?? go.AddComponent(ft);
                f.SetValue(c, part == null ? go : part);
                // Recurses only into components from the game's assembly; the default depth of 1
                // also wires the part's own fields, and depth 0 stops at the component itself.
                if (part != null && depth > 0 && ft.Assembly == typeof(Player).Assembly)
                    Wire(part, depth - 1);
            }
        return c;
    }

    internal static T Child<T>(GameObject parent) where T : Component
    {
        // A child GameObject named after the type; GetComponent is tried first because a Transform
        // is already there, so Child<Transform> returns that Transform.
        GameObject go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent.transform);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    internal static T Item<T>(string name, InventoryItemTypes type, int price) where T : Data_Item
    {
        // An item asset carrying the given name as its asset name, its item name and its English
        // name, with the given type and price.
        T item = ScriptableObject.CreateInstance<T>();
        item.name = name;
        Game.Set(item, "_itemType", type);
        Game.Set(item, "_itemName", name);
        Game.Set(item, "_itemNameEnglish", name);
        Game.Set(item, "_itemPrice", price);
        return item;
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        // CreatePrefab's object, with each listed component added in order.
        GameObject go = PlayerLoopDriver.CreatePrefab(name);
        foreach (Type t in components)
            go.AddComponent(t);
        return go;
    }

    // What the store's input system does when the girl presses A on a row.
    internal static void PressA(UI_StoreScreenV2 store, UI_InputSelectable row)
    {
        // Calls the store's private OnPlayerSelected for player 0 on the row, with false as its
        // last argument.
        typeof(UI_StoreScreenV2).GetMethod("OnPlayerSelected", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(store, new object[] { 0, row, false });
    }
}
