using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world, as the Unity player is: tests run one at a time on the
// game that the host's own start booted once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    static bool s_booted;

    // What the console showed while the game booted.
    public static string BootLog { get; private set; }

    // Boots the program through the host's own start (once), then runs frames until "MainMenu" is up.
    public static void Boot()
    {
        if (s_booted)
            return;
        s_booted = true;
        string dataPath = Path.Combine(Path.GetTempPath(), "rcg-tests-" + Environment.ProcessId);
        if (Directory.Exists(dataPath))
            Directory.Delete(dataPath, true);
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            global::Boot.Start(dataPath);
            PlayerLoopDriver.Tick(60);
        }
        finally
        {
            Console.SetOut(console);
            BootLog = log.ToString();
        }
    }
}
