using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SaveTests : System.IDisposable
{
    public void Dispose()
    {
        Menu.Restore();
    }

    static string SaveFile => Path.Combine(Application.persistentDataPath, "_savedata", "savefile.sav");

    // A PersistentData as a new run of the game makes it: it reads the save file from disk.
    public static PersistentData Fresh(int slot)
    {
        PersistentData data = new GameObject("PersistentData (fresh)").AddComponent<PersistentData>();
        data.Init();
        data.SetCurrentFileSlot(slot);
        return data;
    }

    // The saving icon and the corrupt-save dialog: each prefab holds a CanvasGroup child that it fades.
    public static void BootWithDialogs()
    {
        Game.Boot();
        var dialogs = new List<MonoBehaviour>(Object.FindObjectsOfType<UI_Saving>(true));
        dialogs.AddRange(Object.FindObjectsOfType<UI_CorruptSave>(true));
        foreach (MonoBehaviour dialog in dialogs)
        {
            var field = dialog.GetType().GetField("_canvasGroup", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (field.GetValue(dialog) as CanvasGroup == null)
            {
                GameObject canvas = new GameObject("Canvas");
                canvas.transform.SetParent(dialog.transform);
                field.SetValue(dialog, canvas.AddComponent<CanvasGroup>());
            }
        }
    }

    [Fact]
    public void SaveAllWritesTheSlotAndAFreshPersistentDataLoadsItBack()
    {
        Menu.Boot();
        PersistentData data = PersistentData.Instance;
        data.SetCurrentFileSlot(4);
        data.Money.Set("Riki", 321f);
        data.Level.Set("Riki", 7);
        data.PlayerInventory.Get("Riki").Add(new PersistentData.SaveDataInventoryItem("ITEM_SODA", InventoryItemTypes.Useable, new List<int> { 2 }));
        SaveScene.Set("World_2_Mall", "DoorEast");
        data.SaveAll();
        PlayerLoopDriver.Tick(20);

        Assert.True(File.Exists(SaveFile));
        PersistentData fresh = Fresh(4);
        Assert.Equal(321f, fresh.Money.Get("Riki"));
        Assert.Equal(7, fresh.Level.Get("Riki"));
        Assert.Equal("ITEM_SODA", fresh.PlayerInventory.Get("Riki")[0].ItemID);
        Assert.Equal(2, fresh.PlayerInventory.Get("Riki")[0].AmountCollectedList[0]);
        Assert.Equal("World_2_Mall", fresh.SaveScene);
        Assert.Equal("DoorEast", fresh.SaveDoor);

        // Another slot keeps its own (empty) data.
        fresh.SetCurrentFileSlot(5);
        Assert.Equal(0f, fresh.Money.Get("Riki"));
        Assert.Equal(string.Empty, fresh.SaveScene);
        Object.DestroyImmediate(fresh.gameObject);

        // Quitting right after a save writes it at once.
        data.Money.Set("Riki", 123f);
        data.SaveAll();
        data.gameObject.SendMessage("OnApplicationQuit");
        fresh = Fresh(4);
        Assert.Equal(123f, fresh.Money.Get("Riki"));
        Object.DestroyImmediate(fresh.gameObject);
    }

    [Fact]
    public void AnUnreadableSaveFileShowsTheCorruptSaveDialogInsteadOfThrowing()
    {
        Menu.Boot();
        PersistentData.Instance.SetCurrentFileSlot(0);
        PersistentData.Instance.WriteOperation();
        byte[] good = File.ReadAllBytes(SaveFile);
        File.WriteAllBytes(SaveFile, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
        try
        {
            PersistentData fresh = Fresh(0);
            UI_CorruptSave dialog = LoadRequiredAssets.GetLoadedComponent<UI_CorruptSave>();
            Assert.True(dialog.gameObject.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(string.Empty, fresh.SaveScene);
            Object.DestroyImmediate(fresh.gameObject);

            // Accepting hides it and the game runs again.
            dialog.Hide();
            PlayerLoopDriver.Tick(30);
            Assert.False(dialog.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);

            // A readable file that holds what the game never saves is refused the same way.
            using (FileStream stream = File.Create(SaveFile))
            {
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new System.Collections.Hashtable { { "Extra", new System.Version(1, 0) } });
            }
            fresh = Fresh(0);
            Assert.True(dialog.gameObject.activeSelf);
            Assert.False(SaveManager_Main.HasData("Extra"));
            Object.DestroyImmediate(fresh.gameObject);
            dialog.Hide();
            PlayerLoopDriver.Tick(30);
        }
        finally
        {
            Time.timeScale = 1f;
            File.WriteAllBytes(SaveFile, good);
            SaveManager_Main.LoadFilePlatformSpecific();
        }
    }

    [Fact]
    public void SaveAndExitSavesTheRunAndReturnsToTheMainMenu()
    {
        Menu.Boot();
        Menu.Load("World_1_Detention");
        GameState.CurrentState = GameStates.Playing;
        GameplayUI();
        PersistentData.Instance.SetCurrentFileSlot(6);
        SaveScene.Set("World_1_Detention", "DoorHall");
        PersistentData.Instance.Money.Set("Kunio", 77f);

        SessionManager.instance.SaveAndExit();
        Assert.Equal(0f, Time.timeScale);
        PlayerLoopDriver.Tick(120);

        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        PersistentData onDisk = Fresh(6);
        Assert.Equal(77f, onDisk.Money.Get("Kunio"));
        Assert.Equal("DoorHall", onDisk.SaveDoor);
        Object.DestroyImmediate(onDisk.gameObject);
    }

    // What the GameplayUI scene holds for leaving the game: the screen-lock chains, the tutorial card, the dialog
    // ticker, the HUD, and the phones (closed; given by the caller, or none).
    public static GameObject GameplayUI(bool noPhones = true)
    {
        GameObject ui = new GameObject("GameplayUI");
        ui.SetActive(false);
        UI_ScreenLockChains chains = Menu.Child(ui, "Chains").AddComponent<UI_ScreenLockChains>();
        Menu.Set(chains, "_lockAnimator", chains.gameObject.AddComponent<Animator>());
        Menu.Set(chains, "_chainAnimators", new Animator[0]);
        UI_TutorialSlideIn tutorial = Menu.Child(ui, "TutorialSlideIn").AddComponent<UI_TutorialSlideIn>();
        Menu.Set(tutorial, "_panel", Menu.Child(tutorial.gameObject, "Panel").AddComponent<RectTransform>());
        UI_DialogSystem dialog = Menu.Child(ui, "DialogSystem").AddComponent<UI_DialogSystem>();
        Menu.Set(dialog, "_characterText", Menu.Text("Name", dialog.transform));
        Menu.Set(dialog, "_dialogText", Menu.Text("Text", dialog.transform));
        Menu.Set(dialog, "_textAnimManager", dialog.gameObject.AddComponent<DG.Tweening.DOTweenAnimation>());
        Menu.Set(dialog, "_characters", ScriptableObject.CreateInstance<Data_CharacterTickerDatabase>());
        GameObject hud = new GameObject("HUD");
        hud.SetActive(false);
        UI_HUDManager.Instance = hud.AddComponent<UI_HUDManager>();
        if (noPhones)
        {
            UI_PhoneManager phones = Menu.Child(ui, "Phones").AddComponent<UI_PhoneManager>();
            Menu.Set(phones, "_phones", new UI_PhoneDisplayManager[0]);
            Menu.Set(phones, "_darkenBackgroundImage", Menu.Child(phones.gameObject, "Darken").AddComponent<UnityEngine.UI.Image>());
        }
        ui.SetActive(true);
        return ui;
    }
}
