using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// xUnit makes a new instance for each test and disposes it afterwards, so Restore runs once after
/// every test here, pass or fail.
/// </summary>
public class MenuTests : IDisposable
{
    public void Dispose()
    {
        // Restore returns at once when Boot has never run, because its settings snapshot is still
        // null.
        Menu.Restore();
    }

    // ---- Intro and title ----

    [Fact]
    public void IntroRunsLegalScreensAndMoviesThenShowsTheTitle()
    {
        // Boot comes first because it settles what an earlier test left running and fills the
        // singleton fields the menu components read.
        Menu.Boot();
        // Intro.Build both builds the MainMenu screens and starts them, so the intro is already
        // running when it returns.
        Intro i = Intro.Build();

        // The legal screen shows; the fader's animation reports it faded out, then in again after the wait.
        PlayerLoopDriver.Tick(5);
        // After five frames the single legal screen configured in Intro.Build is active.
        Assert.True(i.Legal.gameObject.activeSelf);
        // The fader callbacks are called by hand. The Animator that Intro.Build attaches to the
        // cover has no controller set, so nothing else raises these events.
        i.Fader.OnFadedOut();
        PlayerLoopDriver.Tick(40);
        // The cover is made fully opaque black before OnFadedIn, which is the state a finished
        // fade to black would leave.
        i.Cover.color = Color.black;
        i.Fader.OnFadedIn();

        // The first movie plays; Start skips it, the second plays to its end and the title screen shows.
        VideoPlayer player = i.Movie.GetComponent<VideoPlayer>();
        Assert.True(player.isPlaying);
        // The url ends with the first Cinematic's ClipName plus ".mp4", and the clips play in the
        // array order set in Intro.Build.
        Assert.EndsWith("intro_01.mp4", player.url);
        // A single Start press skips because Intro.Build sets _AllowOnePressStartSkip. The player
        // then moves on to the second clip.
        Menu.Press("Start");
        Assert.EndsWith("intro_02.mp4", player.url);
        // Here 150 frames let the second clip finish, after which the intro hands over to its next
        // screen, "Start".
        PlayerLoopDriver.Tick(150);
        Assert.False(player.isPlaying);
        // The manager's current screen follows the intro's _nextScreen, which Scene.Screen set to
        // "Start", the title screen's name.
        Assert.Same(i.Title, i.Menu.Manager.CurrentScreen);
        Assert.True(i.Title.gameObject.activeSelf);
        Assert.False(i.Screen.gameObject.activeSelf);
        // By the time the title shows, the MusicManager singleton reports music playing.
        Assert.True(MusicManager.instance.IsPlaying);

        // The global input reads each pad button it names, Back too.
        Rewired.ReInput.players.GetPlayer(0).SetButton("Back", true);
        // One frame lets GlobalInput read the pressed Back button before the assertion.
        PlayerLoopDriver.Tick(1);
        Assert.True(GlobalInput.instance.ButtonDown(GlobalInput.Buttons.Back));
        // The button is released here so the press does not carry into later frames. Restore also
        // clears both players' input.
        Rewired.ReInput.players.GetPlayer(0).SetButton("Back", false);
    }

    /// <summary>
    /// The language choice is made when the intro screen is built and started, so each Intro.Build
    /// call below makes it again against the save's current flag.
    /// </summary>
    [Fact]
    public void SubtitlesFollowTheSystemLanguageUntilTheSaveKeepsItsOwn()
    {
        Menu.Boot();

        // First run: the save has no language of its own yet, so the system's is taken and kept from now on.
        Application.SetSystemLanguage(SystemLanguage.French);
        // UseInGameLanguage false marks the save as having no language of its own, which is what
        // makes the intro take the system language.
        PersistentData.Instance.UseInGameLanguage = false;
        Intro.Build();
        // The French system language maps to the French subtitle language, and the flag flips to
        // true so the choice is kept.
        Assert.Equal(LocalizationLanguages.French, GlobalSettings.instance.SubtitleLanguage);
        Assert.True(PersistentData.Instance.UseInGameLanguage);

        // Later runs keep the language chosen in the game.
        GlobalSettings.instance.SetSubtitleLanguage(LocalizationLanguages.German);
        // The system language is still French here, yet German stays, because the first build set
        // UseInGameLanguage to true.
        Intro.Build();
        Assert.Equal(LocalizationLanguages.German, GlobalSettings.instance.SubtitleLanguage);
    }

    // The MainMenu's intro screen (one legal screen, two movies) before the title and file screens.
    class Intro
    {
        /// <summary>
        /// The Menu.Scene holding the manager, the input system and the registered screens. The
        /// fields below are the parts the test drives or checks.
        /// </summary>
        public Menu.Scene Menu;
        public UI_ScreenIntro Screen;
        public UI_ScreenStart Title;
        public RectTransform Legal;
        public UnityEngine.UI.Image Cover;
        public BlackFaderCallbackEvents Fader;
        public quaveLia.MoviePlayer Movie;

        public static Intro Build()
        {
            // The intro keeps a static flag that it has already played. Resetting it lets this
            // build play the intro again after an earlier test.
            global::Menu.SetStatic(typeof(UI_ScreenIntro), "AlreadyDoneDidThat", false);
            // The global:: prefix is needed because, inside Intro, the Menu field of this class
            // hides the static Menu helper class.
            Intro i = new Intro { Menu = global::Menu.Build() };
            // Screens chain by name: Intro goes to "Start", Start goes to "FileSelect", and
            // FileSelect goes to "GameSelect".
            UI_ScreenIntro intro = i.Screen = i.Menu.Screen<UI_ScreenIntro>("Intro", "Start");
            i.Title = i.Menu.Screen<UI_ScreenStart>("Start", "FileSelect");
            UI_ScreenFileSelect files = i.Menu.Screen<UI_ScreenFileSelect>("FileSelect", "GameSelect");
            // Legal, Cover and Movie are children of the intro screen object, so they are shown
            // and hidden with it.
            i.Legal = global::Menu.Child(intro.gameObject, "Legal").AddComponent<RectTransform>();
            i.Cover = global::Menu.Child(intro.gameObject, "Cover").AddComponent<UnityEngine.UI.Image>();
            i.Fader = i.Cover.gameObject.AddComponent<BlackFaderCallbackEvents>();
            i.Movie = global::Menu.Child(intro.gameObject, "Movie").AddComponent<quaveLia.MoviePlayer>();
            // One legal screen that waits 0.5 seconds before it fades out.
            global::Menu.Set(intro, "_allLegalScreenRoots", new[] { new UI_ScreenIntro.LegalScreenInformation { LegalScreenRoot = i.Legal, WaitToFadeOut = 0.5f } });
            // Two clips; their order decides which url the test sees first and which one a Start
            // press skips to.
            global::Menu.Set(intro, "_allVideoClips", new[] { new CinematicManager.Cinematic { ClipName = "intro_01" }, new CinematicManager.Cinematic { ClipName = "intro_02" } });
            global::Menu.Set(intro, "_fadeToBlackCover", i.Cover);
            // The legal screen animator shares the cover object with the fader callbacks and gets
            // no controller.
            global::Menu.Set(intro, "_legalScreenAnimator", i.Cover.gameObject.AddComponent<Animator>());
            global::Menu.Set(intro, "_videoPlayer", i.Movie);
            global::Menu.Set(intro, "_videoPlayerCamera", global::Menu.Child(intro.gameObject, "MovieCamera").AddComponent<Camera>());
            global::Menu.Set(intro, "_startFrame", global::Menu.Child(intro.gameObject, "StartFrame").AddComponent<UnityEngine.UI.Image>());
            global::Menu.Set(intro, "_SkipCanvas", global::Menu.Child(intro.gameObject, "Skip"));
            // The legal text sits under the Legal root, so it appears and disappears with that
            // screen.
            global::Menu.Set(intro, "_legalText", global::Menu.Text("LegalText", i.Legal));
            // The file select screen is handed to the intro as well as being registered in the
            // scene.
            global::Menu.Set(intro, "_fileSelect", files);
            global::Menu.Set(intro, "_AllowOnePressStartSkip", true);
            global::Menu.TitleParts(i.Title);
            // Start is called only after every screen is registered, because it passes the scene's
            // screen list to the manager once and activates the canvas.
            i.Menu.Start();
            return i;
        }
    }

    // ---- Save slots ----

