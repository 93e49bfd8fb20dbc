using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world, as the Unity player is: tests run one at a time on the
// game that the host's own start booted once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    static bool s_booted;

    // Boots the program through the host's own start (once), then runs frames until "MainMenu" is up.
    public static void Boot()
    {
        if (s_booted)
            return;
        s_booted = true;
        string dataPath = Path.Combine(Path.GetTempPath(), "rcg-tests-" + System.Environment.ProcessId);
        if (Directory.Exists(dataPath))
            Directory.Delete(dataPath, true);
        global::Boot.Start(dataPath);
        PlayerLoopDriver.Tick(5);
    }
}
