// Stand-in for SteamManager (the Steamworks.NET start-up script): whether the Steam client is signed in.
// Nobody is signed in unless the host or a test says so (SteamManager.Initialized = true).
public class SteamManager
{
    public static bool Initialized { get; set; }

    static SteamManager()
    {
        UnityEngine.PlayerLoopDriver.SceneReset += () => Initialized = false;
    }
}