    [Fact]
    public void FileSelectDeletesASlotAfterConfirmingAndOffersNewGamePlusOnAFinishedOne()
    {
        Menu.Boot();
        // The saves are written through the live PersistentData singleton, switching its current
        // slot between writes.
        PersistentData data = PersistentData.Instance;
        // Slot index 1 is file B in the menu, as Options[1] below shows.
        data.SetCurrentFileSlot(1);
        // Slot 1 gets a saved scene and door, plus 50 money for Misako, before WriteOperation puts
        // it in the file.
        SaveScene.Set("World_2_Mall", "DoorEast");
        data.Money.Set("Misako", 50f);
        data.WriteOperation();
        data.SetCurrentFileSlot(2);
        SaveScene.Set("World_7_Finale", "DoorRoof");
        // Slot 2 (file C) is saved with ShowNewGameOptions on, which is what makes the file select
        // offer New Game+ for it.
        data.SetShowNewGameOptions(true);
        data.WriteOperation();
        // The in-memory flag is turned back off, so only slot 2's file carries it.
        data.SetShowNewGameOptions(false);

        Menu.Scene m = Menu.Build();
        // Files.Build registers FileSelect, then GameSelect is registered, and Start is called
        // only after both.
        Files f = Files.Build(m);
        UI_ScreenGameSelect game = m.Screen<UI_ScreenGameSelect>("GameSelect", "CharacterSelect");
        Menu.GameSelectParts(game);
        m.Start();
        // By the time Start's two frames have run, each option has read its slot's save.
        Assert.Equal("World_2_Mall", f.Options[1].SaveScene);

        // Slot B: the right trigger asks to delete it; "no" closes the question, then left to "yes", accept, and its
        // data is gone from the file.
        Menu.Move("MoveVertical", -1);
        // With the cursor on file B, Block asks to delete it.
        Menu.Press("Block");
        Assert.True(f.Delete.gameObject.activeSelf);
        // The dialog starts on "no", so Jump there just closes it.
        Menu.Press("Jump");
        Assert.False(f.Delete.gameObject.activeSelf);
        // Thirty frames let the dialog finish closing before it is opened again.
        PlayerLoopDriver.Tick(30);
        Menu.Press("Block");
        Assert.True(f.Delete.gameObject.activeSelf);
        // Files.Confirm places "yes" to the left of "no", so one push left selects it.
        Menu.Move("MoveHorizontal", -1);
        Menu.Press("Jump");
        // These frames let yes's press animation end, which calls the screen's CloseConfirm.
        PlayerLoopDriver.Tick(30);
        Assert.False(f.Delete.gameObject.activeSelf);
        // Once the slot is deleted, the option shows an empty scene name.
        Assert.Equal(string.Empty, f.Options[1].SaveScene);
        // SaveTests.Fresh(1) reads slot 1 from the file into a separate PersistentData object,
        // which is destroyed once checked.
        PersistentData onDisk = SaveTests.Fresh(1);
        Assert.Equal(string.Empty, onDisk.SaveScene);
        // The deletion cleared the money too: 50 before, 0 now.
        Assert.Equal(0f, onDisk.Money.Get("Misako"));
        // Switching the fresh object to slot 2 shows that deleting B left C's save alone.
        onDisk.SetCurrentFileSlot(2);
        Assert.Equal("World_7_Finale", onDisk.SaveScene);
        Object.DestroyImmediate(onDisk.gameObject);

        // Slot C finished the game: choosing it offers New Game+; "yes" starts it on that slot.
        Menu.Move("MoveVertical", -1);
        // Jump on file C opens the New Game+ confirm instead of loading, since C was saved with
        // the new-game options flag.
        Menu.Press("Jump");
        Assert.True(f.NewGame.gameObject.activeSelf);
        PlayerLoopDriver.Tick(20);
        // Left to "yes", as in the delete dialog.
        Menu.Move("MoveHorizontal", -1);
        Menu.Press("Jump");
        PlayerLoopDriver.Tick(60);
        // The current slot is 2 (file C), the game is in New Game+, and the saved scene is
        // cleared.
        Assert.Equal(2, PersistentData.Instance.CurrentFileSlot);
        Assert.True(PersistentData.Instance.IsNewGamePlus);
        Assert.Equal(string.Empty, PersistentData.Instance.SaveScene);
        // Accepting moves the manager on to FileSelect's next screen, GameSelect.
        Assert.Same(game, m.Manager.CurrentScreen);
        Assert.True(game.gameObject.activeSelf);
        // The New Game+ flag is cleared so later tests start without it.
        PersistentData.Instance.SetNewGamePlus(false);
    }

    // The file select screen: three slots (A, B, C) under each other and its two confirm dialogs.
    class Files
    {
        /// <summary>
        /// The file select screen, registered with "GameSelect" as the screen after it.
        /// </summary>
        public UI_ScreenFileSelect Screen;
        /// <summary>
        /// Indexes 0, 1 and 2 are files A, B and C.
        /// </summary>
        public UI_FileSelectOption[] Options = new UI_FileSelectOption[3];
        /// <summary>
        /// The delete dialog and the New Game+ dialog, both hidden until the screen opens them.
        /// </summary>
        public UI_Confirm Delete, NewGame;

        public static Files Build(Menu.Scene m)
        {
            Files f = new Files { Screen = m.Screen<UI_ScreenFileSelect>("FileSelect", "GameSelect") };
            // One completion data object is shared by the screen and all three options. Each of
            // its three databases gets an empty instance, and it also gets an event object.
            Data_FileSelect completion = ScriptableObject.CreateInstance<Data_FileSelect>();
            foreach (string db in new[] { "MovesDatabase", "EquipsDatabase", "ItemsDatabase" })
                Menu.Set(completion, db, ScriptableObject.CreateInstance<Data_InventoryDatabase>());
            Menu.Set(completion, "StatueGameEvent", ScriptableObject.CreateInstance<RCG_Event>());
            List<UI_InputSelectable> buttons = new List<UI_InputSelectable>();
            // For i = 0, 1, 2 the character "ABC"[i] names the child FileA, FileB or FileC and
            // gives the option's slot letter.
            for (int i = 0; i < 3; i++)
            {
                GameObject slot = Menu.Child(f.Screen.gameObject, "File" + "ABC"[i]);
                UI_FileSelectOption o = f.Options[i] = slot.AddComponent<UI_FileSelectOption>();
                // Each option gets its five text fields as new texts under its slot, each named
                // after its field.
                foreach (string text in new[] { "_fileText", "_progressText", "_mainAreaText", "_subAreaText", "_debugInfoText" })
                    Menu.Set(o, text, Menu.Text(text, slot.transform));
                Menu.Set(o, "_previewImage", Menu.Child(slot, "Preview").AddComponent<UnityEngine.UI.Image>());
                Menu.Set(o, "_hovered", Menu.Child(slot, "Hovered"));
                Menu.Set(o, "_unhovered", Menu.Child(slot, "Unhovered"));
                Menu.Set(o, "_completionData", completion);
                Menu.Set(o, "_fileTextSlot", "ABC"[i].ToString());
                // The slot's button is a child of the slot, not the option itself.
                buttons.Add(Menu.Selectable(slot, "Button"));
                // From the second slot on, each button links to the one above: A and B at i = 1, B
                // and C at i = 2. A has no Up link and C has no Down link.
                if (i > 0)
                {
                    buttons[i - 1].Navigation.Down = buttons[i];
                    buttons[i].Navigation.Up = buttons[i - 1];
                }
            }
            // Navigation starts on file A.
            Menu.Set(f.Screen, "_startSelectable", buttons[0]);
            Menu.Set(f.Screen, "_selectables", buttons);
            // Both dialogs call the screen's CloseConfirm when yes's press animation ends.
            f.Delete = Confirm(f.Screen.gameObject, "ConfirmDelete", f.Screen.CloseConfirm);
            f.NewGame = Confirm(f.Screen.gameObject, "ConfirmNewGame", f.Screen.CloseConfirm);
            Menu.Set(f.Screen, "_confirmDelete", f.Delete);
            Menu.Set(f.Screen, "_confirmNewGame", f.NewGame);
            // The options array is the same one the test reads through Options.
            Menu.Set(f.Screen, "_fileSelectOptions", f.Options);
            Menu.Set(f.Screen, "_completionData", completion);
            Menu.Set(f.Screen, "_buttonPrompt", f.Screen.gameObject.AddComponent<ButtonPromptText>());
            Menu.Set(f.Screen, "_promptText", Menu.Text("Prompt", f.Screen.transform));
            return f;
        }

        // A yes/no dialog (hidden): "no" first, "yes" to its left; the end of "yes"'s press animation closes it.
        public static UI_Confirm Confirm(GameObject screen, string name, UnityEngine.Events.UnityAction close)
        {
            // The dialog object is a child of the screen and is hidden before it is returned.
            GameObject go = Menu.Child(screen, name);
            UI_Confirm confirm = go.AddComponent<UI_Confirm>();
            // Each option is its own selectable child, linked only sideways: left from "no"
            // reaches "yes", and right from "yes" reaches "no".
            UI_ConfirmOption yes = Option(go, "Yes"), no = Option(go, "No");
            no.Selectable.Navigation.Left = yes.Selectable;
            yes.Selectable.Navigation.Right = no.Selectable;
            // With close null, as for the phone's quit dialog, "yes" gets no listener on
            // OnSelectEnded.
            if (close != null)
                ((UnityEngine.Events.UnityEvent)Menu.Get(yes, "OnSelectEnded")).AddListener(close);
            Menu.Set(confirm, "_yesOption", yes);
            Menu.Set(confirm, "_noOption", no);
            // The dialog opens on "no".
            confirm.StartOption = no;
            go.SetActive(false);
            return confirm;
        }

        static UI_ConfirmOption Option(GameObject parent, string name)
        {
            // The selectable and the confirm option share one object, and the option keeps a
            // reference to the selectable for navigation.
            UI_InputSelectable button = Menu.Selectable(parent, name);
            UI_ConfirmOption option = button.gameObject.AddComponent<UI_ConfirmOption>();
            option.Selectable = button;
            // SelectAnim is a LerpTool on that same object.
            Menu.Set(option, "SelectAnim", button.gameObject.AddComponent<LerpTool>());
            return option;
        }
    }

    // ---- Mode and character ----

