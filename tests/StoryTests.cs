using System;
using System.Collections.Generic;
using System.Reflection;
using ReInput = Rewired.ReInput;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VALLARIA;
using Xunit;

// Story jobs: quests and events, portrait/ticker dialog and tutorials.
public class StoryTests
{
    static void Set(object o, string field, object value) => Game.Set(o, field, value);

    static T Get<T>(object o, string field) => (T)Game.Get(o, field);

    static void Press(string action)
    {
        ReInput.players.GetPlayer(0).SetButton(action, true);
        PlayerLoopDriver.Tick(1);
        ReInput.players.GetPlayer(0).SetButton(action, false);
        PlayerLoopDriver.Tick(1);
    }

    static T Asset<T>(string name) where T : ScriptableObject
    {
        T a = ScriptableObject.CreateInstance<T>();
        a.name = name;
        return a;
    }

    static RCG_Event Event(string name, int maxFires)
    {
        RCG_Event e = Asset<RCG_Event>(name);
        e.EventName = name;
        e.MaxFires = maxFires;
        return e;
    }

    static T Ui<T>(string name, Transform parent) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    static Data_DialogScript Script(string name, params string[] characterAndKey)
    {
        Data_DialogScript s = Asset<Data_DialogScript>(name);
        for (int i = 0; i < characterAndKey.Length; i += 2)
            s.DialogLines.Add(new DialogLine { Character = characterAndKey[i], Dialog = characterAndKey[i + 1] });
        return s;
    }

    // Gives the localization database the keys a job shows (English text).
    internal static void Words(params string[] keyAndText)
    {
        Localizer localizer = Localizer.instance;
        Data_LocalizationDatabase db = Get<Data_LocalizationDatabase>(localizer, "_database");
        if (db == null)
        {
            db = Asset<Data_LocalizationDatabase>("LocalizationDatabase");
            Set(localizer, "_database", db);
        }
        for (int i = 0; i < keyAndText.Length; i += 2)
        {
            LocalizationKey key = new LocalizationKey { Key = keyAndText[i] };
            Set(key, "English", keyAndText[i + 1]);
            db.Keys.Add(key);
        }
    }

    // The saving icon that shows while the game saves: its prefab holds a canvas group.
    static void SavingIcon()
    {
        Action preSave = Get<Action>(PersistentData.Instance, "m_OnPreSaveAction");
        foreach (Delegate d in preSave == null ? new Delegate[0] : preSave.GetInvocationList())
        {
            UI_Saving icon = d.Target as UI_Saving;
            if (icon != null && Get<CanvasGroup>(icon, "_canvasGroup") == null)
                Set(icon, "_canvasGroup", icon.gameObject.AddComponent<CanvasGroup>());
        }
    }

    // The player standing in the room: her pad input runs; her combat body is not driven by these jobs.
    static Player Misako()
    {
        Player player = Actors.Player("Misako");
        player.enabled = false;
        player.GetComponent<Rigidbody>().isKinematic = true;
        return player;
    }

    static T Item<T>(string name, InventoryItemTypes type) where T : Data_Item
    {
        T item = Asset<T>(name);
        Set(item, "_itemType", type);
        Set(item, "_itemName", "ITM_" + name.ToUpper());
        Set(item, "_itemNameEnglish", name);
        Set(item, "_sprite", (Sprite)Activator.CreateInstance(typeof(Sprite), true));
        return item;
    }

    static PlayerInventory Slots(GameObject holder, InventoryItemTypes type, int count)
    {
        PlayerInventory inv = holder.AddComponent<PlayerInventory>();
        Set(inv, "_inventoryType", type);
        Set(inv, "_maxItemCount", count);
        inv.MatchInventoryToCount();
        return inv;
    }

