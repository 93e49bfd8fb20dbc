// The start: plays the Unity player's part and nothing more. It registers the boot assets that the game's
// files name (Resources "RequiredAssets"), runs the [RuntimeInitializeOnLoadMethod] methods, creates the
// first scene's InitialLoader, then drives frames until Application.Quit or the frame count given.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
        Boot.Start(Path.Combine(Path.GetTempPath(), "rcg-host"));
        PlayerLoopDriver.Tick(frames);
        Debug.Log("Host: stopped after " + Time.frameCount + " frames in scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        return 0;
    }
}

public static class Boot
{
    // The prefabs of RequiredAssets: each a GameObject named as the game names it, holding its manager.
    static readonly string[] Managers =
    {
        "PlayerManager", "PlayerDeathManager", "PlayerAttributes", "PlayerUseableEffectManager", "PlayerEquipEffectManager",
        "ActTracker", "UI_Saving", "UI_CorruptSave", "AchievementTracker", "EventManager", "SteamInit", "PlayerMoves",
        "SessionManager", "PlayerGlobalInventory", "InventoryDatabase", "PS4TrophyManager", "UI_Debug_EnemyDeathMessages",
    };

    // Registers Resources "RequiredAssets" and starts the game as the player does; save data lives in dataPath.
    public static void Start(string dataPath)
    {
        Directory.CreateDirectory(dataPath);
        Application.SetPersistentDataPath(dataPath);
        RegisterRequiredAssets();
        PlayerLoopDriver.Boot();
        new GameObject("InitialLoader").AddComponent<InitialLoader>();
    }

    public static void RegisterRequiredAssets()
    {
        RequiredAssets required = ScriptableObject.CreateInstance<RequiredAssets>();
        required.RewiredInput = Prefab("RewiredInput", "Rewired.InputManager");
        required.RCGAudio = Prefab("RCGAudio", "RCGAudio");
        required.MusicManager = Prefab("MusicManager", "MusicManager");
        required.GlobalSettings = Prefab("GlobalSettings", "GlobalSettings");
        required.Localization = Prefab("Localization", "Localizer");
        required.Assets = Array.ConvertAll(Managers, m => Prefab(m, m));

        GameObject holder = PlayerLoopDriver.CreatePrefab("RequiredAssets");
        holder.AddComponent<LoadRequiredAssetsGameObject>()._RequriedAsset = required;
        Resources.Register("RequiredAssets", holder);
    }

    static GameObject Prefab(string name, string typeName)
    {
        Type type = typeof(RequiredAssets).Assembly.GetType(typeName) ?? typeof(PlayerLoopDriver).Assembly.GetType(typeName)
            ?? typeof(RequiredAssets).Assembly.GetType("VALLARIA." + typeName);
        if (type == null)
        {
            Debug.LogWarning("Host: " + typeName + " is not in the build yet");
            return null;
        }
        GameObject prefab = PlayerLoopDriver.CreatePrefab(name);
        prefab.AddComponent(type);
        return prefab;
    }
}