    [Fact]
    public void ModeAndCharacterSelectSetTheGameAndLoadTheSavedSceneOrTheFirstOne()
    {
        Menu.Boot();
        // Slot 0 is deleted so that the later load finds no saved scene and goes to the first one.
        PersistentData.Instance.DeleteFileSlot(0);
        PersistentData.Instance.SetCurrentFileSlot(0);
        // Defaults set the starting values that the sideways pushes toggle from.
        GlobalSettings.instance.SetToDefaults();
        Menu.Scene m = Menu.Build();
        UI_ScreenGameSelect game = m.Screen<UI_ScreenGameSelect>("GameSelect", "CharacterSelect");
        Menu.GameSelectParts(game);
        // The data component owns the toggle methods the rows call.
        UI_GameSelectData data = game.gameObject.AddComponent<UI_GameSelectData>();
        // players is the screen's start selectable, the "GameSelectButton" that Scene.Screen made;
        // next is the button GameSelectParts made.
        UI_InputSelectable players = game.StartSelectable, difficulty = Menu.Selectable(game.gameObject, "Difficulty"),
            friendlyFire = Menu.Selectable(game.gameObject, "FriendlyFire"), next = (UI_InputSelectable)Menu.Get(game, "_nextButton");
        // Each row toggles its setting whenever its OnSelectProperty is raised, which a sideways
        // push on that row does.
        players.OnSelectProperty.AddListener(data.ToggleNumberOfPlayers);
        difficulty.OnSelectProperty.AddListener(data.ToggleGameDifficulty);
        friendlyFire.OnSelectProperty.AddListener(data.ToggleFriendlyFire);
        // Rows from top to bottom: players, difficulty, friendly fire, next.
        Menu.Column(players, difficulty, friendlyFire, next);
        // Characters registers CharacterSelect after GameSelect, matching GameSelect's next screen
        // name.
        UI_ScreenCharacterSelect characters = Characters(m);
        m.Start();

        // Two players, hard, no friendly fire: each row toggles when pushed sideways.
        Menu.Move("MoveHorizontal", 1);
        // MoveVertical -1 steps down one row.
        Menu.Move("MoveVertical", -1);
        Menu.Move("MoveHorizontal", 1);
        Menu.Move("MoveVertical", -1);
        Menu.Move("MoveHorizontal", 1);
        // One push per row from the defaults: single player becomes two players, difficulty
        // becomes Hard, and friendly fire goes off.
        Assert.False(GlobalSettings.instance.SinglePlayer);
        Assert.Equal(GameDifficulties.Hard, GlobalSettings.instance.GameDifficulty);
        // The difficulty is written to the save as well as to the settings.
        Assert.Equal(GameDifficulties.Hard, PersistentData.Instance.Difficulty);
        Assert.False(GlobalSettings.instance.FriendlyFire);
        Menu.Move("MoveVertical", -1);
        // Down to next, then Jump moves to the character screen within 60 frames.
        Menu.Press("Jump");
        PlayerLoopDriver.Tick(60);
        Assert.Same(characters, m.Manager.CurrentScreen);

        // Player one moves on to Kyoko, player two takes Misako: the game loads "LoadFromSave".
        Menu.Move("MoveHorizontal", 1);
        // Player one's cursor starts on the first girl, Misako, and one push right moves it to
        // Kyoko before Jump.
        Menu.Press("Jump");
        // The player argument 1 is the second pad, which Menu.Build gave _playerId 1. It picks
        // where it starts, on Misako.
        Menu.Press("Jump", 1);
        Assert.Equal(PlayerCharacters.Kyoko, GlobalSettings.instance.Player0Character);
        Assert.Equal(PlayerCharacters.Misako, GlobalSettings.instance.Player1Character);
        PlayerLoopDriver.Tick(60);
        // Two confirmed picks load the LoadFromSave scene.
        Assert.Equal("LoadFromSave", SceneManager.GetActiveScene().name);

        // That scene's loader goes on to the first scene, the slot being empty; the room (its floor and a door) is
        // up when the scene has loaded, and with no saved door the girls come in at the room's door.
        Door door = null;
        // The handler builds a door and a floor in each scene loaded while it is subscribed, so
        // the first scene has a room to spawn into.
        UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, LoadSceneMode> room = (scene, mode) =>
        {
            door = WorldTests.BuildDoor("DoorToHall", new Vector3(5, 0, 0), "World_1_Hallway", "DoorToDetention");
            BoxCollider floor = new GameObject("Floor").AddComponent<BoxCollider>();
            // The box is centred at y -0.5 with a height of 1, so its top face is at y 0, where
            // the girls should stand.
            floor.center = new Vector3(0, -0.5f, 0);
            floor.size = new Vector3(40, 1, 4);
        };
        SceneManager.sceneLoaded += room;
        Game.Set(PersistentData.Instance, "m_SaveDoor", null);     // no door saved, as a first start leaves it
        // Game.Thrown is emptied so the Assert.Empty at the end covers only this load and walk.
        Game.Thrown.Clear();
        // The loader component on a new object starts the load from the save.
        new GameObject("LoadFromSave").AddComponent<LoadFromSaveScene>();
        // The load gets 150 frames. The handler is removed right after, so later loads build no
        // room.
        PlayerLoopDriver.Tick(150);
        SceneManager.sceneLoaded -= room;
        // With no saved scene the first scene is World_1_Detention, and it is also written to the
        // save.
        Assert.Equal("World_1_Detention", SceneManager.GetActiveScene().name);
        Assert.Equal("World_1_Detention", PersistentData.Instance.SaveScene);
        // The loader's flag shows the load has finished.
        Assert.False(SceneLoader.instance._isSceneLoading);
        VALLARIA.Player kyoko = PlayerManager.Instance.PlayerOne, misako = PlayerManager.Instance.PlayerTwo;
        Assert.Equal(new[] { "Kyoko", "Misako" }, new[] { kyoko.ClassName, misako.ClassName });
        // The "(Clone)" suffix shows the player object was instantiated from a prefab.
        Assert.Equal("Kyoko(Clone)", kyoko.name);
        Vector3 at = door.DoorData.SpawnPoint1.position;
        // Each girl must be within 1 unit of the door's first spawn point taken at y 0, the
        // floor's top.
        Assert.All(new[] { kyoko, misako }, girl => Assert.InRange(Vector3.Distance(girl.transform.position, new Vector3(at.x, 0, at.z)), 0f, 1f));

        // Pad 0's stick walks Kyoko; Misako stays.
        float x = kyoko.transform.position.x, other = misako.transform.position.x;
        // Pad 0 holds its stick right for 30 frames, then lets go.
        Rewired.ReInput.players.GetPlayer(0).SetAxis("MoveHorizontal", 1);
        PlayerLoopDriver.Tick(30);
        Rewired.ReInput.players.GetPlayer(0).SetAxis("MoveHorizontal", 0);
        // Kyoko moved right by more than 0.5 units.
        Assert.True(kyoko.transform.position.x > x + 0.5f);
        // Misako's x matches to one decimal place, so pad 0 did not move her.
        Assert.Equal(other, misako.transform.position.x, 1);
        Assert.Empty(Game.Thrown);
        // Defaults are set again so the two-player, Hard settings do not carry over.
        GlobalSettings.instance.SetToDefaults();
    }

    /// <summary>
    /// No menu is built here. Transitioner alone gives the scene loader and the session their
    /// fader.
    /// </summary>
    [Fact]
    public void LoadFromSaveGoesToTheSlotsSavedScene()
    {
        Menu.Boot();
        Menu.Transitioner();
        // Slot 1 is given a saved scene and door.
        PersistentData.Instance.SetCurrentFileSlot(1);
        SaveScene.Set("World_6_TowerEntrance", "DoorLobby");
        // The LoadFromSave scene is loaded first and given a frame to become active before its
        // loader component is added.
        SceneManager.LoadScene("LoadFromSave");
        PlayerLoopDriver.Tick(1);
        new GameObject("LoadFromSave").AddComponent<LoadFromSaveScene>();
        PlayerLoopDriver.Tick(150);
        // The loader went to the slot's saved scene and kept its door.
        Assert.Equal("World_6_TowerEntrance", SceneManager.GetActiveScene().name);
        Assert.Equal("DoorLobby", PersistentData.Instance.SaveDoor);
    }

    // The character select screen: the four girls side by side (Misako, Kyoko, Kunio, Riki), two pads.
    static UI_ScreenCharacterSelect Characters(Menu.Scene m)
    {
        // An empty next name, as this is the last screen in the chain.
        UI_ScreenCharacterSelect screen = m.Screen<UI_ScreenCharacterSelect>("CharacterSelect", "");
        Menu.Set(screen, "_buttonPrompt", screen.gameObject.AddComponent<ButtonPromptText>());
        Menu.Set(screen, "_promptText", Menu.Text("Prompt", screen.transform));
        // FlashAnim is a LerpTool on the screen object itself.
        Menu.Set(screen, "FlashAnim", screen.gameObject.AddComponent<LerpTool>());
        // Two pads may pick at the same time.
        Menu.Set(screen, "_totalPlayerInputs", 2);
        Menu.Set(screen, "_allowMultipleInputs", true);
        List<UI_InputSelectable> buttons = new List<UI_InputSelectable>();
        // Casting i = 0..3 to PlayerCharacters gives the girls in enum order, and each child is
        // named after its value.
        for (int i = 0; i < 4; i++)
        {
            GameObject girl = Menu.Child(screen.gameObject, ((PlayerCharacters)i).ToString());
            UI_CharacterSelectOption option = girl.AddComponent<UI_CharacterSelectOption>();
            // Each option records which girl it stands for.
            Menu.Set(option, "_character", (PlayerCharacters)i);
            foreach (string image in new[] { "_backgroundStripe", "_backgroundStripeSelected", "_nameTag" })
                Menu.Set(option, image, Menu.Child(girl, image).AddComponent<UnityEngine.UI.Image>());
            // Selection and hover images are indexed by player, P1 first and P2 second.
            Menu.Set(option, "_playerSelections", new[] { Menu.Child(girl, "P1Selected").AddComponent<UnityEngine.UI.Image>(), Menu.Child(girl, "P2Selected").AddComponent<UnityEngine.UI.Image>() });
            Menu.Set(option, "_playerHovers", new[] { Menu.Child(girl, "P1Hover").AddComponent<UnityEngine.UI.Image>(), Menu.Child(girl, "P2Hover").AddComponent<UnityEngine.UI.Image>() });
            Menu.Set(option, "RumbleAnim", girl.AddComponent<LerpTool>());
            // Each button is a child of its girl's object. This builder sets no navigation links
            // between the four buttons.
            buttons.Add(Menu.Selectable(girl, "Button"));
        }
        Menu.Set(screen, "_selectables", buttons);
        return screen;
    }

    // ---- Settings ----

