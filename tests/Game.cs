using System;
using System.IO;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// The engine stand-in is one process-wide world, as the Unity player is: tests run one at a time on the
// game that the host's own start booted once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("ByName", "Tests")]

// The classes run in the order of their names, so every run plays the same game.
public class ByName : ITestCollectionOrderer
{
    /// <summary>
    /// Ordinal comparison keeps the order independent of the machine's culture.
    /// </summary>
    public System.Collections.Generic.IEnumerable<ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<ITestCollection> collections)
    {
        return System.Linq.Enumerable.OrderBy(collections, c => c.DisplayName, StringComparer.Ordinal);
    }
}

public static class Game
{
    /// <summary>
    /// Set before the boot runs, so a boot that throws is not retried by later tests.
    /// </summary>
    static bool s_booted;

    // What the console showed while the game booted, and the scene it reached.
    public static string BootLog { get; private set; }
    public static string BootScene { get; private set; }

    // The exceptions the game has logged since the boot: a job clears it, plays, and finds it empty.
    public static readonly System.Collections.Generic.List<string> Thrown = new System.Collections.Generic.List<string>();

    // Boots the program through the host's own start (once), then runs frames until "MainMenu" is up.
    public static void Boot()
    {
        if (s_booted)
            return;
        s_booted = true;
        // The handler is hooked before the boot, so exceptions during the boot are caught too.
        // Only LogType.Exception is kept; errors and warnings are not.
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (type == LogType.Exception)
                Thrown.Add(message);
        };
        // A fixed seed makes the random draws the same on every run.
        UnityEngine.Random.InitState(1);
        // The data folder is named by process id and emptied first, so no save of an earlier run
        // with the same id is read.
        string dataPath = Path.Combine(Path.GetTempPath(), "rcg-tests-" + Environment.ProcessId);
        if (Directory.Exists(dataPath))
            Directory.Delete(dataPath, true);
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // The console is captured only during the boot; finally restores it and keeps the log even
        // when the boot throws.
        Console.SetOut(log);
        try
        {
            global::Boot.Start(dataPath);
            PlayerLoopDriver.Tick(60);
            // This records the scene reached after 60 frames, whichever it is.
            BootScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }
        finally
        {
            Console.SetOut(console);
            BootLog = log.ToString();
        }
    }

    // A fresh room: the booted game, playing at normal speed with the pad released, the girls at level 1 and the dice reseeded, in a
    // newly loaded scene
    // (which destroys what the previous test built, as a single scene load does).
    public static void Scene(string name)
    {
        Boot();
        Time.timeScale = 1f;
        GameState.CurrentState = GameStates.Playing;
        foreach (Rewired.Player pad in Rewired.ReInput.players.Players)
            pad.ClearInput();
        VALLARIA.PlayerAttributes.Instance.ClearPlayerStats();
        // The dice are reseeded before the load, so the room's draws start from the same seed
        // every time.
        UnityEngine.Random.InitState(1);
        UnityEngine.SceneManagement.SceneManager.LoadScene(name);
        // LoadScene takes effect on the next frame, so one frame passes before the new scene can
        // be used.
        PlayerLoopDriver.Tick(1);
    }

    // Sets a serialized field as the scene or prefab would hold it (private [SerializeField] ones included).
    public static T Set<T>(T target, string field, object value)
    {
        // Private fields of a base class are not returned through a subclass, so each type up the
        // chain is searched on its own. The most derived match wins.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null)
            {
                f.SetValue(target, value);
                // Returning the target lets calls chain.
                return target;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    public static object Get(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null)
                return f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
