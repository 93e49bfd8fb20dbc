/*
 * More economy facts that build their room with Actors.Room and Actors.Leave instead of
 * EconomyTests.World, so each one saves the shared state it touches by hand and restores it in a
 * finally block. They cover a quest item picked up from the floor, a dojo move bought in a store,
 * and an accessory put on from the phone, reusing the Wire, Child, Store and PressA helpers from
 * EconomyTests. As in EconomyTests, time moves only through PlayerLoopDriver.Tick.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using VALLARIA;
using Xunit;

public class EconomyTests2
{
    [Fact]
    public void WalkingOverAQuestItemDropGivesTheItemAndCallsItsEvent()
    {
        Actors.Room();
        // The boot's item list itself, not a copy; the key is added to it and removed again in
        // finally.
        List<Data_Item> all = (List<Data_Item>)Game.Get(InventoryDatabase.instance, "_allItems");
        PlayerInventory useables = PlayerGlobalInventory.instance.PlayerInventories[0].UseablesInventory;
        // A copy of Misako's useables, restored in finally.
        List<Data_Item> held = new List<Data_Item>(useables.Items);
        Data_InventoryItem key = ScriptableObject.CreateInstance<Data_InventoryItem>();
        key.name = "JanitorKey";
        Game.Set(key, "_itemType", InventoryItemTypes.Useable);
        Game.Set(key, "_itemName", "JanitorKey");
        RCG_Event found = ScriptableObject.CreateInstance<RCG_Event>();
        found.EventName = "RCG_Event_Test_JanitorKeyFound";
        // MaxFires is 1, so the single pickup should bring TimesFired to 1.
        found.MaxFires = 1;
        try
        {
            all.Add(key);       // the boot's database holds the quest item
            Player misako = Actors.Player("Misako");

            // The drop as its prefab holds it: the pickup, its quest-item behaviour, on the interactables layer.
            GameObject prefab = PlayerLoopDriver.CreatePrefab("JanitorKeyDrop");
            prefab.layer = Actors.Interactables;
            prefab.AddComponent<Rigidbody>().isKinematic = true;
            prefab.AddComponent<BoxCollider>().isTrigger = true;
            InteractEntity_DropQuestItem quest = prefab.AddComponent<InteractEntity_DropQuestItem>();
            Game.Set(quest, "_itemName", "JanitorKey");
            Game.Set(quest, "_eventOnPickup", found);
            // Depth 0: only the drop's own empty parts get children.
            InteractEntity_Drop drop = EconomyTests.Wire(prefab.AddComponent<InteractEntity_Drop>(), 0);
            Game.Set(drop, "_autoInteract", true);
            // The drop gets no events of its own; the quest event is set on the quest-item
            // behaviour.
            Game.Set(drop, "_onInteractEvents", new RCG_Event[0]);
            // Five frames for the template's startup before a copy is placed.
            PlayerLoopDriver.Tick(5);
            // The copy appears at Misako's position, so her body overlaps its trigger.
            UnityEngine.Object.Instantiate(prefab, misako.transform.position, Quaternion.identity);
            // Thirty frames for the pickup to run.
            PlayerLoopDriver.Tick(30);

            Assert.True(useables.Contains(key));
            Assert.Equal(1, EventManager.instance.GetEventCalled(found.EventName).TimesFired);
            Assert.Null(UnityEngine.Object.FindObjectOfType<InteractEntity_Drop>());    // picked up: gone
        }
        finally
        {
            all.Remove(key);
            Game.Set(useables, "_items", held);
            // Removes the event from the called list so the next run starts with it unfired.
            EventManager.instance.RemoveCalledEvent(found);
            Actors.Leave();
        }
    }

    [Fact]
    public void BuyingADojoMoveUnlocksIt()
    {
        Actors.Room();
        PlayerFullInventory bags = PlayerGlobalInventory.instance.PlayerInventories[0];
        // The list itself is kept; a new list replaces it in the inventory, and this one is put
        // back in finally.
        List<Data_Item> moves = bags.MoveInventory.Items;
        float money = bags.Money;
        try
        {
            Actors.Player("Misako");
            // Misako's locked move, as her move inventory and the dojo's database hold it.
            Data_MovesItem kick = ScriptableObject.CreateInstance<Data_MovesItem>();
            kick.name = "SpinKick";
            Game.Set(kick, "_itemType", InventoryItemTypes.Move);
            Game.Set(kick, "_itemName", "SpinKick");
            Game.Set(kick, "_itemNameEnglish", "Spin Kick");
            Game.Set(kick, "_itemPrice", 4);
            Game.Set(kick, "_belongsTo", PlayerCharacters.Misako);
            // The auto-unlock level is set to 99.
            Game.Set(kick, "_autoUnlockLevel", 99);     // learnt only at the dojo
            // (alone: the boot's basic moves carry no English name, which the dojo compares)
            Game.Set(bags.MoveInventory, "_items", new List<Data_Item> { kick });
            // A database holding only the kick, which is the only database the store searches.
            Data_InventoryDatabase dojoMoves = ScriptableObject.CreateInstance<Data_InventoryDatabase>();
            dojoMoves.ItemList.Add(kick);
            Data_AllInventoryDatabases all = ScriptableObject.CreateInstance<Data_AllInventoryDatabases>();
            all.Databases = new[] { dojoMoves };

            // The room's HUD, the store screen with its item row, and the dojo's door.
            GameObject hud = PlayerLoopDriver.CreatePrefab("HUD");
            // The HUD template with two wired player HUDs, followed by a live copy.
            Game.Set(hud.AddComponent<UI_HUDManager>(), "_playerHUDs", new[] { EconomyTests.Wire(EconomyTests.Child<UI_HUD_Player>(hud)), EconomyTests.Wire(EconomyTests.Child<UI_HUD_Player>(hud)) });
            UnityEngine.Object.Instantiate(hud);
            // A Dojo-type store selling just the kick.
            UI_StoreScreenV2 store = EconomyTests.Store(out InteractEntity_Store shop, all, StoreTypes.Dojo, "SpinKick");

            // 10 of money against a price of 4 leaves 6 after the purchase.
            bags.Money = 10f;
            shop.Interact(0, out _);
            PlayerLoopDriver.Tick(240);
            List<UI_InputSelectable> rows = (List<UI_InputSelectable>)Game.Get(store, "_selectables");
            // One row, because the kick is the store's only item.
            Assert.Single(rows);
            Assert.False(kick.Acquired);
            EconomyTests.PressA(store, rows[0]);     // "Buy it?"
            PlayerLoopDriver.Tick(30);
            EconomyTests.PressA(store, rows[0]);     // bought
            PlayerLoopDriver.Tick(30);

            Assert.True(kick.Acquired);
            Assert.Equal(6f, bags.Money);
            EconomyTests.PressA(store, rows[0]);     // a learnt move is not sold again
            PlayerLoopDriver.Tick(30);
            Assert.Equal(6f, bags.Money);
            store.LeaveStore();
            PlayerLoopDriver.Tick(120);
            // Leaving the dojo returns the state to Playing.
            Assert.Equal(GameStates.Playing, GameState.CurrentState);
        }
        finally
        {
            Game.Set(bags.MoveInventory, "_items", moves);
            bags.Money = money;
            Actors.Leave();
        }
    }

    [Fact]
    public void EquippingAnAccessoryOnThePhoneSavesIt()
    {
        Actors.Room();
        PlayerFullInventory bags = PlayerGlobalInventory.instance.PlayerInventories[0];
        List<Data_Item> equips = bags.EquipInventory.Items;
        // The saved accessory names, restored in finally.
        List<string> worn = PersistentData.Instance.EquippedItems.Get("Misako");
        // A copy of the equips array, so in-place changes during the run cannot reach the values
        // restored in finally.
        Data_EquipItem[] wearing = (Data_EquipItem[])PlayerAttributes.Instance.Players[0].Equips.Clone();
        try
        {
            Actors.Player("Misako");
            Data_EquipItem choker = ScriptableObject.CreateInstance<Data_EquipItem>();
            choker.name = "Choker";
            Game.Set(choker, "_itemType", InventoryItemTypes.Equip);
            Game.Set(choker, "_itemName", "Choker");
            List<Data_Item> bag = new List<Data_Item>(new Data_Item[8]);    // a page of equip slots, the choker in the first
            bag[0] = choker;
            // The eight-slot page replaces her equip list, and the old list is put back in
            // finally.
            Game.Set(bags.EquipInventory, "_items", bag);
            // Both of Misako's saved accessory slots start empty.
            PersistentData.Instance.EquippedItems.Set("Misako", new List<string> { "", "" });
            GameObject ui = SaveTests.GameplayUI();
            // Two wired player HUDs on the gameplay UI's HUD manager.
            Game.Set(UI_HUDManager.Instance, "_playerHUDs", new[] { EconomyTests.Wire(EconomyTests.Child<UI_HUD_Player>(ui)), EconomyTests.Wire(EconomyTests.Child<UI_HUD_Player>(ui)) });

            // Player one's phone with its outfits screen: eight outfit slots, the two accessory slots.
            GameObject phone = PlayerLoopDriver.CreatePrefab("PhoneP1");
            UI_ScreenManager manager = phone.AddComponent<UI_ScreenManager>();
            phone.AddComponent<PlayerInput>();
            // The phone's one child carries the input system and the outfits screen.
            GameObject go = EconomyTests.Child<Transform>(phone).gameObject;
            UI_InputSystem input = go.AddComponent<UI_InputSystem>();
            UI_PhoneScreen_OutfitsV2 screen = go.AddComponent<UI_PhoneScreen_OutfitsV2>();
            UI_OutfitSlot[] slots = Array.ConvertAll(new int[8], _ => EconomyTests.Child<UI_OutfitSlot>(go));
            foreach (UI_OutfitSlot slot in slots)
            {
                slot.gameObject.AddComponent<UI_InputSelectable>();
                foreach (string part in new[] { "Frame", "Equipped", "Selected", "Item", "Unlock" })     // the slot's children, in order
                    EconomyTests.Child<Transform>(slot.gameObject).name = part;
                // Child 3 is "Item", and it gets the Image that the slot shows.
                slot.transform.GetChild(3).gameObject.AddComponent<UnityEngine.UI.Image>();
            }
            Game.Set(screen, "_outfitSlots", slots);
            // Depth 2 wires the screen's empty parts, and the parts of those, two levels down.
            EconomyTests.Wire(screen, 2);
            foreach (string side in new[] { "_equipSlotLeft", "_equipSlotRight" })
                EconomyTests.Wire(((Component)Game.Get(screen, side)).gameObject.AddComponent<UI_OutfitEquipSlot>());
            // The eight slots' selectables become the screen's rows, and selection starts at the
            // first one.
            List<UI_InputSelectable> rows = new List<UI_InputSelectable>(Array.ConvertAll(slots, s => s.GetComponent<UI_InputSelectable>()));
            Game.Set(screen, "_selectables", rows);
            Game.Set(screen, "_startSelectable", rows[0]);
            Game.Set(screen, "_screenManager", manager);
            Game.Set(input, "_screenManager", manager);
            Game.Set(manager, "_inputSystem", input);
            Game.Set(manager, "_screens", new UI_MenuScreen[] { screen });
            Game.Set(manager, "_startDisabled", true);
            // The variable now points at the live copy's screen instead of the template's.
            screen = UnityEngine.Object.Instantiate(phone).GetComponentInChildren<UI_PhoneScreen_OutfitsV2>();
            PlayerLoopDriver.Tick(2);

            screen.Reset();     // the phone opens on the outfits
            PlayerLoopDriver.Tick(30);
            // The rows are read again because the live screen holds its own list after Reset.
            rows = (List<UI_InputSelectable>)Game.Get(screen, "_selectables");
            Select(screen, rows[0]);                                                        // takes the choker
            Select(screen, (UI_InputSelectable)Game.Get(screen, "_equipSlotLeft"));        // puts it on
            PlayerLoopDriver.Tick(30);

            // The choker's name is saved in the first slot, and the same asset is in her
            // attributes' first equip.
            Assert.Equal(new List<string> { "Choker", "" }, PersistentData.Instance.EquippedItems.Get("Misako"));
            Assert.Same(choker, PlayerAttributes.Instance.Players[0].Equips[0]);
        }
        finally
        {
            Game.Set(bags.EquipInventory, "_items", equips);
            PersistentData.Instance.EquippedItems.Set("Misako", worn);
            PlayerAttributes.Instance.Players[0].Equips = wearing;
            Actors.Leave();
        }
    }

    // What a menu's input system does when the girl presses A on a selectable.
    static void Select(UI_MenuScreen screen, UI_InputSelectable row)
    {
        // Looks the private method up on the screen's runtime type, so any menu screen that
        // declares OnPlayerSelected can be passed; it is called for player 0 with false as its
        // last argument.
        screen.GetType().GetMethod("OnPlayerSelected", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(screen, new object[] { 0, row, false });
    }
}