    [Fact]
    public void OptionsChangeTheSettingsWhichTheSaveKeeps()
    {
        Menu.Boot();
        // Slot 3 holds the settings that are changed here and later checked in the file.
        PersistentData.Instance.SetCurrentFileSlot(3);
        GlobalSettings.instance.SetToDefaults();
        // SyncWithPersistentData ties the settings to slot 3's data. At the end of the test the
        // same call, made after SetToDefaults, brings the saved values back.
        GlobalSettings.instance.SyncWithPersistentData();
        Menu.Scene m = Menu.Build();
        UI_ScreenGameSelect game = m.Screen<UI_ScreenGameSelect>("GameSelect", "CharacterSelect");
        Menu.GameSelectParts(game);
        // Two rows: the start selectable above the options button.
        Menu.Column(game.StartSelectable, (UI_InputSelectable)Menu.Get(game, "_optionsButton"));
        UI_ScreenOptions options = Options(m);
        m.Start();
        // Down to the options button, then Jump, then 60 frames to reach the options screen.
        Menu.Move("MoveVertical", -1);
        Menu.Press("Jump");
        PlayerLoopDriver.Tick(60);
        Assert.Same(options, m.Manager.CurrentScreen);

        // Music down three ticks, sound one; French; no subtitles; fast text; no rumble; 1600x900 applied.
        for (int i = 0; i < 3; i++)
            Menu.Move("MoveHorizontal", -1);
        // With MoveVertical -1 stepping down the column, the pushes land in turn on Sfx (left),
        // Vo, Language (right), Subtitles (right), TextSpeed (right), Rumble (right) and
        // Resolution (left), then go one row back up before Jump.
        Menu.Move("MoveVertical", -1);
        Menu.Move("MoveHorizontal", -1);
        Menu.Move("MoveVertical", -1);
        Menu.Move("MoveVertical", -1);
        Menu.Move("MoveHorizontal", 1);
        Menu.Move("MoveVertical", -1);
        Menu.Move("MoveHorizontal", 1);
        Menu.Move("MoveVertical", -1);
        Menu.Move("MoveHorizontal", 1);
        Menu.Move("MoveVertical", -1);
        Menu.Move("MoveHorizontal", 1);
        Menu.Move("MoveVertical", -1);
        Menu.Move("MoveHorizontal", -1);
        Menu.Move("MoveVertical", 1);
        Menu.Press("Jump");

        GlobalSettings settings = GlobalSettings.instance;
        // Vo, untouched, reads 1, while three left pushes took music to 0.97 and one took sound to
        // 0.99, so each push moves a volume by 0.01.
        Assert.Equal(0.97f, settings.Volumes.Music, 3);
        Assert.Equal(0.99f, settings.Volumes.Sfx, 3);
        Assert.Equal(1f, settings.Volumes.Vo, 3);
        // Bus reads the FMOD bus volumes, which follow the settings on the main menu.
        Assert.Equal(0.97f, Bus("bus:/Music_mix"), 3);
        Assert.Equal(0.99f, Bus("bus:/SFX_mix"), 3);
        Assert.Equal(LocalizationLanguages.French, settings.SubtitleLanguage);
        Assert.False(settings.ShowSubtitles);
        Assert.Equal(UI_SettingsTextSpeed.TextSpeedValues.Fast, settings.TextSpeed);
        Assert.False(settings.RumbleOn);
        // Rumble.Enabled follows the rumble setting.
        Assert.False(Rumble.Enabled);
        // The screen now runs at 1600x900.
        Assert.Equal(1600, Screen.width);
        Assert.Equal(900, Screen.height);

        // Back saves; a later run reads them back from the file.
        Menu.Press("SpecialAttack");
        // SpecialAttack acts as back on the options screen, and after 60 frames the manager is
        // back on GameSelect.
        PlayerLoopDriver.Tick(60);
        Assert.Same(game, m.Manager.CurrentScreen);
        // Slot 3, read back from the file, holds the music volume and text speed the options set.
        PersistentData onDisk = SaveTests.Fresh(3);
        Assert.Equal(0.97f, onDisk.MusicVolume, 3);
        Assert.Equal(UI_SettingsTextSpeed.TextSpeedValues.Fast, onDisk.TextSpeed);
        Object.DestroyImmediate(onDisk.gameObject);
        // Defaults first, then the slot is reselected and synced, so the values come back from the
        // save and not from the live object.
        settings.SetToDefaults();
        PersistentData.Instance.SetCurrentFileSlot(3);
        settings.SyncWithPersistentData();
        Assert.Equal(0.97f, settings.Volumes.Music, 3);
        Assert.Equal(0.99f, Bus("bus:/SFX_mix"), 3);
        Assert.Equal(LocalizationLanguages.French, settings.SubtitleLanguage);
        Assert.False(settings.ShowSubtitles);
        Assert.Equal(UI_SettingsTextSpeed.TextSpeedValues.Fast, settings.TextSpeed);
        Assert.False(settings.RumbleOn);

        // Restore does not reset the resolution, so the test sets it back itself.
        Screen.SetResolution(1920, 1080, true);
    }

    /// <summary>
    /// The phone is built inside the gameplay UI of a loaded game scene, with no main menu around
    /// it.
    /// </summary>
    [Fact]
    public void ThePhonesSettingsChangeTheGameAndItsQuitSavesAndExits()
    {
        Menu.Boot();
        // Load waits until the scene loader's fade and loading are done.
        Menu.Load("World_1_Detention");
        PersistentData.Instance.SetCurrentFileSlot(7);
        // Slot 7 gets a saved scene and door, so the quit has a save to write into.
        SaveScene.Set("World_1_Detention", "DoorGym");
        // Friendly fire starts on so that one push turns it off. Single player is set too.
        GlobalSettings.instance.SetFriendlyFire(true);
        GlobalSettings.instance.SetSinglePlayer(true);
        // GameplayUI(false) gives the gameplay UI object the phone is built under.
        UI_PhoneManager phones = Phone(SaveTests.GameplayUI(false), out UI_PhoneScreen_Settings settings);

        // Start pauses the game and opens player one's phone on its settings; the music is ducked off its own row.
        GameState.CurrentState = GameStates.Paused;
        // No notification screen is pending, so the phone opens on its own screen, the settings.
        UI_PhoneManager.LastNotificationScreen = -1;
        // Opens player one's phone, at index 0.
        phones.OpenClosePhone(0, true);
        PlayerLoopDriver.Tick(30);
        // Two left pushes on the music row give 0.98.
        Menu.Move("MoveHorizontal", -1);
        Menu.Move("MoveHorizontal", -1);
        // Six rows down from music: Sfx, Vo, Language, Subtitles, TextSpeed, then FriendlyFire.
        for (int i = 0; i < 6; i++)
            Menu.Move("MoveVertical", -1);
        // Right on friendly fire turns it off; then down to rumble, where right turns rumble off.
        Menu.Move("MoveHorizontal", 1);
        Menu.Move("MoveVertical", -1);
        Menu.Move("MoveHorizontal", 1);
        Assert.Equal(0.98f, GlobalSettings.instance.Volumes.Music, 3);
        // With the phone open, the bus plays the music setting times 0.3: 0.98 × 0.3 = 0.294.
        Assert.Equal(0.98f * 0.3f, Bus("bus:/Music_mix"), 3);
        Assert.False(GlobalSettings.instance.FriendlyFire);
        Assert.False(GlobalSettings.instance.RumbleOn);

        // Quit asks first; "yes" saves and goes back to the main menu.
        Menu.Move("MoveVertical", -1);
        // Down to Quit; Jump opens its confirm dialog rather than quitting.
        Menu.Press("Jump");
        Assert.True(((UI_Confirm)Menu.Get(settings, "_quitConfirm")).gameObject.activeSelf);
        // Left to "yes", then Jump; 150 frames cover the save and the load of MainMenu.
        Menu.Move("MoveHorizontal", -1);
        Menu.Press("Jump");
        PlayerLoopDriver.Tick(150);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Slot 7 in the file holds the phone's changes.
        PersistentData onDisk = SaveTests.Fresh(7);
        Assert.Equal(0.98f, onDisk.MusicVolume, 3);
        Assert.False(onDisk.FriendlyFire);
        Assert.False(onDisk.ControllerRumble);
        Object.DestroyImmediate(onDisk.gameObject);
    }

    // Player one's phone (of the gameplay UI) with its settings screen: three volumes, language, subtitles, text
    // speed, friendly fire, rumble and quit, top to bottom, and the quit's yes/no dialog.
    static UI_PhoneManager Phone(GameObject ui, out UI_PhoneScreen_Settings screen)
    {
        GameObject root = Menu.Child(ui, "Phones");
        // The root stays inactive while its components get their fields and is activated at the
        // end, so the components start with everything in place.
        root.SetActive(false);
        UI_PhoneManager phones = root.AddComponent<UI_PhoneManager>();
        Menu.Set(phones, "_darkenBackgroundImage", Menu.Child(root, "Darken").AddComponent<UnityEngine.UI.Image>());
        GameObject phone = Menu.Child(root, "PhoneP1");
        phone.AddComponent<Animator>();
        // The scene is made by hand rather than with Menu.Build: one pad, menu type Phone, and no
        // scene load.
        Menu.Scene m = new Menu.Scene { Root = phone, Manager = phone.AddComponent<UI_ScreenManager>(), Input = phone.AddComponent<UI_InputSystem>() };
        m.Manager.SkipTutorial = true;
        // SkipTutorial and _startDisabled are set on the phone's manager only; the main menu
        // managers leave them as they are.
        Menu.Set(m.Manager, "_startDisabled", true);
        PlayerInput pad = phone.AddComponent<PlayerInput>();
        Menu.Set(m.Input, "_playerInputs", new[] { pad });
        Menu.Set(m.Input, "_screenManager", m.Manager);
        // A flat curve that stays at 1 from time 0 to 1.
        Menu.Set(m.Input, "_tickDelayCurve", AnimationCurve.EaseInOut(0, 1, 1, 1));
        Menu.Set(m.Input, "_scrollDelayTime", 0.5f);
        // The phone gets its own fader, made under it, instead of the boot's transitioner.
        Menu.Set(m.Manager, "_transitioner", Menu.NewTransitioner(Menu.Child(phone, "Fader")));
        Menu.Set(m.Manager, "_inputSystem", m.Input);
        Menu.Set(m.Manager, "_menuType", MenuTypes.Phone);
        UI_PhoneDisplayManager display = phone.AddComponent<UI_PhoneDisplayManager>();
        Menu.Set(display, "_nextScreenNavText", Menu.Text("Next", phone.transform));
        Menu.Set(display, "_previousScreenNavText", Menu.Text("Previous", phone.transform));
        Menu.Set(display, "_phoneFrame", Menu.Child(phone, "Frame").AddComponent<UnityEngine.UI.Image>());
        // Player one's phone is the only display, at index 0.
        Menu.Set(phones, "_phones", new[] { display });

        // The settings screen is the phone's only screen and has no next screen.
        screen = m.Screen<UI_PhoneScreen_Settings>("Settings", "");
        GameObject go = screen.gameObject;
        // The three volume rows in the order music, sound, voice, matching the _audioSliders
        // array.
        UI_SettingsSlider[] sliders = { Setting<UI_SettingsSlider>(go, "Music"), Setting<UI_SettingsSlider>(go, "Sfx"), Setting<UI_SettingsSlider>(go, "Vo") };
        UI_SettingsLanguage language = Setting<UI_SettingsLanguage>(go, "Language");
        foreach (string part in new[] { "_leftArrow", "_rightArrow" })
            Menu.Set(language, part, Menu.Child(language.gameObject, part));
        foreach (string part in new[] { "_leftPressedAnim", "_rightPressedAnim" })
            Menu.Set(language, part, Menu.Child(language.gameObject, part).AddComponent<LerpTool>());
        UI_SettingsSubtitles subtitles = Setting<UI_SettingsSubtitles>(go, "Subtitles");
        UI_SettingsTextSpeed speed = Setting<UI_SettingsTextSpeed>(go, "TextSpeed");
        UI_SettingsFriendlyFire friendlyFire = Setting<UI_SettingsFriendlyFire>(go, "FriendlyFire");
        UI_SettingsRumble rumble = Setting<UI_SettingsRumble>(go, "Rumble");
        // Subtitles, friendly fire and rumble each get an on text and an off text.
        foreach (UI_SettingsSelector onOff in new UI_SettingsSelector[] { subtitles, friendlyFire, rumble })
            foreach (string part in new[] { "_onText", "_offText" })
                Menu.Set(onOff, part, Menu.Text(part, onOff.transform));
        Menu.Set(rumble, "_rumbleText", new LocalizationStaticLiveText { TextField = Menu.Text("Text", rumble.transform) });
        UI_SettingsSelector quit = Setting<UI_SettingsSelector>(go, "Quit");
        // The text speed row is a slider too, so it gets a Slider child like the three volumes.
        foreach (UI_SettingsSlider slider in new UI_SettingsSlider[] { sliders[0], sliders[1], sliders[2], speed })
            Menu.Set(slider, "_slider", Menu.Child(slider.gameObject, "Slider").AddComponent<UnityEngine.UI.Slider>());

        // The top-to-bottom order the phone test counts its pushes against; quit is last.
        UI_SettingsSelector[] rows = { sliders[0], sliders[1], sliders[2], language, subtitles, speed, friendlyFire, rumble, quit };
        // Each row's button is on the row's own object, as Setting made it.
        UI_InputSelectable[] buttons = Array.ConvertAll(rows, r => r.GetComponent<UI_InputSelectable>());
        Menu.Column(buttons);
        Menu.Set(screen, "_selectables", new List<UI_InputSelectable>(buttons));
        Menu.Set(screen, "_startSelectable", buttons[0]);
        Menu.Set(screen, "_audioSliders", sliders);
        // Three volume slots, zero until the screen fills them.
        Menu.Set(screen, "_volumes", new float[3]);
        Menu.Set(screen, "_subtitleLanguageOptions", language);
        Menu.Set(screen, "_showSubtitlesOptions", subtitles);
        Menu.Set(screen, "_textSpeedOption", speed);
        Menu.Set(screen, "_friendlyFireOption", friendlyFire);
        Menu.Set(screen, "_rumbleOption", rumble);
        Menu.Set(screen, "_quitOption", quit);
        // The quit dialog has no close listener on "yes".
        Menu.Set(screen, "_quitConfirm", Files.Confirm(go, "QuitConfirm", null));
        // The screen array is set directly, as Scene.Start would set it, but without that method's
        // root activation.
        Menu.Set(m.Manager, "_screens", new UI_MenuScreen[] { screen });
        // The phone and then the root are activated, and two frames let their components start.
        phone.SetActive(true);
        root.SetActive(true);
        PlayerLoopDriver.Tick(2);
        return phones;
    }

