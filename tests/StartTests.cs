using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartLoadsTheRequiredAssetsAndReachesTheMainMenu()
    {
        Game.Boot();

        Assert.True(LoadRequiredAssets.HasLoaded());
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }
}
