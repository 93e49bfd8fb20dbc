/*
 * Loads bus stop definitions from a JSON file in streaming assets into a dictionary keyed by each
 * stop's unique name, once, when the singleton wakes. Each entry's four direction arrays are also
 * indexed by direction for lookup. Unlock state is not held here; the unlock and count methods
 * pass straight through to PersistentData.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

public class BusStopData : Singleton<BusStopData>, IAssetable
{
    [System.Serializable]
    public class BusStopEntry
    {
        /// <summary>
        /// Count follows the four directions and is never added to the dictionary.
        /// </summary>
        public enum NextDir
        {
            Up,
            Down,
            Left,
            Right,
            Count
        }
        public string m_UniqueName;
        public float m_CostToTravelTo;
        public string m_SceneName;
        public string m_SpawnAtDoorName;
        public string m_LiveTextKey;
        public string m_DisplayImageName;
        public string[] m_NextUp;
        public string[] m_NextDown;
        public string[] m_NextLeft;
        public string[] m_NextRight;
        /// <summary>
        /// Filled only by PopulateNextStopDictionary; a second call throws because Dictionary.Add
        /// rejects keys already present.
        /// </summary>
        public Dictionary<NextDir, string[]> m_NextStopDict = new Dictionary<NextDir, string[]>();

        public void PopulateNextStopDictionary()
        {
            m_NextStopDict.Add(NextDir.Up, m_NextUp);
            m_NextStopDict.Add(NextDir.Down, m_NextDown);
            m_NextStopDict.Add(NextDir.Left, m_NextLeft);
            m_NextStopDict.Add(NextDir.Right, m_NextRight);
        }
    }

    /// <summary>
    /// Wrapper that gives JsonUtility a top-level object, since it cannot parse a bare JSON array
    /// into the entries.
    /// </summary>
    [System.Serializable]
    public class BusStopEntryIntermediary
    {
        public BusStopEntry[] entries;
    }
    public Dictionary<string, BusStopEntry> m_Entries = new Dictionary<string, BusStopEntry>();
    private const string kBusStopJsonDataPath = "busstopdata.json";

    void Awake()
    {
        Init();
        DontDestroyOnLoad(this);
    }

    private void Init()
    {
        string pathToSrc = System.IO.Path.Combine(Application.streamingAssetsPath, kBusStopJsonDataPath);
        // When the file is missing, the method returns quietly and m_Entries stays empty, so every
        // GetEntry call returns null.
        if (System.IO.File.Exists(pathToSrc))
        {
            string json = System.IO.File.ReadAllText(pathToSrc);
            BusStopEntryIntermediary entryMiddle = JsonUtility.FromJson<BusStopEntryIntermediary>(json);
            ParseIntermediaryIntoDictionary(entryMiddle);
        }
    }

    private void ParseIntermediaryIntoDictionary(BusStopEntryIntermediary middle)
    {
        foreach (BusStopEntry entry in middle.entries)
        {
            // Two entries with the same m_UniqueName make Add throw, which stops the loading of
            // later entries.
            m_Entries.Add(entry.m_UniqueName, entry);
            entry.PopulateNextStopDictionary();
        }
    }

    /// <summary>
    /// Returns null and logs when the name is absent; the lookup is case-sensitive, as the
    /// dictionary uses the default string comparer.
    /// </summary>
    public BusStopEntry GetEntry(string uniqueName)
    {
        BusStopEntry output;
        if (m_Entries.TryGetValue(uniqueName, out output))
        {
            return output;
        }

        Debug.Log("Could not find " + uniqueName + "in dictionary of bus stops");
        return null;
    }

    private BusStopEntry DoesSceneNameMatchEntries(string sceneName)
    {
        BusStopEntry output;
        if (m_Entries.TryGetValue(sceneName, out output))
        {
            return output;
        }

        return null;
    }

    public bool IsStopUnlocked(string uniqueName)
    {
        return PersistentData.Instance.IsBusStopUnlocked(uniqueName);
    }

    public void UnlockBusStop(string uniqueName)
    {
        // The returned flag only selects which message is logged.
        bool newlyUnlocked = PersistentData.Instance.UnlockBusStop(uniqueName);
        if (newlyUnlocked)
        {
            Debug.Log("Unlocked " + uniqueName);
        }
        else
        {
            Debug.Log(uniqueName + " is already unlocked");
        }
    }

    public int UnlockedStopCount()
    {
        return PersistentData.Instance.GetNumberOfUnlockedBusStops();
    }
}