    static T Setting<T>(GameObject screen, string name) where T : UI_SettingsSelector
    {
        // The row component goes on the button's own object. Hovering the button selects the row,
        // and leaving it deselects the row.
        UI_InputSelectable button = Menu.Selectable(screen, name);
        T row = button.gameObject.AddComponent<T>();
        button.OnHoverProperty.AddListener(() => row.ToggleSelect(true));
        button.OnUnhoverProperty.AddListener(() => row.ToggleSelect(false));
        return row;
    }

    static float Bus(string path)
    {
        // getVolume returns both the bus's own volume and its final volume; only the first, the
        // volume set on the bus, is returned.
        FMODUnity.RuntimeManager.GetBus(path).getVolume(out float volume, out float final);
        return volume;
    }

    // The options screen: its rows top to bottom (three volumes, language, subtitles, text speed, rumble,
    // resolution, keyboard, credits, back); a row is selected while hovered.
    static UI_ScreenOptions Options(Menu.Scene m)
    {
        UI_ScreenOptions screen = m.Screen<UI_ScreenOptions>("Options", "");
        GameObject go = screen.gameObject;
        // One prompt is shared by the screen and by both resolution dialog prompts.
        ButtonPromptText prompts = go.AddComponent<ButtonPromptText>();
        Menu.Set(screen, "_buttonPrompt", prompts);
        Menu.Set(screen, "_promptText", Menu.Text("Prompt", go.transform));
        // Music, sound and voice, in the order _audioSliders expects.
        UI_MainSettingsSlider[] sliders = { Row<UI_MainSettingsSlider>(go, "Music"), Row<UI_MainSettingsSlider>(go, "Sfx"), Row<UI_MainSettingsSlider>(go, "Vo") };
        UI_MainSettingsLanguage language = Row<UI_MainSettingsLanguage>(go, "Language");
        foreach (string part in new[] { "_leftArrow", "_rightArrow" })
            Menu.Set(language, part, Menu.Child(language.gameObject, part));
        foreach (string part in new[] { "_leftPressedAnim", "_rightPressedAnim" })
            Menu.Set(language, part, Menu.Child(language.gameObject, part).AddComponent<LerpTool>());
        UI_MainSettingsSubtitles subtitles = Row<UI_MainSettingsSubtitles>(go, "Subtitles");
        // The subtitles and rumble rows get On and Off child objects; rumble also gets a text and
        // a selected text.
        Menu.Set(subtitles, "_subtitlesOn", Menu.Child(subtitles.gameObject, "On"));
        Menu.Set(subtitles, "_subtitlesOff", Menu.Child(subtitles.gameObject, "Off"));
        UI_MainSettingsTextSpeed speed = Row<UI_MainSettingsTextSpeed>(go, "TextSpeed");
        UI_MainSettingsRumble rumble = Row<UI_MainSettingsRumble>(go, "Rumble");
        Menu.Set(rumble, "_rumbleObjOn", Menu.Child(rumble.gameObject, "On"));
        Menu.Set(rumble, "_rumbleObjOff", Menu.Child(rumble.gameObject, "Off"));
        Menu.Set(rumble, "_rumbleText", new LocalizationStaticLiveText { TextField = Menu.Text("Text", rumble.transform) });
        Menu.Set(rumble, "_rumbleTextSelected", new LocalizationStaticLiveText { TextField = Menu.Text("TextSelected", rumble.transform) });
        UI_MainSettingsResolution resolution = Row<UI_MainSettingsResolution>(go, "Resolution");
        // Seven resolution parts are plain child objects and four are LerpTools, each named after
        // its field.
        foreach (string part in new[] { "_leftArrow", "_rightArrow", "_windowedX", "_windowedSelectedText", "_windowedSelectedBG", "_selectedText", "_selectedTextBG" })
            Menu.Set(resolution, part, Menu.Child(resolution.gameObject, part));
        foreach (string part in new[] { "_leftPressedAnim", "_rightPressedAnim", "_showConfirm", "_hideConfirm" })
            Menu.Set(resolution, part, Menu.Child(resolution.gameObject, part).AddComponent<LerpTool>());
        Menu.Set(resolution, "_currentResText", Menu.Text("Res", resolution.transform));
        UI_MainSettingsSelector keyboard = Row<UI_MainSettingsSelector>(go, "Keyboard"), credits = Row<UI_MainSettingsSelector>(go, "Credits");
        UI_MainSettingsButton back = Row<UI_MainSettingsButton>(go, "Back");
        Menu.Set(back, "_pressedAnim", back.gameObject.AddComponent<LerpTool>());
        // Text speed is a main settings slider too, so it gets a Slider like the volumes.
        foreach (UI_MainSettingsSlider slider in new UI_MainSettingsSlider[] { sliders[0], sliders[1], sliders[2], speed })
            Menu.Set(slider, "_slider", Menu.Child(slider.gameObject, "Slider").AddComponent<UnityEngine.UI.Slider>());

        // Eleven rows from top to bottom; the options test counts its pushes against this order.
        UI_MainSettingsSelector[] rows = { sliders[0], sliders[1], sliders[2], language, subtitles, speed, rumble, resolution, keyboard, credits, back };
        UI_InputSelectable[] buttons = Array.ConvertAll(rows, r => r.GetComponent<UI_InputSelectable>());
        Menu.Column(buttons);
        Menu.Set(screen, "_selectables", new List<UI_InputSelectable>(buttons));
        Menu.Set(screen, "_startSelectable", buttons[0]);
        Menu.Set(screen, "_audioSliders", sliders);
        Menu.Set(screen, "_volumes", new float[3]);
        Menu.Set(screen, "_subtitleLanguageOptions", language);
        Menu.Set(screen, "_showSubtitlesOptions", subtitles);
        Menu.Set(screen, "_textSpeedOption", speed);
        Menu.Set(screen, "_rumbleOption", rumble);
        Menu.Set(screen, "_resolutionOption", resolution);
        Menu.Set(screen, "_keyboardOption", keyboard);
        Menu.Set(screen, "_creditsOption", credits);
        Menu.Set(screen, "_backOption", back);
        // Each resolution dialog prompt is its own child with a text, sharing the screen's
        // ButtonPromptText.
        foreach (string dialog in new[] { "_resolutionDialogYes", "_resolutionDialogNo" })
        {
            ButtonPromptOnStart prompt = Menu.Child(go, dialog).AddComponent<ButtonPromptOnStart>();
            Menu.Set(prompt, "_buttonPrompt", prompts);
            Menu.Set(prompt, "_promptText", Menu.Text("Text", prompt.transform));
            Menu.Set(screen, dialog, prompt);
        }
        return screen;
    }

    static T Row<T>(GameObject screen, string name) where T : UI_MainSettingsSelector
    {
        // Same as Setting, for the main menu's settings rows.
        UI_InputSelectable button = Menu.Selectable(screen, name);
        T row = button.gameObject.AddComponent<T>();
        button.OnHoverProperty.AddListener(() => row.ToggleSelect(true));
        button.OnUnhoverProperty.AddListener(() => row.ToggleSelect(false));
        return row;
    }

    // ---- Credits ----