    // The global inventory prefab as the game holds it: the quest manager beside it, each girl's inventories, and
    // the item databases that name the job's quests.
    static QuestManager Quests(params Data_QuestItem[] quests)
    {
        PlayerGlobalInventory global = PlayerGlobalInventory.instance;
        QuestManager manager = Singleton<QuestManager>.instance;
        Data_InventoryDatabase db = Asset<Data_InventoryDatabase>("Quests");
        db.ItemList.AddRange(quests);
        manager.QuestDatabase = db;
        if (Get<QuestManager>(global, "_questManager") == null)
            Set(global, "_questManager", manager);
        if (manager.QuestInventory == null)
        {
            manager.QuestInventory = Slots(manager.gameObject, InventoryItemTypes.Quest, 20);
            manager.QuestInventory.OnInventoryUpdatedAddRemove += (n, t, add) =>
                typeof(PlayerGlobalInventory).GetMethod("UpdateInventoryAddRemoveQuestItem", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(global, new object[] { n, t, add });
        }
        manager.ClearQuests();
        Set(InventoryDatabase.instance, "_quests", db);
        if (Get<PlayerAttributes>(PlayerEquipEffectManager.Instance, "_playerAttributes") == null)
            Set(PlayerEquipEffectManager.Instance, "_playerAttributes", PlayerAttributes.Instance);
        PlayerAttributes attributes = PlayerAttributes.Instance;
        if (attributes.Players == null || attributes.Players.Length < 4)
            attributes.Players = new[] { new PlayerAttributes.Attributes(), new PlayerAttributes.Attributes(), new PlayerAttributes.Attributes(), new PlayerAttributes.Attributes() };
        if (attributes.AttributeData == null)
        {
            attributes.AttributeData = Asset<PlayerData_Attributes>("PlayerDataAttributes");
            attributes.AttributeData.PlayerAttributes.Stats = new[] { new PlayerData_Attributes.LoadedPlayerAttribute { Level = 1, XPRequired = 1000, InventorySlots = 4 } };
        }
        AchievementTracker tracker = AchievementTracker.Instance;
        int achievements = Enum.GetValues(typeof(AchievementTracker.AchievementList)).Length;
        if (tracker.AllAchievements == null || tracker.AllAchievements.Length < achievements)
        {
            tracker.AllAchievements = new AchievementTracker.Achievement[achievements];
            for (int i = 0; i < achievements; i++)
                tracker.AllAchievements[i] = new AchievementTracker.Achievement { AchievementNameEnglish = (AchievementTracker.AchievementList)i };
        }
        if (global.PlayerInventories == null || global.PlayerInventories.Length < 4 || global.PlayerInventories[0].UseablesInventory == null)
        {
            global.PlayerInventories = new PlayerFullInventory[4];
            for (int i = 0; i < 4; i++)
            {
                GameObject inv = new GameObject("Inventory" + i);
                inv.transform.SetParent(global.transform);
                global.PlayerInventories[i] = new PlayerFullInventory
                {
                    UseablesInventory = Slots(inv, InventoryItemTypes.Useable, 4),
                    EquipInventory = Slots(inv, InventoryItemTypes.Equip, 4),
                    MoveInventory = Slots(inv, InventoryItemTypes.Move, 0),
                    BelongsTo = (PlayerCharacters)i,
                };
            }
        }
        foreach (PlayerFullInventory inv in global.PlayerInventories)
            inv.UseablesInventory.Clear();
        return manager;
    }

    // The "you got" card of the canvas.
    internal static UI_ItemPickup ItemPickupCard()
    {
        new GameObject("BackgroundDarken_ItemPickup").AddComponent<CanvasGroup>();
        GameObject phone = new GameObject("Phone");
        phone.SetActive(false);
        UI_PhoneManager phones = phone.AddComponent<UI_PhoneManager>();
        Set(phones, "_phones", new UI_PhoneDisplayManager[0]);
        Set(phones, "_darkenBackgroundImage", Ui<Image>("PhoneDarken", phone.transform));
        phone.SetActive(true);

        GameObject go = new GameObject("ItemPickup", typeof(RectTransform));
        go.SetActive(false);
        UI_ItemPickup card = go.AddComponent<UI_ItemPickup>();
        foreach (string option in new[] { "_itemOptionXP", "_itemOptionMoney", "_itemOptionImage" })
        {
            GameObject o = new GameObject(option, typeof(RectTransform));
            o.transform.SetParent(go.transform);
            o.AddComponent<CanvasGroup>();
            o.AddComponent<Image>();
            Ui<TextMeshProUGUI>("Label", o.transform);
            Ui<TextMeshProUGUI>("Amount", o.transform);
            o.SetActive(false);
            Set(card, option, o);
        }
        Set(card, "_itemHolder", Ui<RectTransform>("Holder", go.transform));
        Set(card, "_whatYouGotText", Ui<TextMeshProUGUI>("WhatYouGot", go.transform));
        Set(card, "_youGotText", Ui<TextMeshProUGUI>("YouGot", go.transform));
        Set(card, "_okayText", Ui<TextMeshProUGUI>("Okay", go.transform));
        Set(card, "_buttonPrompt", go.AddComponent<ButtonPromptText>());
        Set(card, "_mainAnimator", go.AddComponent<Animator>());
        Set(card, "_openAnimTime", 0.05f);
        Set(card, "_closeAnimTime", 0.05f);
        Set(card, "_itemHolderMoveTime", 0.05f);
        Set(card, "_itemHolderMoveCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
        go.SetActive(true);
        return card;
    }

    static T Interactable<T>(string name) where T : InteractEntity
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        T entity = go.AddComponent<T>();
        Transform avatar = new GameObject("Avatar").transform;
        avatar.SetParent(go.transform);
        Set(entity, "_avatar", avatar);
        RalleLio.SpriteComponent look = avatar.gameObject.AddComponent<RalleLio.SpriteComponent>();
        look.sprite = (Sprite)Activator.CreateInstance(typeof(Sprite), true);
        Set(entity, "_avatarSprite", look);
        GameObject shadow = new GameObject("Shadow");
        shadow.transform.SetParent(go.transform);
        RalleLio.SpriteComponent shade = shadow.AddComponent<RalleLio.SpriteComponent>();
        shade.sprite = look.sprite;
        Set(entity, "_shadowSprite", shade);
        Set(entity, "_onInteractEvents", new RCG_Event[0]);
        return entity;
    }

    // Loads a room and builds what every gameplay room holds for the story: the dialog canvas (ticker and
    // portraits), the HUD, the phone, the pad and the player standing in it.
    static UI_PortraitDialogSystem Room(Data_DialogScriptDatabase scripts, Data_CharacterTickerDatabase tickers = null)
    {
        Game.Boot();
        SceneManager.LoadScene("World_1_Detention");
        PlayerLoopDriver.Tick(1);
        Time.timeScale = 1f;
        GameState.CurrentState = GameStates.Playing;

        new GameObject("BackgroundDarken_Portraits", typeof(RectTransform)).AddComponent<Image>();
        GameObject canvas = new GameObject("DialogCanvas", typeof(RectTransform));
        canvas.SetActive(false);
        UI_DialogSystem dialog = canvas.AddComponent<UI_DialogSystem>();
        UI_PortraitDialogSystem portraits = canvas.AddComponent<UI_PortraitDialogSystem>();

        TextMeshProUGUI tickerText = Ui<TextMeshProUGUI>("TickerText", canvas.transform);
        Set(dialog, "_characterText", Ui<TextMeshProUGUI>("TickerName", canvas.transform));
        Set(dialog, "_dialogText", tickerText);
        Set(dialog, "_textAnimManager", tickerText.gameObject.AddComponent<DG.Tweening.DOTweenAnimation>());
        Set(dialog, "_characters", tickers ?? Asset<Data_CharacterTickerDatabase>("TickerDatabase"));
        Set(dialog, "_dialogDatabase", scripts);
        Set(dialog, "_minDialogTime", 0.5f);
        Set(dialog, "_perCharacterDrawTime", 0.01f);
        Set(dialog, "_nonNarrationPauseTime", 1f);
        Type settingsType = typeof(UI_DialogSystem).GetNestedType("DialogMessageSubtypeSettings", BindingFlags.NonPublic);
        Array settings = Array.CreateInstance(settingsType, (int)DialogSubType.Count);
        for (int i = 0; i < settings.Length; i++)
        {
            object s = Activator.CreateInstance(settingsType);
            Set(s, "Subtype", (DialogSubType)i);
            settings.SetValue(s, i);
        }
        Set(dialog, "_subtypeSettings", settings);

        foreach (string side in new[] { "Left", "Right" })
        {
            Transform portrait = Ui<RectTransform>("Portrait" + side, canvas.transform);
            Set(portraits, "_portrait" + side + "Head", Ui<Image>("Head", portrait));
            Set(portraits, "_portrait" + side + "Body", Ui<Image>("Body", portrait));
        }
        TextMeshProUGUI portraitText = Ui<TextMeshProUGUI>("PortraitText", canvas.transform);
        Set(portraits, "_characterName", Ui<TextMeshProUGUI>("PortraitName", canvas.transform));
        Set(portraits, "_dialogText", portraitText);
        Set(portraits, "_textAnimManager", portraitText.gameObject.AddComponent<DG.Tweening.DOTweenAnimation>());
        Set(portraits, "_skipCanvas", new GameObject("SkipCanvas"));
        Set(portraits, "_transitionInTime", 0.1f);
        Set(portraits, "_transitionOutTime", 0.1f);
        Set(portraits, "_fadeTime", 0.1f);
        Set(portraits, "_transitionCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
        canvas.SetActive(true);

        Words();
        SavingIcon();
        Misako();
        GameObject hud = new GameObject("HUD");
        hud.SetActive(false);
        UI_HUDManager.Instance = hud.AddComponent<UI_HUDManager>();
        return portraits;
    }

    [Fact]
    public void QuestNpcGivesAQuestThatCollectingItsItemsCompletesForAReward()
    {
        Data_QuestItem quest = Item<Data_QuestItem>("Quest_LostCat", InventoryItemTypes.Quest);
        var requirements = new List<QuestRequirement>();
        var useables = new List<Data_InventoryItem>();
        foreach (string thing in new[] { "CatPhoto", "BikeKey" })
        {
            Data_InventoryItem useable = Item<Data_InventoryItem>(thing, InventoryItemTypes.Useable);
            Data_QuestItemRequirement req = Item<Data_QuestItemRequirement>("Req_" + thing, InventoryItemTypes.QuestItem);
            req.AssociatedUseable = useable;
            req.AssociatedQuest = quest;
            useables.Add(useable);
            requirements.Add(new QuestRequirement { WhatToCollect = req, AmountToCollect = 1 });
        }
        Set(quest, "_questType", QuestSuperTypes.Optional);
        Set(quest, "_moneyReward", 50f);
        Set(quest, "_xpReward", 20);
        Set(quest, "_questRequirements", requirements.ToArray());

        Room(CatScripts(), Tickers("Godai"));
        QuestManager quests = Quests(quest);
        UI_ItemPickup card = ItemPickupCard();

        InteractEntity_QuestNPC npc = Godai("Quest_LostCat", new RCG_Event[0]);

        bool ok;
        npc.Interact(0, out ok);
        PlayerLoopDriver.Tick(20);
        Press("Jump");
        PlayerLoopDriver.Tick(20);
        Data_QuestItem mine = quests.GetQuestActual(quest);
        Assert.NotNull(mine);
        Assert.Equal(QuestStates.InProgress, mine.QuestState);
        Assert.False(quests.CheckQuestDone(quest));

        // One required item is dropped, the other lies in the room.
        InteractEntity_LightDrop drop = Interactable<InteractEntity_LightDrop>("Drop");
        Set(drop, "_dropType", InteractEntity_LightDrop.DropTypes.Item);
        Set(drop, "_item", requirements[0].WhatToCollect);
        Set(drop, "_spawnAnimShadowTransform", drop.transform.Find("Shadow"));
        drop.gameObject.SetActive(true);
        InteractEntity_Environment box = Interactable<InteractEntity_Environment>("Box");
        Data_InventoryDatabase roomItems = Asset<Data_InventoryDatabase>("QuestItems");
        roomItems.ItemList.Add((Data_Item)requirements[1].WhatToCollect);
        Set(box, "_itemDatabase", roomItems);
        Set(box, "_objectToGiveName", "Req_BikeKey");
        box.gameObject.SetActive(true);
        PlayerLoopDriver.Tick(2);

        drop.Interact(0, out ok);
        Assert.True(ok);
        box.Interact(0, out ok);
        Assert.True(ok);
        PlayerLoopDriver.Tick(2);
        Assert.True(quests.CheckQuestDone(quest));
        Assert.True(PlayerGlobalInventory.instance.InventoryContains(PlayerCharacters.Misako, useables[1]));

        float money = PlayerGlobalInventory.instance.PlayerInventories[0].Money;
        int xp = PlayerAttributes.Instance.Players[0].TotalXPEarned;
        npc.Interact(0, out ok);
        Assert.False(PlayerGlobalInventory.instance.InventoryContains(PlayerCharacters.Misako, useables[0]));
        Assert.False(PlayerGlobalInventory.instance.InventoryContains(PlayerCharacters.Misako, useables[1]));
        PlayerLoopDriver.Tick(20);
        Press("Jump");
        PlayerLoopDriver.Tick(20);
        Assert.True(quests.CheckQuestCompleted(quest));
        for (int i = 0; i < 3; i++)
        {
            Press("Jump");
            PlayerLoopDriver.Tick(20);
        }
        Assert.Equal(money + 50f, PlayerGlobalInventory.instance.PlayerInventories[0].Money);
        Assert.Equal(xp + 20, PlayerAttributes.Instance.Players[0].TotalXPEarned);
        Assert.Equal(GameStates.Playing, GameState.CurrentState);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void EventsCountTheirFiringsAndComeBackWithTheSlotAsDoOneTimeMoments()
    {
        Room(Asset<Data_DialogScriptDatabase>("Scripts"));
        PersistentData.Instance.SetCurrentFileSlot(2);
        RCG_Event bell = Event("RCG_Event_SchoolBell", 2);
        Get<List<RCG_Event>>(EventManager.instance, "_allEventList").Add(bell);

        int heard = 0, available = 0;
        GameObject listenerGo = new GameObject("BellListener");
        listenerGo.SetActive(false);
        var conditional = new RCG_EventListener.RCG_EventConditional
        {
            Event = bell, CallOnEnable = new UnityEvent(), CallIfAvailable = new UnityEvent(),
            CallIfNotAvailable = new UnityEvent(), CallOnEvent = new UnityEvent(),
        };
        conditional.CallOnEvent.AddListener(() => heard++);
        conditional.CallIfAvailable.AddListener(() => available++);
        RCG_EventListener listener = listenerGo.AddComponent<RCG_EventListener>();
        Set(listener, "_events", new[] { conditional });
        listenerGo.SetActive(true);
        PlayerLoopDriver.Tick(1);

        listener.CheckEventAvailable(0);
        Assert.Equal(0, available);
        for (int i = 0; i < 3; i++)
            EventManager.instance.CallEvent(bell);
        Assert.Equal(2, EventManager.instance.GetEventTimesFired(bell));
        Assert.Equal(2, heard);
        listener.CheckEventAvailable(0);
        Assert.Equal(1, available);

        // A scaredy cat is met once: touching her records the moment and she runs off.
        ScaredyCatEntity cat = ScaredyCat();
        cat.GetComponent<BoxCollider>().isTrigger = true;
        PlayerManager.Instance.PlayerOne.gameObject.AddComponent<BoxCollider>();
        UnityEvent touched = Get<UnityEvent>(cat, "OnPlayerTouched");
        touched.AddListener(() => cat.gameObject.SetActive(false));
        PlayerLoopDriver.Tick(3);
        Assert.False(cat.gameObject.activeSelf);

        PersistentData.Instance.SaveAll();
        PlayerLoopDriver.Tick(20);

        // Quit and come back: the file is read again and the slot chosen, as the file select screen does.
        EventManager.instance.ClearAllEvents();
        RCG_Moments.Moments = new List<string>();
        SaveManager_Main.LoadFilePlatformSpecific(PersistentData.kSaveFile_Default);
        PersistentData.Instance.SetCurrentFileSlot(2);
        EventManager.instance.LoadAllPreviouslyExecutedEvents();
        RCG_Moments.LoadMomentsFromSave();
        Assert.Equal(2, EventManager.instance.GetEventTimesFired(bell));

        Room(Asset<Data_DialogScriptDatabase>("Scripts"));
        cat = ScaredyCat();
        Assert.False(cat.gameObject.activeSelf);

        // Another slot has its own story.
        PersistentData.Instance.SetCurrentFileSlot(1);
        EventManager.instance.LoadAllPreviouslyExecutedEvents();
        Assert.Equal(0, EventManager.instance.GetEventTimesFired(bell));
        PersistentData.Instance.SetCurrentFileSlot(-1);
    }

    // The scaredy cat of the room: hidden by her moment checker once she has been met.
    static ScaredyCatEntity ScaredyCat()
    {
        GameObject go = new GameObject("ScaredyCat_Hallway");
        go.SetActive(false);
        go.AddComponent<BoxCollider>();
        ScaredyCatEntity cat = go.AddComponent<ScaredyCatEntity>();
        RCG_MomentChecker checker = go.AddComponent<RCG_MomentChecker>();
        checker.OnMomentHasOccured = new UnityEvent();
        checker.OnMomentHasntOccured = new UnityEvent();
        checker.OnMomentHasOccured.AddListener(() => go.SetActive(false));
        go.SetActive(true);
        return cat;
    }

    [Fact]
    public void SkippingToAChapterCompletesTheActsBeforeIt()
    {
        Room(Asset<Data_DialogScriptDatabase>("Scripts"));
        Quests();
        RCG_Event act1 = Event("RCG_Event_Act1Complete", 1);
        Set(ActTracker.instance, "_actCompleteEvents", new[] { act1, Event("RCG_Event_Act2Complete", 1) });
        Assert.Equal(0, ActTracker.instance.LastActCompleted());

        if (UI_DebugMenu_Manager.Instance == null)
        {
            GameObject debugGo = new GameObject("DebugMenu");
            debugGo.SetActive(false);
            UI_DebugMenu_Manager.Instance = debugGo.AddComponent<UI_DebugMenu_Manager>();
        }
        if (Get<UI_DebugMenu_InputSystem>(UI_DebugMenu_Manager.Instance, "_inputSystem") == null)
        {
            Set(UI_DebugMenu_Manager.Instance, "_inputSystem", new GameObject("DebugInput").AddComponent<UI_DebugMenu_InputSystem>());
            Set(UI_DebugMenu_Manager.Instance, "_menu", new GameObject("DebugMenuPanel"));
        }

        Data_ChapterDatabase chapters = Asset<Data_ChapterDatabase>("ChapterDatabase");
        foreach (ChapterData chapter in chapters.chapters)
        {
            chapter.events = new RCG_Event[0];
            chapter.quests = new Data_QuestItem[0];
            chapter.equipItems = new Data_EquipItem[0];
            chapter.inventoryItems = new Data_InventoryItem[0];
            chapter.learnedMoves = new Data_MovesItem[0];
        }
        chapters.chapters[0].events = new[] { act1 };
        ChapterManager manager = new GameObject("ChapterManager").AddComponent<ChapterManager>();
        manager.ChapterDatabase = chapters;
        manager.GlobalInventory = PlayerGlobalInventory.instance;

        manager.SkipToChapter(1);
        Assert.Equal(1, ActTracker.instance.LastActCompleted());
        Assert.True(ActTracker.instance.IsActComplete(1));
        Assert.False(ActTracker.instance.IsActComplete(2));
    }

    // The ticker characters as their assets are built: each loads its barks from the ticker dialog JSON.
    static Data_CharacterTickerDatabase Tickers(params string[] characters)
    {
        Data_CharacterTickerDatabase db = Asset<Data_CharacterTickerDatabase>("TickerDatabase");
        db.AllTickers = new List<Data_CharacterTickers>();
        foreach (string c in characters)
        {
            Data_CharacterTickers ticker = Asset<Data_CharacterTickers>("CharacterTicker_" + c);
            Set(ticker, "_characterName", c);
            Set(ticker, "_dialogDataPath", "dialogdata.json");
            db.AllTickers.Add(ticker);
        }
        db.ReloadTickers();
        return db;
    }

    [Fact]
    public void TickerShowsBarksFromTheJsonAndPassiveScenesInTurn()
    {
        Data_CharacterTickerDatabase tickers = Tickers("Misako", "Godai", "Thug");
        Data_CharacterTickers thug = tickers.AllTickers[2];
        Assert.Equal(DialogCharacterTypes.Thug, thug.CharacterType);
        Assert.Equal(new[] { "TICKER_THUG_SEEPLAYER_0", "TICKER_THUG_SEEPLAYER_1" }, thug.Dialogs.SeePlayer);
        Assert.Empty(thug.Dialogs.Misc);

        Room(Asset<Data_DialogScriptDatabase>("Scripts"), tickers);
        Words("TICKER_THUG_SEEPLAYER_1", "Fresh meat!");
        UI_DialogSystem ticker = UI_DialogSystem.instance;
        TextMeshProUGUI name = Get<TextMeshProUGUI>(ticker, "_characterText");
        TextMeshProUGUI line = Get<TextMeshProUGUI>(ticker, "_dialogText");

        ticker.AddDialogMessage("Thug", DialogTypes.SeePlayer, 1);
        PlayerLoopDriver.Tick(30);
        Assert.Equal("Thug:", name.text);
        Assert.Equal("Fresh meat!", line.text);
        PlayerLoopDriver.Tick(120);
        Assert.Equal(string.Empty, name.text);
        Assert.False(ticker.Playing);

        RCG_Event heard = Event("RCG_Event_HallwayChat", 1);
        HallwayChat(heard);

        PlayerLoopDriver.Tick(10);
        Assert.Equal(1, EventManager.instance.GetEventTimesFired(heard));
        Assert.Equal("Godai:", name.text);
        Assert.Equal(0x8C, (int)Math.Round(name.color.r * 255f));
        PlayerLoopDriver.Tick(90);
        Assert.Equal("Principal:", name.text);
        Assert.Equal("Back to class!", line.text);
    }

    // The canvas's tutorial card, closed below the screen.
    internal static UI_TutorialSlideIn TutorialCard()
    {
        GameObject cardGo = new GameObject("TutorialSlideIn", typeof(RectTransform));
        cardGo.SetActive(false);
        UI_TutorialSlideIn card = cardGo.AddComponent<UI_TutorialSlideIn>();
        RectTransform panel = Ui<RectTransform>("Panel", cardGo.transform);
        Set(card, "_panel", panel);
        Set(card, "_titleText", Ui<TextMeshProUGUI>("Title", panel));
        Set(card, "_descriptionText", Ui<TextMeshProUGUI>("Description", panel));
        Set(card, "_image", Ui<Image>("Image", panel));
        Set(card, "_closedPosition", new Vector2(0f, -500f));
        Set(card, "_openPosition", Vector2.zero);
        cardGo.SetActive(true);
        return card;
    }

    [Fact]
    public void TutorialTriggerSlidesItsCardInOnce()
    {
        Room(Asset<Data_DialogScriptDatabase>("Scripts"));
        Words("TUT_PHONE_TITLE", "Your phone", "TUT_PHONE_BODY", "Press Start to open it.");
        UI_TutorialSlideIn card = TutorialCard();
        RectTransform panel = Get<RectTransform>(card, "_panel");

        RCG_Event seen = Event("RCG_Event_Tutorial_Phone", 1);
        GameObject screen = new GameObject("PhoneScreen");
        screen.SetActive(false);
        TutorialTrigger trigger = screen.AddComponent<TutorialTrigger>();
        Set(trigger, "_tutorialEvent", seen);
        Set(trigger, "_titleKey", "TUT_PHONE_TITLE");
        Set(trigger, "_descriptionKey", "TUT_PHONE_BODY");
        screen.SetActive(true);

        trigger.ShowTutorial(0f);
        PlayerLoopDriver.Tick(30);
        Assert.True(card.Open);
        Assert.True(trigger.WasTriggered);
        Assert.Equal(GameStates.Tutorial, GameState.CurrentState);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Your phone", Get<TextMeshProUGUI>(card, "_titleText").text);
        Assert.Equal(Vector2.zero, panel.anchoredPosition);

        Press("Jump");
        PlayerLoopDriver.Tick(30);
        Assert.False(card.Open);
        Assert.Equal(GameStates.Playing, GameState.CurrentState);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(new Vector2(0f, -500f), panel.anchoredPosition);

        trigger.ShowTutorial(0f);
        PlayerLoopDriver.Tick(30);
        Assert.False(card.Open);
        Assert.Equal(1, EventManager.instance.GetEventTimesFired(seen));
    }

    [Fact]
    public void EachPickedQuestItemCountsOnceAndOnlyForItsQuest()
    {
        Data_QuestItem cans = Item<Data_QuestItem>("Quest_Cans", InventoryItemTypes.Quest);
        Data_QuestItem other = Item<Data_QuestItem>("Quest_Other", InventoryItemTypes.Quest);
        Data_QuestItemRequirement can = Item<Data_QuestItemRequirement>("Req_Can", InventoryItemTypes.QuestItem);
        can.AssociatedUseable = Item<Data_InventoryItem>("Can", InventoryItemTypes.Useable);
        can.AssociatedQuest = cans;
        Set(cans, "_questRequirements", new[] { new QuestRequirement { WhatToCollect = can, AmountToCollect = 2 } });
        Set(other, "_questRequirements", new[] { new QuestRequirement { WhatToCollect = Item<Data_QuestItemRequirement>("Req_Key", InventoryItemTypes.QuestItem), AmountToCollect = 1 } });
        Room(Asset<Data_DialogScriptDatabase>("Scripts"));
        QuestManager quests = Quests(cans, other);
        quests.AddQuestToInventory(cans);
        quests.AddQuestToInventory(other);

        Assert.True(PlayerGlobalInventory.instance.ReceiveItem(PlayerCharacters.Misako, can));
        Assert.Equal(1, quests.GetQuestActual(cans).QuestRequirements[0].AmountCollected);
        Assert.False(quests.CheckQuestDone(cans));
        Assert.Equal(0, quests.GetQuestActual(other).QuestRequirements[0].AmountCollected);
    }

    static readonly string[] IntroKeys = { "Intro_Misako", "Intro_Kyoko", "Intro_Kunio", "Intro_Riki" };

    // One two-line portrait script for each girl.
    static Data_DialogScriptDatabase IntroScripts()
    {
        Data_DialogScriptDatabase scripts = Asset<Data_DialogScriptDatabase>("Scripts");
        var list = new List<Data_DialogScript>();
        foreach (string k in IntroKeys)
            list.Add(Script(k, "Misako", "DLG_HEY", "Godai", "DLG_WHAT"));
        Set(scripts, "_scripts", list);
        return scripts;
    }

    static UI_PortraitDialogSystem IntroRoom(RCG_Event seen)
    {
        UI_PortraitDialogSystem portraits = Room(IntroScripts());
        Words("DLG_HEY", "Hey!", "DLG_WHAT", "What?");
        GameObject go = new GameObject("StartSceneWithPortraits");
        go.SetActive(false);
        StartSceneWithPortraits intro = go.AddComponent<StartSceneWithPortraits>();
        Set(intro, "_scriptDatabase", Get<Data_DialogScriptDatabase>(UI_DialogSystem.instance, "_dialogDatabase"));
        Set(intro, "_scriptKeys", IntroKeys);
        Set(intro, "_dontPlayIfFiredEvent", seen);
        Set(intro, "allActionDuringLine", new ActionToPlayDuringVO[0]);
        Set(intro, "_SubBossEntity", new SubBossBaseEntity[0]);
        Set(intro, "_StartBossFight", false);
        UnityEvent finished = new UnityEvent();
        finished.AddListener(() => EventManager.instance.CallEvent(seen));
        Set(intro, "_OnFinishPortrait", finished);
        go.SetActive(true);
        PlayerLoopDriver.Tick(30);
        return portraits;
    }

    [Fact]
    public void StartSceneWithPortraitsPlaysOnlyUntilItsEventHasFired()
    {
        RCG_Event seen = Event("RCG_Event_ParkIntroSeen", 1);
        UI_PortraitDialogSystem portraits = IntroRoom(seen);
        Assert.True(portraits.IsPlaying);
        Assert.True(PlayerManager.Instance.PlayerOne.GetComponent<PlayerInput>().LockInput);
        Press("Jump");
        PlayerLoopDriver.Tick(30);
        Press("Jump");
        PlayerLoopDriver.Tick(30);
        Assert.False(portraits.IsPlaying);
        Assert.Equal(1, EventManager.instance.GetEventTimesFired(seen));

        portraits = IntroRoom(seen);
        Assert.False(portraits.IsPlaying);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(PlayerManager.Instance.PlayerOne.GetComponent<PlayerInput>().LockInput);
    }

    static readonly string[] CatKeys = { "Start", "Middle", "Done" };

    static Data_DialogScriptDatabase CatScripts()
    {
        Data_DialogScriptDatabase scripts = Asset<Data_DialogScriptDatabase>("Scripts");
        var list = new List<Data_DialogScript>();
        foreach (string k in CatKeys)
            list.Add(Script("Cat_" + k, "Godai", "DLG_" + k.ToUpper()));
        Set(scripts, "_scripts", list);
        return scripts;
    }

    // Godai, who asks for the lost cat: his scripts for each girl, and his chat once the quest is over.
    static InteractEntity_QuestNPC Godai(string questName, RCG_Event[] middleEvents)
    {
        Words("DLG_START", "Find my cat?", "DLG_MIDDLE", "Still lost.", "DLG_DONE", "Thanks!",
            "TICKER_GODAI_MISC_0", "Nice day.", "TICKER_GODAI_MISC_1", "Nice day.");
        InteractEntity_QuestNPC npc = Interactable<InteractEntity_QuestNPC>("Godai");
        Set(npc, "_npcName", "Godai");
        Set(npc, "_questName", questName);
        Set(npc, "_usesPortraitIncomplete", true);
        foreach (string k in CatKeys)
            Set(npc, k == "Start" ? "_scriptStartQuestKey" : k == "Middle" ? "_scriptInProgressQuestKey" : "_scriptCompleteQuesKey",
                new[] { "Cat_" + k, "Cat_" + k, "Cat_" + k, "Cat_" + k });
        Set(npc, "_startQuestEvents", new RCG_Event[0]);
        Set(npc, "_middleQuestEvents", middleEvents);
        Set(npc, "_endQuestEvents", new RCG_Event[0]);
        Set(npc, "_miscMessages", new[] { 0, 1 });
        npc.gameObject.SetActive(true);
        PlayerLoopDriver.Tick(2);
        return npc;
    }

    [Fact]
    public void QuestNpcOnlyRemindsUntilTheItemsAreInAndOnlyChatsOnceItIsOver()
    {
        Data_QuestItem quest = Item<Data_QuestItem>("Quest_LostCat", InventoryItemTypes.Quest);
        Set(quest, "_questRequirements", new[] { new QuestRequirement { WhatToCollect = Item<Data_QuestItemRequirement>("Req_Collar", InventoryItemTypes.QuestItem), AmountToCollect = 1 } });
        UI_PortraitDialogSystem portraits = Room(CatScripts(), Tickers("Godai"));
        QuestManager quests = Quests(quest);
        RCG_Event reminded = Event("RCG_Event_CatReminder", 5);
        InteractEntity_QuestNPC npc = Godai("Quest_LostCat", new[] { reminded });
        quests.AddQuestToInventory(quest);
        npc.ToggleQuestAccepted(true);

        bool ok;
        npc.Interact(0, out ok);
        PlayerLoopDriver.Tick(20);
        Assert.True(portraits.IsPlaying);
        Assert.Equal("Cat_Middle", portraits.CurrentScript.name);
        Assert.Equal(1, EventManager.instance.GetEventTimesFired(reminded));
        Press("Jump");
        PlayerLoopDriver.Tick(20);
        Assert.False(portraits.IsPlaying);
        Assert.Equal(QuestStates.InProgress, quests.GetQuestActual(quest).QuestState);

        // Set to remind in the ticker instead, he says it there.
        Set(npc, "_usesPortraitIncomplete", false);
        Set(npc, "_tickerInProgressQuest", "DLG_MIDDLE");
        npc.ResetInteract();
        npc.Interact(PlayerManager.Instance.PlayerOne, out ok);
        PlayerLoopDriver.Tick(30);
        Assert.False(portraits.IsPlaying);
        Assert.Equal("Still lost.", Get<TextMeshProUGUI>(UI_DialogSystem.instance, "_dialogText").text);
        Assert.Equal(2, EventManager.instance.GetEventTimesFired(reminded));

        quests.FullCompleteQuest(quest);
        PlayerLoopDriver.Tick(2);
        npc.ResetInteract();
        npc.Interact(PlayerManager.Instance.PlayerOne, out ok);
        PlayerLoopDriver.Tick(100);
        Assert.False(portraits.IsPlaying);
        Assert.Equal("Godai:", Get<TextMeshProUGUI>(UI_DialogSystem.instance, "_characterText").text);
        Assert.Equal("Nice day.", Get<TextMeshProUGUI>(UI_DialogSystem.instance, "_dialogText").text);
        Assert.Equal(2, EventManager.instance.GetEventTimesFired(reminded));
    }

    // A passive scene in the hallway: Godai then the principal speak (voiced) when a player walks in.
    static PassiveSceneTrigger HallwayChat(RCG_Event heard)
    {
        Words("PSV_GODAI_0", "Kids these days.", "PSV_PRINCIPAL_0", "Back to class!");
        Data_PassiveDialogScript chat = Asset<Data_PassiveDialogScript>("Hallway_Chat");
        chat.ScriptName = "Hallway_Chat";
        foreach (string speaker in new[] { "Godai", "Principal" })
        {
            chat.PassiveDialogLines.Add(new PassiveDialogLine { Character = speaker, Dialog = "PSV_" + speaker.ToUpper() + "_0", VOPath = "event:/VO/Hallway/", VOLine = speaker });
            FMODUnity.RuntimeManager.SetEventLength("event:/VO/Hallway/" + speaker, 1000);
        }
        GameObject zone = new GameObject("PassiveTrigger");
        zone.SetActive(false);
        zone.AddComponent<BoxCollider>().isTrigger = true;
        PassiveSceneTrigger trigger = zone.AddComponent<PassiveSceneTrigger>();
        Set(trigger, "_scriptToPlay", chat);
        Set(trigger, "_eventToCall", heard);
        Set(trigger, "_OnPlayDialog", new UnityEvent());
        trigger.DisableOnPlaydialog = true;
        zone.SetActive(true);
        PlayerManager.Instance.PlayerOne.gameObject.AddComponent<BoxCollider>();
        return trigger;
    }

    [Fact]
    public void PassiveSceneWaitsOutThePauseMenuAndPlaysOnce()
    {
        Room(Asset<Data_DialogScriptDatabase>("Scripts"), Tickers("Godai"));
        RCG_Event heard = Event("RCG_Event_HallwayChat", 3);
        HallwayChat(heard);
        TextMeshProUGUI name = Get<TextMeshProUGUI>(UI_DialogSystem.instance, "_characterText");
        PlayerLoopDriver.Tick(10);
        Assert.Equal("Godai:", name.text);

        GameState.CurrentState = GameStates.Paused;
        Time.timeScale = 0f;
        PlayerLoopDriver.Tick(120);
        Assert.Equal("Godai:", name.text);
        Assert.Equal(0f, name.color.a);
        GameState.CurrentState = GameStates.Playing;
        Time.timeScale = 1f;
        PlayerLoopDriver.Tick(2);
        Assert.Equal(1f, name.color.a);
        PlayerLoopDriver.Tick(60);
        Assert.Equal("Principal:", name.text);

        // Walking out and in again does not replay it.
        Transform misako = PlayerManager.Instance.PlayerOne.transform;
        misako.position = new Vector3(50f, 0f, 0f);
        PlayerLoopDriver.Tick(120);
        misako.position = Vector3.zero;
        PlayerLoopDriver.Tick(10);
        Assert.Equal(1, EventManager.instance.GetEventTimesFired(heard));
        Assert.Equal(string.Empty, name.text);
    }

    [Fact]
    public void PortraitSceneTriggerPlaysItsScriptLineByLineAndFiresItsEvent()
    {
        string[] keys = IntroKeys;
        UI_PortraitDialogSystem portraits = Room(IntroScripts());
        Words("DLG_HEY", "Hey!", "DLG_WHAT", "What?");

        RCG_Event seen = Event("RCG_Event_IntroSeen", 1);
        GameObject triggerGo = new GameObject("PortraitTrigger");
        triggerGo.SetActive(false);
        PortraitSceneTrigger trigger = triggerGo.AddComponent<PortraitSceneTrigger>();
        Set(trigger, "_scriptDatabase", Get<Data_DialogScriptDatabase>(UI_DialogSystem.instance, "_dialogDatabase"));
        Set(trigger, "_scriptKeys", keys);
        Set(trigger, "_eventToCall", seen);
        Set(trigger, "_secondaryEventsToCall", new RCG_Event[0]);
        Set(trigger, "_onCallEvent", new UnityEvent());
        Set(trigger, "_callEventsAfterPortraits", true);
        triggerGo.SetActive(true);

        trigger.PlayDialog();
        PlayerLoopDriver.Tick(30);
        Assert.True(portraits.IsPlaying);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(GameStates.Paused, GameState.CurrentState);
        Assert.Equal("Misako:", Get<TextMeshProUGUI>(portraits, "_characterName").text);

        Press("Jump");
        PlayerLoopDriver.Tick(30);
        Assert.True(portraits.IsPlaying);
        Assert.Equal("Godai:", Get<TextMeshProUGUI>(portraits, "_characterName").text);
        Assert.Equal(0, EventManager.instance.GetEventTimesFired(seen));

        Press("Jump");
        PlayerLoopDriver.Tick(30);
        Assert.False(portraits.IsPlaying);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(GameStates.Playing, GameState.CurrentState);
        Assert.Equal(1, EventManager.instance.GetEventTimesFired(seen));
    }
}
