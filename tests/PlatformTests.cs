using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PlatformTests
{
    /// <summary>
    /// Returns the bus's set volume; the second out value from getVolume is thrown away.
    /// </summary>
    static float MusicBusVolume()
    {
        RuntimeManager.GetBus("bus:/Music_mix").getVolume(out float volume, out float _);
        return volume;
    }

    [Fact]
    public void AudioLoadsItsBanksPlaysOneShotsAndMusicSwitchesFadesAndDucks()
    {
        Game.Scene("World_1_Detention");

        Assert.True(RCGAudio.instance.initialized);
        Assert.True(RuntimeManager.HasBankLoaded("Master Bank"));
        Assert.True(RuntimeManager.HasBankLoaded("music"));
        RCGAudio.instance.PlayOneShot("event:/SFX/Punch", Vector3.zero);
        // The one-shot counts as played once its path appears in the list RuntimeManager records.
        Assert.Contains("event:/SFX/Punch", RuntimeManager.PlayedOneShots);

        GameObject level = new GameObject("LevelMusic");
        // The component is added and its event path set while the object is inactive, so
        // LevelMusic first runs with m_levelMusicEventSFX already filled.
        level.SetActive(false);
        Game.Set(level.AddComponent<LevelMusic>(), "m_levelMusicEventSFX", "event:/Music/Detention");
        level.SetActive(true);
        PlayerLoopDriver.Tick(2);
        Assert.True(MusicManager.instance.IsPlaying);
        Assert.Equal("Detention", MusicManager.instance.SongName);

        // A girl walking into a one-off transition fades to its song.
        GameObject trigger = new GameObject("MusicTransition");
        // The trigger stays at the origin, its default position.
        trigger.AddComponent<BoxCollider2D>().isTrigger = true;
        MusicTransition transition = trigger.AddComponent<MusicTransition>();
        Game.Set(transition, "m_oneOffMusicEvent", "event:/Music/Gym");
        Game.Set(transition, "m_transitionDelay", 0.5f);
        // The girl starts at x = 5, clear of the trigger, and is on the Character layer. The
        // Rigidbody2D is there because 2D trigger contacts need a rigidbody on one of the two
        // colliders.
        GameObject girl = new GameObject("Girl") { layer = LayerMask.NameToLayer("Character") };
        girl.transform.position = new Vector3(5f, 0f, 0f);
        girl.AddComponent<BoxCollider2D>();
        girl.AddComponent<Rigidbody2D>();
        PlayerLoopDriver.Tick(1);
        Assert.Equal("Detention", MusicManager.instance.SongName);
        // After she is moved onto the trigger, two frames are enough to see the fade start with
        // "Gym" already named as the song. Forty more frames see the fade end.
        girl.transform.position = Vector3.zero;
        PlayerLoopDriver.Tick(2);
        Assert.True(MusicManager.instance.isFading);
        Assert.Equal("Gym", MusicManager.instance.SongName);
        PlayerLoopDriver.Tick(40);
        Assert.False(MusicManager.instance.isFading);
        Assert.True(MusicManager.instance.IsPlaying);

        // Pausing ducks the music bus to 30% of the music volume.
        MusicManager.instance.OnPause();
        // The check is to 3 decimal places; for example, a music volume of 0.8 must read 0.24
        // while paused.
        Assert.Equal(GlobalSettings.instance.Volumes.Music * 0.3f, MusicBusVolume(), 3);
        MusicManager.instance.OnUnpause();
        Assert.Equal(GlobalSettings.instance.Volumes.Music, MusicBusVolume(), 3);
    }

    [Fact]
    public void AchievementsReachSteamWhenSignedInAndAnalyticsRecordScreensAndEvents()
    {
        Game.Scene("World_1_Detention");
        // The test lets 70 frames pass before PreloadAchievements is called.
        PlayerLoopDriver.Tick(70);
        AchievementTracker tracker = AchievementTracker.Instance;
        tracker.PreloadAchievements();

        Assert.Contains(GoogleAnalyticsV4.Hits, h => h.Type == "screenview");
        // The event's name becomes the hit's category, the dictionary key its action and the value
        // its label.
        RCGAnalytics.instance.Event("BossDefeat", new System.Collections.Generic.Dictionary<string, object> { { "Boss", "Abobo" } });
        Assert.Contains(GoogleAnalyticsV4.Hits, h => h.Category == "BossDefeat" && h.Action == "Boss" && h.Label == "Abobo");

        // Not signed in: progress is kept, Steam is not told.
        tracker.SetAchievementPercentComplete(AchievementTracker.AchievementList.PerfectParry, 1f);
        Assert.Equal(1f, tracker.GetAchievementPercentComplete(AchievementTracker.AchievementList.PerfectParry));
        // This passes if GetAchievement reports failure or reports the achievement as not set.
        Assert.False(Steamworks.SteamUserStats.GetAchievement("PerfectParry", out bool parried) && parried);

        // Signed in: a completed one is set on Steam, and River City Hero counts every completed one.
        SteamManager.Initialized = true;
        try
        {
            tracker.SetAchievementPercentComplete(AchievementTracker.AchievementList.Stylish, 1f);
            Steamworks.SteamUserStats.GetAchievement("Stylish", out bool stylish);
            Assert.True(stylish);
            // River City Hero is completed ones over 32. PerfectParry, finished before sign-in,
            // and Stylish make 2/32. Adding Completionist makes 3/32.
            Assert.Equal(2f / 32f, tracker.GetAchievementPercentComplete(AchievementTracker.AchievementList.RiverCityHero), 4);
            tracker.SetAchievementPercentComplete(AchievementTracker.AchievementList.Completionist, 1f);
            Assert.Equal(3f / 32f, tracker.GetAchievementPercentComplete(AchievementTracker.AchievementList.RiverCityHero), 4);
        }
        finally
        {
            SteamManager.Initialized = false;
        }

        // Saving during a run keeps the progress in the save data.
        SceneManager.LoadScene("World_1_Detention");
        PlayerLoopDriver.Tick(1);
        PersistentData.Instance.SaveAll();
        Assert.Equal(1f, PersistentData.Instance.Achievements[(int)AchievementTracker.AchievementList.Stylish].PercentComplete);
    }

    // The id of the Rewired player a pad is assigned to.
    static int OwnerOf(Rewired.Joystick pad)
    {
        // The function returns the index of the player whose joysticks include the pad, or -1 if
        // none do.
        System.Collections.Generic.IList<Rewired.Player> players = Rewired.ReInput.players.Players;
        for (int i = 0; i < players.Count; i++)
            if (players[i].controllers.Joysticks.Contains(pad))
                return i;
        return -1;
    }

    [Fact]
    public void RumblePresetsVibrateThePadOnlyWhileTheSettingIsOn()
    {
        Game.Scene("World_1_Detention");
        Rewired.Joystick pad = Rewired.ReInput.controllers.ConnectJoystick();
        int player = OwnerOf(pad);
        // The preset is 0.8 intensity for 0.25 seconds. It is installed as RumbleDefs' UI_Levelup,
        // which is the preset the calls below use.
        RumbleAttachmentData levelUp = new GameObject("UI_Levelup").AddComponent<RumbleAttachmentData>();
        levelUp.intensity = 0.8f;
        levelUp.duration = 0.25f;
        RumbleDefs.instance.UI_Levelup = levelUp;
        try
        {
            GlobalSettings.instance.SetRumble(true);
            Rumble.RumbleController(player, RumbleDefs.instance.UI_Levelup);
            // With rumble on, each motor gets one vibration at the preset's 0.8.
            Assert.Equal(pad.vibrationMotorCount, pad.Vibrations.Count);
            Assert.All(pad.Vibrations, v => Assert.Equal(0.8f, v.Level));
            Rumble.StopRumble(player);
            Assert.True(pad.StopVibrationCount > 0);

            GlobalSettings.instance.SetRumble(false);
            Rumble.RumbleController(player, RumbleDefs.instance.UI_Levelup);
            // With rumble off, the vibration count is still the motor count, so no new vibration
            // was added, and the saved rumble setting reads false.
            Assert.Equal(pad.vibrationMotorCount, pad.Vibrations.Count);
            Assert.False(PersistentData.Instance.ControllerRumble);
        }
        finally
        {
            // Rumble is switched back on whatever happens, because the setting outlives the test.
            GlobalSettings.instance.SetRumble(true);
        }
    }

    [Fact]
    public void ConsoleManagersRemoveThemselvesAndTheXboxManagerGivesPlayerOneItsPad()
    {
        Game.Scene("World_1_Detention");
        GameObject consoles = new GameObject("Consoles");
        // After one frame both objects have been destroyed, which makes them compare equal to
        // null.
        consoles.AddComponent<PS4TrophyManager>();
        GameObject xbox = new GameObject("XboxOneUserManager");
        xbox.AddComponent<XboxOneUserManager>();
        PlayerLoopDriver.Tick(1);
        Assert.True(consoles == null && xbox == null);

        // Of the two pads connected, the second is assigned to player one. Players 0 and 1 then
        // hold one pad each, and the first pad is not with player 0.
        Rewired.Joystick first = Rewired.ReInput.controllers.ConnectJoystick();
        Rewired.Joystick second = Rewired.ReInput.controllers.ConnectJoystick();
        new GameObject("XboxControllerManager").AddComponent<XboxControllerManager>().AssignPlayerOne(second);
        Assert.Equal(0, OwnerOf(second));
        Assert.Single(Rewired.ReInput.players.GetPlayer(0).controllers.Joysticks);
        Assert.Single(Rewired.ReInput.players.GetPlayer(1).controllers.Joysticks);
        Assert.NotEqual(0, OwnerOf(first));
    }

    [Fact]
    public void AVideoWorldObjectPlaysItsMovieFromStreamingAssetsAndGoesWhenItEnds()
    {
        Game.Scene("World_1_Detention");
        GameObject screen = new GameObject("VideoWorldObject");
        // The fields are set while the object is inactive, so VideoWorldObject sees its player,
        // renderer and movie name when it first runs.
        screen.SetActive(false);
        VideoWorldObject video = screen.AddComponent<VideoWorldObject>();
        UnityEngine.Video.VideoPlayer player = screen.AddComponent<UnityEngine.Video.VideoPlayer>();
        Game.Set(video, "m_VideoPlayer", player);
        Game.Set(video, "m_SpriteRenderer", screen.AddComponent<SpriteRenderer>());
        Game.Set(video, "m_MovieFileName", "Arcade");
        screen.AddComponent<AudioSource>();
        screen.SetActive(true);
        PlayerLoopDriver.Tick(2);

        Assert.True(player.isPlaying);
        Assert.Equal(System.IO.Path.Combine(Application.streamingAssetsPath, "Movies", "Arcade.mp4"), player.url);
        // The test ticks the movie's length at 60 frames a second plus 5 more; for example, a
        // 2-second movie gives 125 frames. After that the object must be destroyed.
        PlayerLoopDriver.Tick((int)(UnityEngine.Video.VideoPlayer.movieSeconds * 60) + 5);
        Assert.True(screen == null);
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child.AddComponent<T>();
    }

    /// <summary>
    /// A non-zero axis is sent as an axis value, anything else as a button press. The input is held
    /// for one frame, cleared, and one more frame lets the release register.
    /// </summary>
    static void Press(string action, float axis = 0f)
    {
        Rewired.Player pad = Rewired.ReInput.players.GetPlayer(0);
        if (axis != 0f)
            pad.SetAxis(action, axis);
        else
            pad.SetButton(action, true);
        PlayerLoopDriver.Tick(1);
        pad.ClearInput();
        PlayerLoopDriver.Tick(1);
    }

    [Fact]
    public void TheDebugMenuPausesListsTheDebuggablesAndEditsAValueWithThePad()
    {
        Game.Scene("World_1_Detention");
        GameplayTweaks tweaks = GameplayTweaks.instance;
        // These keys make GameplayTweaks list itself and expose RevivalAmount to the debug menu.
        Game.Set(tweaks, "_debugDataKey", "GameplayTweaks");
        Game.Set(tweaks, "_debugHashKeys", new[] { "RevivalAmount" });
        Game.Set(tweaks, "_debugProperties", new[] { "RevivalAmount" });
        float revival = tweaks.RevivalAmount;

        // The menu comes from PlatformTests2's builder; its value-holder prefab is not needed
        // here.
        UI_DebugMenu_Manager menu = PlatformTests2.DebugMenu(out _);

        menu.OpenMenu();
        PlayerLoopDriver.Tick(1);
        Assert.Equal(GameStates.Paused, GameState.CurrentState);
        Assert.Equal(0f, Time.timeScale);
        UI_DebugMenu_Option[] listed = menu.transform.Find("Options").GetComponentsInChildren<UI_DebugMenu_Option>();
        // Option names are read from each option's _titleText.
        string[] names = System.Array.ConvertAll(listed, o => ((TMPro.TextMeshProUGUI)Game.Get(o, "_titleText")).text);
        Assert.Contains("GameplayTweaks", names);
        Assert.Contains("HitstopManager", names);

        // Down to GameplayTweaks, open it, and select its RevivalAmount: one step up.
        for (int i = 0; i < System.Array.IndexOf(names, "GameplayTweaks"); i++)
            Press("MoveVertical", -1f);
        // The first Jump opens the option, and the second applies one increment to the value.
        Press("Jump");
        Press("Jump");
        Assert.Equal(revival + 1f, tweaks.RevivalAmount);

        // Closing the menu puts the state back to Playing and timeScale back to 1.
        menu.CloseMenu();
        Assert.Equal(GameStates.Playing, GameState.CurrentState);
        Assert.Equal(1f, Time.timeScale);
    }
}