    [Fact]
    public void CreditsScrollGiveTheRewardsAndReturnToTheMainMenu()
    {
        Menu.Boot();
        GlobalSettings.instance.SetToDefaults();
        GlobalSettings.instance.SetGameDifficulty(GameDifficulties.Hard);
        // ShowExtras is set before the screen starts; the test ends by checking that the screen
        // turned it off.
        UI_ScreenCredits.ShowExtras = true;
        Data_Credits credits = ScriptableObject.CreateInstance<Data_Credits>();
        // A "<Title>" line starts a new item whose title is the localization key after it, and the
        // lines up to the next title are its names. This text makes two items, the first titled
        // "Rumble" with two name lines.
        credits.CreditsText = new TextAsset("<Title>LBL_RUMBLE\nAda\nBea\n<Title>LBL_OPTIONS\nCyd\n");
        // LoadRegularCredits parses the text just set.
        credits.LoadRegularCredits();
        credits.CreditsMusicEventFMOD = "event:/Music/credits";
        FMODUnity.RuntimeManager.SetEventLength(credits.CreditsMusicEventFMOD, 60000);
        credits.BossReward = ScriptableObject.CreateInstance<Data_QuestItem>();
        // The boss reward gives 500 money, checked against the money read before the screen
        // starts.
        Menu.Set(credits.BossReward, "_moneyReward", 500f);
        credits.BossRewardEvent = ScriptableObject.CreateInstance<RCG_Event>();
        credits.BossRewardEvent.EventName = "BossReward";
        // The event may fire only once, and the test checks that it has fired exactly once.
        credits.BossRewardEvent.MaxFires = 1;
        float money = PlayerGlobalInventory.instance.PlayerInventories[0].Money;

        // Build("Credits") loads the Credits scene before making the canvas.
        Menu.Scene m = Menu.Build("Credits");
        // The credits screen is the only screen and has no next screen.
        UI_ScreenCredits screen = m.Screen<UI_ScreenCredits>("Credits", "");
        Menu.Set(screen, "_credits", credits);
        Menu.Set(screen, "_canvasGroup", screen.gameObject.AddComponent<CanvasGroup>());
        Menu.Set(screen, "_scrollWindow", Menu.Child(screen.gameObject, "Window").AddComponent<RectTransform>());
        // A prefab object for the credit items, which the screen clones into its scroll window.
        GameObject item = PlayerLoopDriver.CreatePrefab("CreditsItem");
        item.AddComponent<RectTransform>();
        UI_CreditsItem itemPrefab = item.AddComponent<UI_CreditsItem>();
        Menu.Set(itemPrefab, "_titleText", Menu.Text("Title", item.transform));
        Menu.Set(itemPrefab, "_nameText", Menu.Text("Names", item.transform));
        Menu.Set(screen, "_itemPrefab", itemPrefab);
        Menu.Set(screen, "_skipCanvas", Menu.Child(screen.gameObject, "Skip"));
        Menu.Set(screen, "_postCreditsAnim", Menu.Child(screen.gameObject, "PostCredits").AddComponent<LerpTool>());
        Menu.Set(screen, "_fadeOut", Menu.Child(screen.gameObject, "FadeOut").AddComponent<LerpTool>());
        // The unlock object is expected to be active once the rewards are in.
        GameObject unlock = Menu.Child(screen.gameObject, "UnlockRikiAndKunio");
        Menu.Set(screen, "_unlockRikiAndKunioAnim", unlock);
        // The reward card and a phone manager are built in the scene before the screen starts; the
        // returned card is not needed.
        ItemPickupCard();
        m.Start();

        // The items scroll up with their titles and names.
        PlayerLoopDriver.Tick(3);
        // The first item found is the "Rumble" one.
        UI_CreditsItem first = screen.GetComponentInChildren<UI_CreditsItem>();
        Assert.Equal("Rumble", ((TextMeshProUGUI)Menu.Get(first, "_titleText")).text);
        Assert.Equal("Ada\nBea\n", ((TextMeshProUGUI)Menu.Get(first, "_nameText")).text);
        PlayerLoopDriver.Tick(130);
        // After 130 more frames both items exist, counting inactive ones.
        Assert.Equal(2, screen.GetComponentsInChildren<UI_CreditsItem>(true).Length);

        // Then the reward card: accepting it gives the money; the achievements are in.
        Assert.Equal(1, EventManager.instance.GetEventTimesFired(credits.BossRewardEvent));
        // The game is paused while the reward card is up.
        Assert.Equal(GameStates.Paused, GameState.CurrentState);
        // Three Jump presses with waits between them step through the card; the money is in after
        // the last one.
        Menu.Press("Jump");
        PlayerLoopDriver.Tick(60);
        Menu.Press("Jump");
        PlayerLoopDriver.Tick(60);
        Menu.Press("Jump");
        PlayerLoopDriver.Tick(30);
        // The money is now 500 more than before the screen started.
        Assert.Equal(money + 500f, PlayerGlobalInventory.instance.PlayerInventories[0].Money);
        AchievementTracker achievements = AchievementTracker.Instance;
        // Both achievements are complete.
        Assert.Equal(1f, achievements.GetAchievementPercentComplete(AchievementTracker.AchievementList.TAKETHEWORLDON));
        Assert.Equal(1f, achievements.GetAchievementPercentComplete(AchievementTracker.AchievementList.LikeFatherLikeDaughter));

        // Riki and Kunio unlock; after it a press returns to the main menu.
        Assert.True(unlock.activeSelf);
        // 260 frames let the unlock finish; a press then returns to MainMenu within 120 frames.
        PlayerLoopDriver.Tick(260);
        Menu.Press("Jump");
        PlayerLoopDriver.Tick(120);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // The screen clears ShowExtras once it is done.
        Assert.False(UI_ScreenCredits.ShowExtras);
    }

    // The reward card ("you got ...") of the gameplay UI.
    static UI_ItemPickup ItemPickupCard()
    {
        {
            // A phone manager with no phones and its darken image is made first, kept inactive
            // while its fields are set.
            GameObject phone = new GameObject("Phone");
            phone.SetActive(false);
            UI_PhoneManager phones = phone.AddComponent<UI_PhoneManager>();
            Menu.Set(phones, "_phones", new UI_PhoneDisplayManager[0]);
            Menu.Set(phones, "_darkenBackgroundImage", Menu.Child(phone, "PhoneDarken").AddComponent<UnityEngine.UI.Image>());
            phone.SetActive(true);
        }
        // A CanvasGroup object named BackgroundDarken_ItemPickup sits at the scene root beside the
        // card.
        new GameObject("BackgroundDarken_ItemPickup").AddComponent<CanvasGroup>();
        GameObject go = new GameObject("ItemPickup");
        // The card stays inactive until all its fields are set.
        go.SetActive(false);
        go.AddComponent<RectTransform>();
        UI_ItemPickup card = go.AddComponent<UI_ItemPickup>();
        // Each of the three option children gets a RectTransform, CanvasGroup, Image and two
        // texts, Label and Amount, and starts hidden.
        foreach (string option in new[] { "_itemOptionXP", "_itemOptionMoney", "_itemOptionImage" })
        {
            GameObject o = Menu.Child(go, option);
            o.AddComponent<RectTransform>();
            o.AddComponent<CanvasGroup>();
            o.AddComponent<UnityEngine.UI.Image>();
            Menu.Text("Label", o.transform);
            Menu.Text("Amount", o.transform);
            o.SetActive(false);
            Menu.Set(card, option, o);
        }
        Menu.Set(card, "_itemHolder", Menu.Child(go, "Holder").AddComponent<RectTransform>());
        Menu.Set(card, "_whatYouGotText", Menu.Text("WhatYouGot", go.transform));
        Menu.Set(card, "_youGotText", Menu.Text("YouGot", go.transform));
        Menu.Set(card, "_okayText", Menu.Text("Okay", go.transform));
        Menu.Set(card, "_buttonPrompt", go.AddComponent<ButtonPromptText>());
        Menu.Set(card, "_mainAnimator", go.AddComponent<Animator>());
        // Open, close and holder move times of 0.05 seconds keep the card's animations to a few
        // frames.
        Menu.Set(card, "_openAnimTime", 0.05f);
        Menu.Set(card, "_closeAnimTime", 0.05f);
        Menu.Set(card, "_itemHolderMoveTime", 0.05f);
        Menu.Set(card, "_itemHolderMoveCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
        go.SetActive(true);
        return card;
    }

    // ---- Localization ----

    [Fact]
    public void LocalizedTextsFollowTheChosenLanguageAndAMissingKeyGivesTheFallback()
    {
        Menu.Boot();
        // English first: LBL_RUMBLE gives "Rumble" from the keys Boot added.
        GlobalSettings.instance.SetSubtitleLanguage(LocalizationLanguages.English);
        Assert.Equal("Rumble", Localizer.instance.GetTranslatedKey("LBL_RUMBLE"));

        // A LocalizeTextMeshPro label and an ILocalizeable option, as the options screen holds them.
        GameObject screen = new GameObject("OptionsScreen");
        // The screen is inactive while its label and rumble row are set up, and is activated
        // before the Localizer looks for localizeables.
        screen.SetActive(false);
        TextMeshProUGUI label = Menu.Text("Title", screen.transform);
        Menu.Set(label.gameObject.AddComponent<LocalizeTextMeshPro>(), "_key", "LBL_OPTIONS");
        UI_SettingsRumble rumble = Menu.Child(screen, "Rumble").AddComponent<UI_SettingsRumble>();
        LocalizationStaticLiveText rumbleText = new LocalizationStaticLiveText { TextField = Menu.Text("RumbleText", rumble.transform) };
        Menu.Set(rumble, "_rumbleText", rumbleText);
        screen.SetActive(true);
        // FindAllLocalizeables collects the label and the rumble row; one frame then fills their
        // texts.
        Localizer.instance.FindAllLocalizeables();
        PlayerLoopDriver.Tick(1);
        Assert.Equal("Options", label.text);
        Assert.Equal("Rumble", rumbleText.TextField.text);

        // A label that starts before the settings are loaded waits for them, then follows the language too.
        GlobalSettings settings = GlobalSettings.instance;
        // Nulling the settings singleton makes the next label start as if the settings were not
        // loaded. The real object is kept and put back.
        GlobalSettings.instance = null;
        TextMeshProUGUI early = Menu.Text("Early", screen.transform);
        Menu.Set(early.gameObject.AddComponent<LocalizeTextMeshPro>(), "_key", "LBL_OPTIONS");
        // One frame runs with no settings and ten with them back, after which the early label
        // shows the English text.
        PlayerLoopDriver.Tick(1);
        GlobalSettings.instance = settings;
        PlayerLoopDriver.Tick(10);
        Assert.Equal("Options", early.text);

        // Setting French and raising OnSettingsChanged updates the live labels at once, with no
        // frame in between.
        GlobalSettings.instance.SetSubtitleLanguage(LocalizationLanguages.French);
        GlobalSettings.instance.OnSettingsChanged();
        Assert.Equal("Options FR", label.text);
        Assert.Equal("Options FR", early.text);
        // The rumble row's text follows, with the French value from Boot's table.
        Assert.Equal("Vibration", rumbleText.TextField.text);
        Assert.Equal("Vibration", Localizer.instance.GetTranslatedKey("LBL_RUMBLE"));

        // A key absent from the database gives the string "null".
        Assert.Equal("null", Localizer.instance.GetTranslatedKey("LBL_NO_SUCH_KEY"));
        // English is set back, and OnSettingsChanged pushes it to the live texts.
        GlobalSettings.instance.SetSubtitleLanguage(LocalizationLanguages.English);
        GlobalSettings.instance.OnSettingsChanged();
    }
}

// What the menu jobs share: the booted game with its localization data, and small builders.
public static class Menu
{
    // Keys of the localization database the menus read (English, French).
    static readonly string[,] Keys =
    {
        { "LBL_RUMBLE", "Rumble", "Vibration" },
        { "LBL_OPTIONS", "Options", "Options FR" },
        { "LBL_LEGAL_DISCLAIMER", "Legal", "Mentions" },
    };

