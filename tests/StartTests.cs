using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartReachesTheMainMenuWithThePersistentManagersAndTheSaveFile()
    {
        Game.Boot();

        Assert.True(LoadRequiredAssets.HasLoaded());
        Assert.Equal("MainMenu", Game.BootScene);
        Assert.DoesNotContain("[Exception]", Game.BootLog);
        Assert.True(File.Exists(Path.Combine(SaveManager_Windows.DataPath, "savefile.sav")));
        Assert.True(PersistentData.HasInstance);

        // LoadScene takes effect on the next frame, so one tick passes first. Loading the menu
        // again must leave exactly one GlobalSettings.
        SceneManager.LoadScene("MainMenu");
        PlayerLoopDriver.Tick(1);
        Assert.NotNull(GlobalSettings.instance);
        Assert.NotNull(PlayerManager.Instance);
        Assert.NotNull(LoadRequiredAssets.GetLoadedComponent<PlayerGlobalInventory>());
        Assert.Same(GlobalSettings.instance, Object.FindObjectOfType<GlobalSettings>());
    }
}