    /// <summary>
    /// Undo actions added by Fill and Boot, which Restore runs newest first and then clears.
    /// </summary>
    static readonly List<Action> s_undo = new List<Action>();
    /// <summary>
    /// Values of every non-delegate GlobalSettings field, taken by Boot; null until Boot first
    /// runs.
    /// </summary>
    static List<KeyValuePair<FieldInfo, object>> s_settings;
    /// <summary>
    /// The file slot and the game state at Boot, which Restore puts back.
    /// </summary>
    static int s_slot;
    static GameStates s_state;

    public static void Boot()
    {
        // BootWithDialogs starts the game's singletons; Settle then clears what an earlier test
        // left hooked.
        SaveTests.BootWithDialogs();
        Settle();
        // What the job changes and the next one may lean on: the settings, the file slot, the game state.
        s_settings = new List<KeyValuePair<FieldInfo, object>>();
        // Public and private instance fields are taken, skipping delegate-typed ones such as event
        // backing fields, so Restore writes values back but not subscriber lists.
        foreach (FieldInfo f in typeof(GlobalSettings).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (!typeof(Delegate).IsAssignableFrom(f.FieldType))
                s_settings.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(GlobalSettings.instance)));
        s_slot = PersistentData.Instance.CurrentFileSlot;
        s_state = GameState.CurrentState;
        // What the boot's prefabs hold for the menus, where the boot has not given it yet (undone after the job).
        PlayerGlobalInventory inventory = PlayerGlobalInventory.instance;
        QuestManager quests = inventory.GetComponent<QuestManager>();
        // Each Fill sets the field only if the boot left it empty, and records how to put it back.
        Fill(quests, "QuestInventory", () => Inventory(quests.gameObject, InventoryItemTypes.Quest));
        // Four full inventories, one per girl: element i belongs to (PlayerCharacters)i, with its
        // useable, equip and move inventories added to the inventory object.
        Fill(inventory, "PlayerInventories", () => Array.ConvertAll(new int[4], i => new PlayerFullInventory
        {
            UseablesInventory = Inventory(inventory.gameObject, InventoryItemTypes.Useable),
            EquipInventory = Inventory(inventory.gameObject, InventoryItemTypes.Equip),
            MoveInventory = Inventory(inventory.gameObject, InventoryItemTypes.Move),
            BelongsTo = (PlayerCharacters)i,
        }));
        // All-items data with five empty databases.
        Fill(inventory, "_allItems", () =>
        {
            var all = ScriptableObject.CreateInstance<Data_AllInventoryDatabases>();
            all.Databases = Array.ConvertAll(new int[5], _ => ScriptableObject.CreateInstance<Data_InventoryDatabase>());
            return all;
        });
        VALLARIA.PlayerAttributes attributes = VALLARIA.PlayerAttributes.Instance;
        // Four player attribute entries, each at level 1.
        Fill(attributes, "Players", () => Array.ConvertAll(new int[4], _ => new VALLARIA.PlayerAttributes.Attributes { Level = 1 }));
        Fill(attributes, "AttributeData", () =>
        {
            var table = ScriptableObject.CreateInstance<VALLARIA.PlayerData_Attributes>();
            // One stat row: level 1, four inventory slots, and 100 XP required.
            table.PlayerAttributes.Stats = new[] { new VALLARIA.PlayerData_Attributes.LoadedPlayerAttribute { Level = 1, InventorySlots = 4, XPRequired = 100 } };
            return table;
        });
        // The achievement list comes from the tracker's own preload.
        Fill(AchievementTracker.Instance, "AllAchievements", () =>
        {
            AchievementTracker.Instance.PreloadAchievements();
            return AchievementTracker.Instance.AllAchievements;
        });
        Fill(SessionManager.instance, "_mainMenuScene", () => "MainMenu");
        // An analytics component is added to the analytics object only if the field is empty.
        Fill(RCGAnalytics.instance, "_googleAnalytics", () => RCGAnalytics.instance.gameObject.AddComponent<GoogleAnalyticsV4>());
        // A debug menu manager is made, inactive, only when none exists. Its undo destroys it and
        // clears the singleton.
        if (UI_DebugMenu_Manager.Instance == null)
        {
            GameObject debug = new GameObject("UI_DebugMenu_Manager");
            debug.SetActive(false);
            UI_DebugMenu_Manager.Instance = debug.AddComponent<UI_DebugMenu_Manager>();
            s_undo.Add(() => { Object.DestroyImmediate(debug); UI_DebugMenu_Manager.Instance = null; });
        }
        Fill(UI_DebugMenu_Manager.Instance, "_inputSystem", () => UI_DebugMenu_Manager.Instance.gameObject.AddComponent<UI_DebugMenu_InputSystem>());
        Fill(UI_DebugMenu_Manager.Instance, "_menu", () => Child(UI_DebugMenu_Manager.Instance.gameObject, "Menu"));
        // Null cinematic names become empty strings; this change is not undone.
        foreach (SceneLoader.RCGScene scene in SceneLoader.instance.Scenes)
            scene.CinematicName = scene.CinematicName ?? "";

        // An empty localization database is made if the Localizer has none.
        Fill(Localizer.instance, "_database", () => ScriptableObject.CreateInstance<Data_LocalizationDatabase>());
        Data_LocalizationDatabase db = (Data_LocalizationDatabase)Get(Localizer.instance, "_database");
        // Each table row is key, English, French. Rows whose key the database already has are
        // skipped, so calling Boot again adds no duplicates.
        for (int i = 0; i < Keys.GetLength(0); i++)
        {
            if (db.Keys.Exists(k => k.Key == Keys[i, 0]))
                continue;
            LocalizationKey key = new LocalizationKey { Key = Keys[i, 0] };
            Set(key, "English", Keys[i, 1]);
            Set(key, "French", Keys[i, 2]);
            db.Keys.Add(key);
        }
    }

    // A menu as the MainMenu scene holds it: the screen manager with its input system (two pads) and screens.
    public class Scene
    {
        /// <summary>
        /// The canvas object; screens become its children.
        /// </summary>
        public GameObject Root;
        public UI_ScreenManager Manager;
        public UI_InputSystem Input;
        /// <summary>
        /// Screens in registration order, handed to the manager by Start.
        /// </summary>
        readonly List<UI_MenuScreen> _screens = new List<UI_MenuScreen>();

        public T Screen<T>(string name, string next) where T : UI_MenuScreen
        {
            // Each screen is a new child of Root, named after the screen.
            T screen = Child(Root, name).AddComponent<T>();
            Set(screen, "_screenManager", Manager);
            Set(screen, "_screenName", name);
            Set(screen, "_screenObject", screen.gameObject);
            // The next screen is given by name, not by reference; an empty name marks the last
            // screen.
            Set(screen, "_nextScreen", next);
            // Every screen gets a start selectable named name + "Button", for example
            // "GameSelectButton".
            Set(screen, "_startSelectable", Selectable(screen.gameObject, name + "Button"));
            _screens.Add(screen);
            return screen;
        }

        public void Start()
        {
            // The manager gets the screens only here, so a screen registered after Start is not in
            // its list.
            Set(Manager, "_screens", _screens.ToArray());
            // Activating the root starts all the components under it, and two frames let them run
            // their first updates.
            Root.SetActive(true);
            PlayerLoopDriver.Tick(2);
        }
    }

    public static Scene Build(string sceneName = "MainMenu")
    {
        // The scene is loaded first, so the objects made after it go into that scene.
        UI_SceneTransitioner transitioner = Load(sceneName);
        // Menus are built with the game paused.
        GameState.CurrentState = GameStates.Paused;
        Scene m = new Scene { Root = new GameObject("MainMenuCanvas") };
        // The root stays inactive while it is wired, so its components start with their fields set
        // when Scene.Start activates it.
        m.Root.SetActive(false);
        m.Manager = m.Root.AddComponent<UI_ScreenManager>();
        m.Input = m.Root.AddComponent<UI_InputSystem>();
        // Two pads, P1 and P2; only the second gets an explicit _playerId, which is 1.
        PlayerInput[] pads = { Child(m.Root, "P1").AddComponent<PlayerInput>(), Child(m.Root, "P2").AddComponent<PlayerInput>() };
        Set(pads[1], "_playerId", 1);
        Set(m.Input, "_playerInputs", pads);
        Set(m.Input, "_screenManager", m.Manager);
        // A flat curve at 1, a 0.5-second scroll delay, a 0.1-second tick delay and at most 5
        // ticks.
        Set(m.Input, "_tickDelayCurve", AnimationCurve.EaseInOut(0, 1, 1, 1));
        Set(m.Input, "_scrollDelayTime", 0.5f);
        Set(m.Input, "_tickDelayTime", 0.1f);
        Set(m.Input, "_tickCountMax", 5f);
        Set(m.Manager, "_transitioner", transitioner);
        Set(m.Manager, "_inputSystem", m.Input);
        Set(m.Manager, "_menuType", MenuTypes.MainMenu);
        return m;
    }

    // Ends what a scene load or an exit to the main menu of an earlier job left running or hooked (a load cut short
    // by the job's end leaves its handlers): none of it may run into the next job.
    static void Settle()
    {
        SceneLoader loader = SceneLoader.instance;
        // Stopping the loader's coroutines and clearing its loading flag keeps a load cut short by
        // an earlier test from carrying on.
        loader.StopAllCoroutines();
        loader._isSceneLoading = false;
        // For each private handler a delegate bound to the loader is made. Delegate removal
        // matches on target and method, so this removes the loader's own subscriptions.
        foreach (string handler in new[] { "OnSceneLoaded", "OnCinematicSceneLoaded" })
        {
            var call = (UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, LoadSceneMode>)Delegate.CreateDelegate(
                typeof(UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, LoadSceneMode>), loader,
                typeof(SceneLoader).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic));
            // Each -= removes one subscription, so this clears up to eight stacked copies.
            for (int i = 0; i < 8; i++)
                SceneManager.sceneLoaded -= call;
        }
        SessionManager session = SessionManager.instance;
        session.StopAllCoroutines();
        // The session's exiting flag is cleared after its coroutines stop.
        Set(session, "_exiting", false);
        // The fader is found only if a transitioner has been registered; without one there is
        // nothing to unhook.
        UI_SceneTransitioner fader = LoadRequiredAssets.GetLoadedComponent<UI_SceneTransitioner>();
        if (fader != null)
        {
            var exit = (UI_SceneTransitioner.FadeCompleteEvent)Delegate.CreateDelegate(typeof(UI_SceneTransitioner.FadeCompleteEvent), session,
                typeof(SessionManager).GetMethod("OnFadeOutComplete", BindingFlags.Instance | BindingFlags.NonPublic));
            // Up to eight copies of the session's fade-out handler are removed the same way.
            for (int i = 0; i < 8; i++)
                fader.OnFadeOutComplete -= exit;
        }
    }

    // Sets a field the boot left empty, and undoes it after the job.
    static void Fill(object target, string field, Func<object> make)
    {
        // Empty means null, a destroyed Unity object (which compares equal to null), an empty
        // array or an empty string. Anything else is left as it is, and no undo is added.
        object old = Get(target, field);
        if (!(old == null || (old is Object o && o == null) || (old is Array a && a.Length == 0) || (old is string str && str.Length == 0)))
            return;
        // make runs only when the field is empty.
        Set(target, field, make());
        // The undo puts the old, empty value back.
        s_undo.Add(() => Set(target, field, old));
    }

    // Leaves the game as the job found it for the next one: settings, file slot, game state, time and pads.
    public static void Restore()
    {
        if (s_settings == null)
            return;
        GlobalSettings settings = GlobalSettings.instance;
        // Each snapshot value is written straight back into its field.
        foreach (KeyValuePair<FieldInfo, object> field in s_settings)
            field.Key.SetValue(settings, field.Value);
        // The setters are called again with the restored values, so what they drive, such as the
        // bus volumes and the Rumble state, matches the fields.
        settings.SetVolumes(settings.Volumes.Music, settings.Volumes.Sfx, settings.Volumes.Vo);
        settings.SetRumble(settings.RumbleOn);
        GameState.CurrentState = s_state;
        Time.timeScale = 1f;
        // The system language is set to English whatever it was before the test.
        Application.SetSystemLanguage(SystemLanguage.English);
        Rewired.ReInput.players.GetPlayer(0).ClearInput();
        Rewired.ReInput.players.GetPlayer(1).ClearInput();
        // The file slot recorded at Boot is selected again.
        PersistentData.Instance.SetCurrentFileSlot(s_slot);
        // Settle runs again so a load or exit the test started does not run into the next test.
        Settle();
        // PlayerManager's static battle start flag is cleared.
        SetStatic(typeof(PlayerManager), "_battleStartTrigger", false);
        // Newest first, so a later change is undone before an earlier one.
        for (int i = s_undo.Count - 1; i >= 0; i--)
            s_undo[i]();
        s_undo.Clear();
    }

    // Loads a scene and waits out the scene loader's fade of an earlier load (its own or a stale one of an earlier job).
    public static UI_SceneTransitioner Load(string sceneName)
    {
        // The transitioner is found or made and wired to the loader before the load.
        UI_SceneTransitioner transitioner = Transitioner();
        SceneManager.LoadScene(sceneName);
        // Fifteen frames, then up to 300 single frames while the fader fades or the loader loads:
        // at most 315 frames. It returns even if either is still busy.
        PlayerLoopDriver.Tick(15);
        for (int i = 0; i < 300 && (transitioner.Fading || SceneLoader.instance._isSceneLoading); i++)
            PlayerLoopDriver.Tick(1);
        return transitioner;
    }

    // The boot's scene transitioner, as its prefab holds it (made here when the boot has none; it stays, as the
    // boot's would).

    public static UI_SceneTransitioner Transitioner()
    {
        UI_SceneTransitioner t = LoadRequiredAssets.GetLoadedComponent<UI_SceneTransitioner>();
        if (t == null)
        {
            GameObject go = new GameObject("UI_SceneTransitioner");
            go.SetActive(false);
            t = NewTransitioner(go);
            // Added to the spawned list of LoadRequiredAssets so that later lookups find it.
            SpawnedAssets().Add(go);
            go.SetActive(true);
        }
        // The transitioner is wired into the loader and the session on every call, whether it was
        // found or made.
        Set(SceneLoader.instance, "_loadingCanvas", t);
        Set(SessionManager.instance, "_transitioner", t);
        return t;
    }

    // A fader as a prefab holds it: its images, texts and camera.
    public static UI_SceneTransitioner NewTransitioner(GameObject go)
    {
        // Each part is a new child named after itself.
        UI_SceneTransitioner t = go.AddComponent<UI_SceneTransitioner>();
        Set(t, "_backgroundImage", Child(go, "Background").AddComponent<UnityEngine.UI.Image>());
        Set(t, "_flashbackImage", Child(go, "FlashbackTransitioner").AddComponent<UnityEngine.UI.Image>());
        Set(t, "_loadingIcon", Child(go, "LoadingIcon").AddComponent<UnityEngine.UI.Image>());
        Set(t, "_loadingText", Text("LoadingText", go.transform));
        Set(t, "_displayText", Text("DisplayText", go.transform));
        Set(t, "_transitionCamera", Child(go, "Camera").AddComponent<Camera>());
        // A quarter-second fade on an ease-in-out curve.
        Set(t, "_fadeTime", 0.25f);
        Set(t, "_fadeCurve", AnimationCurve.EaseInOut(0, 0, 1, 1));
        return t;
    }

    static List<GameObject> SpawnedAssets()
    {
        // Reads the private static list by reflection. The list itself is returned, so additions
        // go into the list LoadRequiredAssets reads.
        return (List<GameObject>)typeof(LoadRequiredAssets).GetField("_spawnedAssets", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
    }

    // Selectables stacked top to bottom.
    public static void Column(params UI_InputSelectable[] column)
    {
        // For n selectables there are n - 1 links in each direction; with four: 0-1, 1-2 and 2-3.
        // The first has no Up link and the last no Down link, and zero or one selectable links
        // nothing.
        for (int i = 1; i < column.Length; i++)
        {
            column[i - 1].Navigation.Down = column[i];
            column[i].Navigation.Up = column[i - 1];
        }
    }

    // The mode screen's parts: its two buttons under the option toggles.
    public static void GameSelectParts(UI_ScreenGameSelect game)
    {
        // The mode screen's prompt and its prompt text.
        Set(game, "_buttonPrompt", game.gameObject.AddComponent<ButtonPromptText>());
        Set(game, "_promptText", Text("Prompt", game.transform));
        // The options and next buttons are new selectables with no navigation; the tests link them
        // with Column.
        Set(game, "_optionsButton", Selectable(game.gameObject, "OptionsButton"));
        Set(game, "_nextButton", Selectable(game.gameObject, "NextButton"));
    }

    // The title screen's parts.
    public static void TitleParts(UI_ScreenStart title)
    {
        // The title's prompt, its start text, and child objects for its effects and the two
        // platform-specific parts.
        Set(title, "_buttonPrompt", title.gameObject.AddComponent<ButtonPromptText>());
        Set(title, "_startText", Text("StartText", title.transform));
        Set(title, "_titleFX", Child(title.gameObject, "TitleFX"));
        Set(title, "_pcOnly", Child(title.gameObject, "PC"));
        Set(title, "_nonPCOnly", Child(title.gameObject, "NonPC"));
    }

    public static UI_InputSelectable Selectable(GameObject parent, string name)
    {
        // The RectTransform is added before the selectable, so it replaces the plain Transform
        // first.
        GameObject go = Child(parent, name);
        go.AddComponent<RectTransform>();
        return go.AddComponent<UI_InputSelectable>();
    }

    // Pushes a stick of player one's pad for a frame, then lets it go.
    public static void Move(string axis, float value, int player = 0)
    {
        // The player argument picks the pad, with 0 as player one. The stick is held for one
        // frame, then released for two more so the menu sees the release: three frames in all.
        Rewired.ReInput.players.GetPlayer(player).SetAxis(axis, value);
        PlayerLoopDriver.Tick(1);
        Rewired.ReInput.players.GetPlayer(player).SetAxis(axis, 0f);
        PlayerLoopDriver.Tick(2);
    }

    // Presses a button of player one's pad for a frame, then lets it go.
    public static void Press(string action, int player = 0)
    {
        // One frame pressed, then one frame released: two frames in all.
        Rewired.ReInput.players.GetPlayer(player).SetButton(action, true);
        PlayerLoopDriver.Tick(1);
        Rewired.ReInput.players.GetPlayer(player).SetButton(action, false);
        PlayerLoopDriver.Tick(1);
    }

    static PlayerInventory Inventory(GameObject owner, InventoryItemTypes type)
    {
        // A new PlayerInventory on the owner object, typed through its private _inventoryType
        // field.
        PlayerInventory inventory = owner.AddComponent<PlayerInventory>();
        Set(inventory, "_inventoryType", type);
        return inventory;
    }

    public static TextMeshProUGUI Text(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        // Without a parent, the text stays a root object in the active scene.
        if (parent != null)
            go.transform.SetParent(parent);
        return go.AddComponent<TextMeshProUGUI>();
    }

    public static GameObject Child(GameObject parent, string name)
    {
        // The new object is parented under the given one and starts active.
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>
    /// Set and Get pass straight to Game's reflection helpers.
    /// </summary>
    public static void Set(object target, string field, object value) => Game.Set(target, field, value);

    public static void SetStatic(Type type, string field, object value)
    {
        // Static fields are set with a null target.
        Field(type, field).SetValue(null, value);
    }

    public static object Get(object target, string field) => Game.Get(target, field);

    static FieldInfo Field(Type type, string name)
    {
        // Walks from the type up through its base types, checking instance and static, public and
        // private fields, and returns the first match. MissingFieldException names the starting
        // type when none of them has the field.
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (f != null)
                return f;
        }
        throw new MissingFieldException(type.Name, name);
    }
}
