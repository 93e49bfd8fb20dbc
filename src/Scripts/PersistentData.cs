/*
 * Keeps the game's save state in one singleton that survives scene loads, and moves it to and from
 * SaveManager_Main under string keys in a named save file. Settings, per-slot progress and
 * per-character stats live in fields. Per-character values sit in CharacterSpecificProperty arrays
 * of kMaxCharacters entries, one per playable character. Init loads the file along with the bare
 * keys and the slot -1 keys, and SetCurrentFileSlot must choose a slot before slot data loads or
 * any write happens, because WriteOperation does nothing while the slot is -1. SaveAll runs
 * pre-save listeners and delays the write by 0.2 seconds, and DeleteAllFiles blocks loads and
 * writes until a slot is set again.
 */
using System;
using System.Collections.Generic;
using VALLARIA;
using UnityEngine;


public class PersistentData : MonoBehaviour
{
    /// <summary>
    /// Keys named Global still go through GetSlotSpecificKey in most loads, so they get a slot
    /// prefix. Only the voice-over language, subtitle language and in-game-language keys are used
    /// bare, so those three are shared by every slot.
    /// </summary>
    private const string saveKeyGlobalPercentComplete = "saveKeyGlobalPercentComplete";
    private const string saveKeyGlobalMusicVolume = "saveKeyGlobalMusicVolume";
    private const string saveKeyGlobalSoundVolume = "saveKeyGlobalSoundVolume";
    private const string saveKeyGlobalVoiceVolume = "saveKeyGlobalVoiceVolume";
    private const string saveKeyGlobalTextSpeed = "saveKeyGlobalTextSpeed";
    private const string saveKeyGlobalVoiceOverLanguage = "saveKeyGlobalVoiceOverLanguage";
    private const string saveKeyGlobalSubtitleLanguage = "saveKeyGlobalSubtitleLanguage";
    private const string saveKeyGlobalDifficulty = "saveKeyGlobalDifficulty";
    private const string saveKeyGlobalFriendlyFire = "saveKeyGlobalFriendlyFire";
    private const string saveKeyGlobalShowSubtitles = "saveKeyGlobalShowSubtitles";
    private const string saveKeyGlobalControllerRumble = "saveKeyGlobalControllerRumble";
    private const string saveKeyGlobalUseInGameLanguage = "saveKeyGlobalUseInGameLanguage";

    /// <summary>
    /// Slot keys are always combined with m_CurrentFileSlot through GetSlotSpecificKey, which gives
    /// one copy of each value per save slot.
    /// </summary>
    private const string saveKeySlotSaveScene = "saveKeySlotSaveScene";
    private const string saveKeySlotSaveDoor = "saveKeySlotSaveDoor";
    private const string saveKeySlotFinishedEvents = "saveKeySlotFinishedEvents";
    private const string saveKeySlotSeenItems = "saveKeySlotSeenItems";
    private const string saveKeySlotQuestInventory = "saveKeySlotQuestInventory";
    private const string saveKeySlotMoments = "saveKeySlotMoments";
    private const string saveKeySlotUnlockedBusStop = "saveKeySlotUnlockedBusStop";
    private const string saveKeySlotRecruitUnlocks = "saveKeySlotRecruitUnlocks";
    private const string saveKeySlotNewGamePlus = "saveKeySlotNewGamePlus";
    private const string saveKeySlotSeenScenes = "saveKeySlotSeenScenes";
    private const string saveKeySlotShowNewGameOptions = "saveKeySlotShowNewGameOptions";
    private const string saveKeySlotTimePlayed = "saveKeySlotTimePlayed";
    private const string saveKeySlotBaddiesBeaten = "saveKeySlotBaddiesBeaten";
    private const string saveKeySlotBucksSpent = "saveKeySlotBucksSpent";
    private const string saveKeySlotBossesClobbered = "saveKeySlotBossesClobbered";
    private const string saveKeySlotSpeedruniestCompletion = "saveKeySlotSpeedruniestCompletion";
    private const string saveKeySlotTimePlayedThisRun = "saveKeySlotTimePlayedThisRun";
    private const string saveKeySlotAchievements = "saveKeySlotAchievements";

    /// <summary>
    /// Per-character keys go to CharacterSpecificProperty, which prefixes them with the file slot
    /// and stores the whole per-character array under that single key.
    /// </summary>
    private const string saveKeySlotStamina = "saveKeySlotStamina";
    private const string saveKeySlotSpecial = "saveKeySlotSpecial";
    private const string saveKeySlotPlayerInventory = "saveKeySlotPlayerInventory";
    private const string saveKeySlotPlayerConsumedItems = "saveKeySlotPlayerConsumedItems";
    private const string saveKeySlotEquippedItems = "saveKeySlotEquippedItems";
    private const string saveKeySlotLevel = "saveKeySlotLevel";
    private const string saveKeySlotAddedStamina = "saveKeySlotAddedStamina";
    private const string saveKeySlotAddedSpecial = "saveKeySlotAddedSpecial";
    private const string saveKeySlotAddedAgility = "saveKeySlotAddedAgility";
    private const string saveKeySlotAddedWeapons = "saveKeySlotAddedWeapons";
    private const string saveKeySlotAddedAttack = "saveKeySlotAddedAttack";
    private const string saveKeySlotAddedLuck = "saveKeySlotAddedLuck";
    private const string saveKeySlotExperience = "saveKeySlotExperience";
    private const string saveKeySlotTotalExperience = "saveKeySlotTotalExperience";
    private const string saveKeySlotMoney = "saveKeySlotMoney";
    private const string saveKeySlotAcquiredMoves = "saveKeySlotAcquiredMoves";
    private const string saveKeySlotRecruitData = "saveKeySlotRecruitData";
    private const string saveKeySlotRecruitType = "saveKeySlotRecruitType";
    private const string saveKeySlotRecruitHealth = "saveKeySlotRecruitHealth";
    private const string saveKeySlotRecruitLastCompletedAct = "saveKeySlotRecruitLastCompletedAct";
    private const string saveKeySlotSuccessfulParries = "saveKeySlotSuccessfulParries";

    /// <summary>
    /// Save file name used when SetSaveFileName gave none before Init ran.
    /// </summary>
    public const string kSaveFile_Default = "savefile";
    /// <summary>
    /// Format for every slot-scoped key, with the file slot first and the base key second. Slot 2
    /// with saveKeySlotMoney gives "Slot_2_saveKeySlotMoney", and slot -1 gives keys starting
    /// "Slot_-1_".
    /// </summary>
    public const string kSlotFormattedString = "Slot_{0}_{1}";
    /// <summary>
    /// Length of each per-character array, and the exclusive upper bound that
    /// ConvertNameToCharacterSlot walks up to.
    /// </summary>
    public const int kMaxCharacters = 4;


    //-------Save Specific Players-------

    [Serializable]
    public class CharacterSpecificProperty<T> where T : new()
    {
        /// <summary>
        /// Holds one T per character, indexed by character slot 0 to 3. LoadValue may replace it
        /// with an array of whatever length was saved, and Get and Set check bounds against that
        /// length.
        /// </summary>
        private T[] m_PropertyArray;
        /// <summary>
        /// Base key, which GetCharacterSpecificKey combines with the file slot.
        /// </summary>
        private string m_SaveKey;
        /// <summary>
        /// Used only to name T in the error messages.
        /// </summary>
        private Type m_TypeReference;
        public CharacterSpecificProperty(string saveKey)
        {
            m_SaveKey = saveKey;
            m_TypeReference = typeof(T);
            m_PropertyArray = new T[kMaxCharacters];
            // For value types such as int or float the first element is never null, so the fill is
            // skipped and each entry already holds default(T), which equals new T(). For a
            // reference type such as List<string>, each entry gets its own new instance, so
            // characters never share one list.
            if (m_PropertyArray[0] == null)
            {
                for (int i = 0; i < m_PropertyArray.Length; ++i)
                {
                    m_PropertyArray[i] = new T();
                }
            }
        }

        /// <summary>
        /// Logs and returns default(T) when the slot is outside the array. An unknown character
        /// therefore yields 0 for numbers or null for lists instead of an exception.
        /// </summary>
        public T Get(int slot)
        {
            //slot == -1 || slot == 4 == Player is in boot scene, developer issue only
            if (slot < 0 || slot >= m_PropertyArray.Length)
            {
                Debug.LogErrorFormat("[PlayerSpecificValue<{0}>::Get] - ERROR: Slot {1} is out of range, returning default<{0}>!", m_TypeReference, slot);
                return default(T);
            }
            if (m_PropertyArray == null)
            {
                Debug.LogErrorFormat("[PlayerSpecificValue<{0}>::Get] - ERROR: m_PropertyArray == null, returning default<{0}>!", m_TypeReference);
                return default(T);
            }
            return m_PropertyArray[slot];
        }

        /// <summary>
        /// Follows the same bounds rule as Get: an out-of-range slot logs an error and the value is
        /// dropped.
        /// </summary>
        public void Set(int slot, T value)
        {
            if (slot < 0 || slot >= m_PropertyArray.Length)
            {
                Debug.LogErrorFormat("[PlayerSpecificValue<{0}>::Set] - ERROR: Slot {1} is out of range, returning early!", m_TypeReference, slot);
                return;
            }
            if (m_PropertyArray == null)
            {
                Debug.LogErrorFormat("[PlayerSpecificValue<{0}>::Set] - ERROR: m_PropertyArray == null, returning early!", m_TypeReference);
                return;
            }
            m_PropertyArray[slot] = value;
        }

        /// <summary>
        /// Maps the character's enum name to its slot. A name with no match becomes
        /// PlayerCharacters.Count, which Get range-checks like any other index.
        /// </summary>
        public T Get(string characterName)
        {
            return Get((int)PersistentData.ConvertNameToCharacterSlot(characterName));
        }

        public void Set(string characterName, T value)
        {
            Set((int)PersistentData.ConvertNameToCharacterSlot(characterName), value);
        }

        /// <summary>
        /// Replaces the whole array only when the save holds the key. Otherwise the current entries
        /// stay, and after InitRefTypesPlayerSpecificProperties those are the fresh ones from the
        /// constructor.
        /// </summary>
        public void LoadValue(int currentFileSlot, string fileName)
        {
            if(SaveManager_Main.HasData(GetCharacterSpecificKey(currentFileSlot), fileName))
                m_PropertyArray = SaveManager_Main.LoadObject<T[]>(GetCharacterSpecificKey(currentFileSlot), fileName);
        }

        /// <summary>
        /// Writes the entire array under one key, so all characters of a file slot are saved
        /// together.
        /// </summary>
        public void SaveValue(int currentFileSlot, string fileName)
        {
            SaveManager_Main.SaveObject(GetCharacterSpecificKey(currentFileSlot), m_PropertyArray, fileName);
        }

        /// <summary>
        /// Uses the file slot passed in rather than PersistentData's current slot, with the same
        /// format as GetSlotSpecificKey.
        /// </summary>
        private string GetCharacterSpecificKey(int fileSlot)
        {
            return string.Format(kSlotFormattedString, fileSlot, m_SaveKey);
        }
    }

    /// <summary>
    /// Record of how often one event has fired, kept in m_EventSystemDataValues and saved under
    /// saveKeySlotFinishedEvents. Because this is a class, AddOrUpdateEventSystemDataValue edits
    /// the stored instance in place.
    /// </summary>
    [Serializable]
    public class EventSystemDataValue
    {
        public enum EventCategory
        {
            Basic,
            Quest,
            Count
        }

        /// <summary>
        /// Lookup key for every event search. Lookups compare it with ==, so matching is exact and
        /// case-sensitive.
        /// </summary>
        public string EventName;
        public int TimesFired;
        public int MaxFires;
        public string QuestName;
        public EventCategory EventType;

        public EventSystemDataValue(string eventName, int timesFired, int maxFires, string questName, EventCategory eventType)
        {
            EventName = eventName;
            TimesFired = timesFired;
            MaxFires = maxFires;
            QuestName = questName;
            EventType = eventType;
        }
    }

    /// <summary>
    /// A struct, so a copy taken out of a list is independent of the stored element.
    /// AmountCollectedList is null when the constructor is not given one.
    /// </summary>
    [Serializable]
    public struct SaveDataInventoryItem
    {
        public enum SaveDataInventoryType
        {
            Usable,
            Equip,
            Move,
            None,
            Count
        }

        public string ItemID;
        public InventoryItemTypes ItemType;
        public List<int> AmountCollectedList;

        public SaveDataInventoryItem(string id, InventoryItemTypes type, List<int> amountCollectedList = null)
        {
            ItemID = id;
            ItemType = type;
            AmountCollectedList = amountCollectedList;
        }
    }

    /// <summary>
    /// One unlocked recruit, matched by IsRecruitUnlocked on enemy class and variant.
    /// </summary>
    [Serializable]
    public struct SaveDataRecruitUnlock
    {
        public VALLARIA.CombatEnitityMainManager.EnemyClassType EnemyType;
        public CharacterVariationTypes VariantType;

        public SaveDataRecruitUnlock(VALLARIA.CombatEnitityMainManager.EnemyClassType _enemyType, CharacterVariationTypes _variantType)
        {
            EnemyType = _enemyType;
            VariantType = _variantType;
        }
    }

    //For debugging that MAY affect gameplay, just to ensure it doesn't skew achievements
    public class SessionValueStructure
    {
        /// <summary>
        /// Clears every value, so a new structure starts out unset.
        /// </summary>
        public SessionValueStructure()
        {
            ResetSessionValues();
        }
        public float DamageMultipler_Debug { get; set; }
        public float WeaponDamageMultiplier_Debug { get; set; }
        public float SpeedMultiplier_Debug { get; set; }
        public int StartingStamina_Debug { get; set; }
        public int MaxSpecial_Debug { get; set; }
        public bool IsInvincible_Debug { get; set; }

        public void ResetSessionValues()
        {
            DamageMultipler_Debug = 0.0f;
            WeaponDamageMultiplier_Debug = 0.0f;
            SpeedMultiplier_Debug = 0.0f;
            StartingStamina_Debug = 0;
            MaxSpecial_Debug = 0;
            IsInvincible_Debug = false;
        }
        /// <summary>
        /// Checks only the damage multiplier. Values set only for speed, stamina, special or
        /// invincibility leave this false.
        /// </summary>
        public bool AreValuesSet
        {
            get { return DamageMultipler_Debug != 0.0f; }
        }
    }

    /// <summary>
    /// Per-character arrays, all rebuilt by InitRefTypesPlayerSpecificProperties.
    /// LoadSlotSpecificValues and SaveSlotSpecificValues move them per file slot.
    /// </summary>
    public CharacterSpecificProperty<List<SaveDataInventoryItem>> PlayerInventory;
    public CharacterSpecificProperty<List<SaveDataInventoryItem>> PlayerConsumedItems;

    public CharacterSpecificProperty<int> Stamina;
    public CharacterSpecificProperty<int> Special;
    public CharacterSpecificProperty<int> Level;
    public CharacterSpecificProperty<int> AddedStamina;
    public CharacterSpecificProperty<int> AddedSpecial;
    public CharacterSpecificProperty<int> AddedAgility;
    public CharacterSpecificProperty<int> AddedWeapons;
    public CharacterSpecificProperty<int> AddedAttack;
    public CharacterSpecificProperty<int> AddedLuck;
    public CharacterSpecificProperty<int> Experience;
    public CharacterSpecificProperty<int> TotalExperience;
    public CharacterSpecificProperty<float> Money;
    public CharacterSpecificProperty<List<string>> AcquiredMoves;
    public CharacterSpecificProperty<List<string>> EquippedItems;
    public CharacterSpecificProperty<PlayerRecruit.data> PlayerRecruit;
    public CharacterSpecificProperty<int> Recruit_Type;
    public CharacterSpecificProperty<int> Recruit_Health;
    public CharacterSpecificProperty<int> Recruit_LastCompletedAct;

    public CharacterSpecificProperty<int> SuccessfulParries;

    // Global Settings
    public List<string> m_PercentComplete;
    /// <summary>
    /// Settings fields, filled by LoadGlobals and filled again with slot-prefixed keys by
    /// LoadSlotSpecificValues.
    /// </summary>
    private float m_MusicVolume;
    private float m_SoundVolume;
    private float m_VoiceVolume;
    private LocalizationLanguages m_VOLanguage;
    private LocalizationLanguages m_SubtitleLanguage;
    private bool m_ShowSubtitles;
    private UI_SettingsTextSpeed.TextSpeedValues m_TextSpeed;
    private bool m_ControllerRumble;
    private bool m_UseInGameLanguage;

    // Current Slot Info
    private int m_CurrentFileSlot;
    /// <summary>
    /// Slot state, null until InitRefTypesPlayerSpecificProperties or a slot load fills it. The two
    /// lists initialized below are the exception.
    /// </summary>
    private List<EventSystemDataValue> m_EventSystemDataValues;
    private string m_SaveScene;
    private string m_SaveDoor;
    private GameDifficulties m_Difficulty;
    private bool m_FriendlyFire;
    private List<SaveDataInventoryItem> m_SeenItems;
    private List<SaveDataInventoryItem> m_QuestInventory;
    /// <summary>
    /// Created here so AddMoment and the bus-stop calls work before any slot is loaded.
    /// </summary>
    private List<string> m_moments = new List<string>();
    private List<string> m_UnlockedBusStops = new List<string>();
    private List<string> m_SeenScenes;
    private SessionValueStructure m_SessionValueStructure;

    //Actions
    private Action m_OnPreLoadAction;
    /// <summary>
    /// Multicast listeners. Pre-load and post-load run inside LoadAll, pre-save runs at the start
    /// of SaveAll, and post-save runs when SaveManager_Main raises PostSave.
    /// </summary>
    private Action m_OnPreSaveAction;
    private Action m_OnPostLoadAction;
    private Action m_OnPostSaveAction;

    /// <summary>
    /// Static so SetSaveFileName can set it before any instance exists, and Init then keeps it.
    /// </summary>
    private static string m_saveFileName;
    /// <summary>
    /// Makes Init run only once per instance.
    /// </summary>
    private bool m_initialized;
    /// <summary>
    /// Set by DeleteAllFiles; while it is true, every load and write path returns early.
    /// SetCurrentFileSlot and Init clear it.
    /// </summary>
    private bool m_IsSaveDeleted;

//Singleton

    private static PersistentData m_instance = null;

    /// <summary>
    /// Returns the instance without creating one, so it may be null.
    /// </summary>
    public static PersistentData InstanceNoReload
    {
        get
        {
            return m_instance;
        }
    }
    /// <summary>
    /// Creates the object on first access through InitializeObject, which also runs Init.
    /// </summary>
    public static PersistentData Instance
    {
        get
        {
            if (m_instance == null)
            {
                InitializeObject();
            }

            return m_instance;
        }
    }
    public static bool HasInstance
    {
        get { return m_instance != null; }
    }

//Accessors
    public int CurrentFileSlot
    {
        get { return m_CurrentFileSlot; }
    }

    public float SoundVolume
    {
        get
        {
            return m_SoundVolume;
        }
        set
        {
            m_SoundVolume = value;
        }
    }

    /// <summary>
    /// These volume fields hold what was loaded. SaveSlotSpecificValues writes the volumes from
    /// GlobalSettings, not these fields.
    /// </summary>
    public float MusicVolume
    {
        get
        {
            return m_MusicVolume;
        }
        set
        {
            m_MusicVolume = value;
        }
    }

    public float VoiceVolume
    {
        get
        {
            return m_VoiceVolume;
        }
        set
        {
            m_VoiceVolume = value;
        }
    }

    public LocalizationLanguages VOLangauge
    {
        get { return m_VOLanguage; }
        set { m_VOLanguage = value; }
    }

    public LocalizationLanguages SubtitleLanguage
    {
        get { return m_SubtitleLanguage; }
        set { m_SubtitleLanguage = value; }
    }

    public bool ShowSubtitles
    {
        get { return m_ShowSubtitles; }
        set { m_ShowSubtitles = value; }
    }

    public bool ControllerRumble
    {
        get { return m_ControllerRumble; }
        set { m_ControllerRumble = value; }
    }

    public bool UseInGameLanguage
    {
        get { return m_UseInGameLanguage; }
        set { m_UseInGameLanguage = value; }
    }

    public UI_SettingsTextSpeed.TextSpeedValues TextSpeed
    {
        get { return m_TextSpeed; }
        set { m_TextSpeed = value; }
    }

    /// <summary>
    /// Returns the live list, so changes made by callers go into the next save.
    /// </summary>
    public List<EventSystemDataValue> EventSystemDataValues
    {
        get
        {
            return m_EventSystemDataValues;
        }
    }

    public List<SaveDataInventoryItem> SeenItems
    {
        get
        {
            return m_SeenItems;
        }
        set
        {
            m_SeenItems = value;
        }
    }

    public List<SaveDataInventoryItem> QuestInventory
    {
        get { return m_QuestInventory; }
        set { m_QuestInventory = value; }
    }

    /// <summary>
    /// Returns the same live list. AddMoment is the route that avoids duplicates.
    /// </summary>
    public List<string> Moments
    {
        get { return m_moments; }
    }

    public string SaveScene
    {
        get { return m_SaveScene; }
        set { m_SaveScene = value; }
    }

    public string SaveDoor
    {
        get { return m_SaveDoor; }
        set { m_SaveDoor = value; }
    }

    public GameDifficulties Difficulty
    {
        get { return m_Difficulty; }
        set { m_Difficulty = value; }
    }

    public bool FriendlyFire
    {
        get { return m_FriendlyFire; }
        set { m_FriendlyFire = value; }
    }

    /// <summary>
    /// Loaded from and saved to the slot, and changed in this class only through
    /// SetShowNewGameOptions.
    /// </summary>
    public bool ShowNewGameOptions
    {
        get; private set;
    }

    public bool IsNewGamePlus
    {
        get; private set;
    }

    /// <summary>
    /// InitRefTypesPlayerSpecificProperties and each slot load replace this with a new list. A
    /// reference held from before those calls no longer tracks this object.
    /// </summary>
    public List<SaveDataRecruitUnlock> RecruitUnlocks
    {
        get; private set;
    }

    public List<string> SeenScenes
    {
        get { return m_SeenScenes; }
        set { m_SeenScenes = value; }
    }

    /// <summary>
    /// Slot statistics, loaded with zero defaults except SpeedruniestCompletion, whose default is
    /// 360000.
    /// </summary>
    public uint PlayedTimeInSeconds { get; set; }
    public uint BaddiesBeaten { get; set; }
    public float BucksSpent { get; set; }
    public uint BossesClobbered { get; set; }
    public uint SpeedruniestCompletion { get; set; }
    public uint TimePlayedThisRun { get; set; }

    /// <summary>
    /// Null when the slot has no saved achievements.
    /// </summary>
    public AchievementTracker.Achievement[] Achievements { get; set; }

    public SessionValueStructure SessionValueDataStructure
    {
        get { return m_SessionValueStructure; }
        set { m_SessionValueStructure = value; }
    }

//Methods

    public void Init()
    {
        // Stops a second run on the same component.
        if (m_initialized)
        {
            return;
        }

        // A name given to SetSaveFileName before first access takes the place of the default.
        if (string.IsNullOrEmpty(m_saveFileName))
        {
            m_saveFileName = kSaveFile_Default;
        }

        // -1 means no slot is chosen. Slot loads and WriteOperation skip until SetCurrentFileSlot
        // sets a slot.
        m_CurrentFileSlot = -1;

        m_SessionValueStructure = new SessionValueStructure();

        // Must run before LoadAll, so the per-character properties exist before anything reads
        // them.
        InitRefTypesPlayerSpecificProperties();

        // Brings the platform's file into SaveManager_Main before any key is read.
        SaveManager_Main.LoadFilePlatformSpecific(m_saveFileName);

        // With the slot at -1, this loads only settings, from bare keys and from "Slot_-1_" keys.
        LoadAll();

        RegisterCheats();

        m_IsSaveDeleted = false;

        m_initialized = true;
    }

    /// <summary>
    /// Runs pre-load listeners, then settings, then slot data (only when a slot is chosen and no
    /// delete is pending), then post-load listeners.
    /// </summary>
    public void LoadAll()
    {
        if (m_OnPreLoadAction != null)m_OnPreLoadAction();

        LoadGlobals();

        if (!m_IsSaveDeleted && m_CurrentFileSlot != -1)
        {
            // Fresh containers come first, so a per-character array missing from the save starts
            // empty instead of keeping the previous slot's values.
            InitRefTypesPlayerSpecificProperties();
            LoadSlotSpecificValues();
        }

        if (m_OnPostLoadAction != null)m_OnPostLoadAction();
    }

    /// <summary>
    /// Pre-save listeners run at once so they can push their state into this object. The write
    /// waits 0.2 seconds through Unity's Invoke, which finds the method by the name
    /// "WriteOperation".
    /// </summary>
    public void SaveAll()
    {
        if (m_OnPreSaveAction != null)m_OnPreSaveAction();

        Invoke("WriteOperation", 0.2f);
    }

    /// <summary>
    /// Public and called by name from SaveAll and OnApplicationQuit, so renaming it breaks the
    /// delayed call. It writes nothing while a delete is pending or the slot is -1, so this path
    /// does not persist settings changed before a slot is chosen.
    /// </summary>
    public void WriteOperation()
    {
        if (!m_IsSaveDeleted && m_CurrentFileSlot != -1)
        {
            SaveGlobals();
            SaveSlotSpecificValues();
            // Called after every key above is staged, so the platform file receives the full set.
            SaveManager_Main.SaveFilePlatformSpecific(m_saveFileName);
        }
    }

    /// <summary>
    /// Hooked to SaveManager_Main.PostSave in Awake, so post-save listeners run when that event is
    /// raised, not when WriteOperation returns.
    /// </summary>
    public void OnPostSave()
    {
        if (m_OnPostSaveAction != null)m_OnPostSaveAction();
    }

    public void RegisterCheats()
    {

    }

    /// <summary>
    /// Static, so a file name can be chosen before the singleton exists; creating the singleton
    /// then runs Init, which loads that file. With an existing instance, the file is reloaded and
    /// LoadAll re-reads the settings and, if a slot is set, that slot.
    /// </summary>
    public static void SetSaveFileName(string name)
    {
        m_saveFileName = name;
        if (m_instance == null)
        {
           InitializeObject();
        }            
        else
        {
            SaveManager_Main.LoadFilePlatformSpecific(m_saveFileName);
            m_instance.LoadAll();
        }
    }

    /// <summary>
    /// Clears the delete flag, rebuilds all containers and loads the slot. Settings are re-read
    /// with the new slot's prefix inside LoadSlotSpecificValues, and no pre-load or post-load
    /// listeners fire.
    /// </summary>
    public void SetCurrentFileSlot(int _slot)
    {
        m_CurrentFileSlot = _slot;
        m_IsSaveDeleted = false;

        InitRefTypesPlayerSpecificProperties();
        LoadSlotSpecificValues();
    }

    /// <summary>
    /// Sets the flag that blocks loads and writes until SetCurrentFileSlot is called.
    /// </summary>
    public void DeleteAllFiles()
    {
        SaveManager_Main.DeleteAllFiles();
        m_IsSaveDeleted = true;
    }

    /// <summary>
    /// Leaves the in-memory state and the current slot untouched, so a later save of that same slot
    /// writes it back.
    /// </summary>
    public void DeleteFileSlot(int _slotToDelete)
    {
        SaveManager_Main.DeleteSlotData(_slotToDelete, m_saveFileName);
    }

    /// <summary>
    /// Uses += on a multicast delegate. Registering the same action twice makes it run twice, and
    /// each Deregister call removes one copy.
    /// </summary>
    public void RegisterPostSaveAction(Action action)
    {
        m_OnPostSaveAction += action;
    }

    public void DeregisterPostSaveAction(Action action)
    {
        m_OnPostSaveAction -= action;
    }

    public void RegisterPostLoadAction(Action action)
    {
        m_OnPostLoadAction += action;
    }

    public void DeregisterPostLoadAction(Action action)
    {
        m_OnPostLoadAction -= action;
    }

    public void RegisterPreSaveAction(Action action)
    {
        m_OnPreSaveAction += action;
    }

    public void DeregisterPreSaveAction(Action action)
    {
        m_OnPreSaveAction -= action;
    }

    public void RegisterPreLoadAction(Action action)
    {
        m_OnPreLoadAction += action;
    }

    public void DeregisterPreLoadAction(Action action)
    {
        m_OnPreLoadAction -= action;
    }

    /// <summary>
    /// Walks the enum values from Misako upward while the numeric value stays below kMaxCharacters.
    /// It compares each value's name with the argument, exactly and case-sensitively, and falls
    /// through to Count when nothing matches.
    /// </summary>
    public static PlayerCharacters ConvertNameToCharacterSlot(string entityName)
    {
        for (PlayerCharacters e = PlayerCharacters.Misako; (int)e < kMaxCharacters; ++e)
        {
            if (e.ToString().Equals(entityName))
            {
                return e;
            }
        }

        return PlayerCharacters.Count;
    }

    //Must call if starting a NG+ from the title menu
    public void ResetSessionValues()
    {
        m_SessionValueStructure.ResetSessionValues();
    }

    /// <summary>
    /// Peek and FindIndex each scan the list, so the update path scans twice. An update overwrites
    /// the name, counts and category and keeps the stored QuestName.
    /// </summary>
    public void AddOrUpdateEventSystemDataValue(string eventName,
        int timesFired,
        int maxFires,
        string questName = "",
        EventSystemDataValue.EventCategory eventType = EventSystemDataValue.EventCategory.Basic)
    {
        if (!PeekEventSystemDataValue(eventName))
        {
            EventSystemDataValue newValue = new EventSystemDataValue(eventName, timesFired, maxFires, questName, eventType);
            m_EventSystemDataValues.Add(newValue);
        }
        else
        {
            int i = m_EventSystemDataValues.FindIndex(eventValue => eventValue.EventName == eventName);

            m_EventSystemDataValues[i].EventName = eventName;
            m_EventSystemDataValues[i].TimesFired = timesFired;
            m_EventSystemDataValues[i].MaxFires = maxFires;
            m_EventSystemDataValues[i].EventType = eventType;
        }
    }

    /// <summary>
    /// Removes only the first entry with that name. A name that is not present logs an error and
    /// changes nothing.
    /// </summary>
    public void RemoveEventSystemDataValue(string eventName)
    {
        int i = m_EventSystemDataValues.FindIndex(eventValue => eventValue.EventName == eventName);

        if (i != -1)
        {
            m_EventSystemDataValues.RemoveAt(i);
        }
        else
        {
            Debug.LogErrorFormat("[PersistentData::RemoveEventSystemDataValue] - ERROR: {0} does not exist in EventSystemDataValues.", eventName);
        }
    }

    public bool PeekEventSystemDataValue(string eventName)
    {
        return (m_EventSystemDataValues.FindIndex(eventValue => eventValue.EventName == eventName) != -1);
    }

    /// <summary>
    /// Skips duplicates by exact string match.
    /// </summary>
    public void AddMoment(string moment)
    {
        if (!m_moments.Contains(moment))
        {
            m_moments.Add(moment);
        }
    }

    /// <summary>
    /// Puts in a new empty list rather than clearing the old one.
    /// </summary>
    public void LockAllBusStops()
    {
        m_UnlockedBusStops = new List<string>();
    }

    public bool IsBusStopUnlocked(string stopName)
    {
        return m_UnlockedBusStops.Contains(stopName);
    }

    public int GetNumberOfUnlockedBusStops()
    {
        return m_UnlockedBusStops.Count;
    }

    /// <summary>
    /// Returns true only when the stop was newly added, and false for one already unlocked.
    /// </summary>
    public bool UnlockBusStop(string stopName)
    {
        if (IsBusStopUnlocked(stopName))
        {
            return false;
        }

        m_UnlockedBusStops.Add(stopName);
        return true;
    }

    /// <summary>
    /// Linear scan. A stored entry counts when its enemy class matches and either its variant
    /// matches exactly, or the query asks for None and the stored variant is the enum's default
    /// value.
    /// </summary>
    public bool IsRecruitUnlocked(VALLARIA.CombatEnitityMainManager.EnemyClassType _enemyType, CharacterVariationTypes _variantType)
    {
        for (int i = 0; i < RecruitUnlocks.Count; ++i)
        {
            SaveDataRecruitUnlock recruit = RecruitUnlocks[i];

            if (recruit.EnemyType == _enemyType)
            {
                if (recruit.VariantType == _variantType || (_variantType == CharacterVariationTypes.None && recruit.VariantType == default(CharacterVariationTypes)))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false for any pair IsRecruitUnlocked already accepts, so a None query never adds a
    /// second entry beside a stored default-variant one.
    /// </summary>
    public bool UnlockRecruit(VALLARIA.CombatEnitityMainManager.EnemyClassType _enemyType, CharacterVariationTypes _variantType)
    {
        if (IsRecruitUnlocked(_enemyType, _variantType))
        {
            return false;
        }

        RecruitUnlocks.Add(new SaveDataRecruitUnlock(_enemyType, _variantType));
        return true;
    }

    public void SetShowNewGameOptions(bool _showNewGameOptions)
    {
        ShowNewGameOptions = _showNewGameOptions;
    }

    public void SetNewGamePlus(bool _isNewGamePlus)
    {
        IsNewGamePlus = _isNewGamePlus;
    }

    /// <summary>
    /// Prepares the current slot for a new game plus: it clears the save point, bus stops and
    /// cinematics, keeps at most three events and the matching moments, and empties the quest
    /// inventory. Seen items, seen scenes, recruit unlocks, statistics and per-character arrays are
    /// left alone, and nothing is written until the next SaveAll.
    /// </summary>
    public void ClearDataForNewGamePlus()
    {
        m_SaveScene = string.Empty;
        m_SaveDoor = string.Empty;

        LockAllBusStops();
        SceneLoader.instance.ClearCinematics();

        EventSystemDataValue beatValue = null;
        EventSystemDataValue sabuBustValue = null;
        EventSystemDataValue scaredyCatValue = null;

        // These Unity objects may be missing, and the truth tests below skip any that is null or
        // destroyed.
        RCG_Event beatGameEvent = EventManager.instance.GetHasBeatenGameEvent();
        RCG_Event sabuBustEvent = EventManager.instance.GetSabuBustEvent();
        RCG_Event scaredyCatEvent = EventManager.instance.GetScaredyCatEvent();
        string SabuMoment = EventManager.instance.GetSabuMomentName();
        string ScaredyCatMoment = EventManager.instance.GetScaredyCatMomentName();

        // Because of the else-if chain, each stored value is matched to at most one event. If
        // several values share a name, the last one wins.
        foreach (EventSystemDataValue value in m_EventSystemDataValues)
        {
            if (beatGameEvent && value.EventName == beatGameEvent.EventName)
            {
                beatValue = value;
            }
            else if (sabuBustEvent && value.EventName == sabuBustEvent.EventName)
            {
                sabuBustValue = value;
            }
            else if (scaredyCatEvent && value.EventName == scaredyCatEvent.EventName)
            {
                scaredyCatValue = value;
            }
        }

        // The rebuilt list holds only the kept events, always in the order beat, bust, scaredy
        // cat.
        m_EventSystemDataValues = new List<EventSystemDataValue>();
        if (beatValue != null)
        {
            m_EventSystemDataValues.Add(beatValue);
        }
        if (sabuBustValue != null)
        {
            m_EventSystemDataValues.Add(sabuBustValue);
        }
        if (scaredyCatValue != null)
        {
            m_EventSystemDataValues.Add(scaredyCatValue);
        }

        // Keeps a moment when it contains either moment name as a substring. A null or empty name
        // is excluded by the IsNullOrEmpty test, since Contains with an empty string is true for
        // every string.
        List<string> newMoments = new List<string>(m_moments.FindAll((string o) =>
        {
            return ((!string.IsNullOrEmpty(SabuMoment) && o.Contains(SabuMoment)) ||
                    (!string.IsNullOrEmpty(ScaredyCatMoment) && o.Contains(ScaredyCatMoment)));
        }));

        m_QuestInventory = new List<SaveDataInventoryItem>();
        m_moments = newMoments;
    }

// Private

    private static void InitializeObject()
    {
        // DontDestroyOnLoad keeps the object across scene loads. Awake runs during AddComponent,
        // so PostSave is hooked before Init loads anything.
        GameObject saveManagerGo = new GameObject("PersistentData");
        GameObject.DontDestroyOnLoad(saveManagerGo);
        m_instance = saveManagerGo.AddComponent<PersistentData>();
        m_instance.Init();
    }

    /// <summary>
    /// Replaces every slot container and per-character property with fresh, empty instances.
    /// References to the old ones held elsewhere no longer receive loads.
    /// </summary>
    private void InitRefTypesPlayerSpecificProperties()
    {
        m_EventSystemDataValues = new List<EventSystemDataValue>();
        m_SeenItems = new List<SaveDataInventoryItem>();
        m_QuestInventory = new List<SaveDataInventoryItem>();
        RecruitUnlocks = new List<SaveDataRecruitUnlock>();
        m_SeenScenes = new List<string>();

        Stamina = new CharacterSpecificProperty<int>(saveKeySlotStamina);
        Special = new CharacterSpecificProperty<int>(saveKeySlotSpecial);
        Level = new CharacterSpecificProperty<int>(saveKeySlotLevel);
        AddedStamina = new CharacterSpecificProperty<int>(saveKeySlotAddedStamina);
        AddedSpecial = new CharacterSpecificProperty<int>(saveKeySlotAddedSpecial);
        AddedAgility = new CharacterSpecificProperty<int>(saveKeySlotAddedAgility);
        AddedWeapons = new CharacterSpecificProperty<int>(saveKeySlotAddedWeapons);
        AddedAttack = new CharacterSpecificProperty<int>(saveKeySlotAddedAttack);
        AddedLuck = new CharacterSpecificProperty<int>(saveKeySlotAddedLuck);
        Experience = new CharacterSpecificProperty<int>(saveKeySlotExperience);
        TotalExperience = new CharacterSpecificProperty<int>(saveKeySlotTotalExperience);
        Money = new CharacterSpecificProperty<float>(saveKeySlotMoney);
        AcquiredMoves = new CharacterSpecificProperty<List<string>>(saveKeySlotAcquiredMoves);
        Recruit_Type = new CharacterSpecificProperty<int>(saveKeySlotRecruitType);
        Recruit_Health = new CharacterSpecificProperty<int>(saveKeySlotRecruitHealth);
        Recruit_LastCompletedAct = new CharacterSpecificProperty<int>(saveKeySlotRecruitLastCompletedAct);

        PlayerInventory = new CharacterSpecificProperty<List<SaveDataInventoryItem>>(saveKeySlotPlayerInventory);
        PlayerConsumedItems = new CharacterSpecificProperty<List<SaveDataInventoryItem>>(saveKeySlotPlayerConsumedItems);

        EquippedItems = new CharacterSpecificProperty<List<string>>(saveKeySlotEquippedItems);

        PlayerRecruit = new CharacterSpecificProperty<PlayerRecruit.data>(saveKeySlotRecruitData);

        SuccessfulParries = new CharacterSpecificProperty<int>(saveKeySlotSuccessfulParries);
    }

    /// <summary>
    /// Skips when a delete is pending. Most keys go through GetSlotSpecificKey, so before a slot is
    /// chosen they read "Slot_-1_" keys, while the three language keys are read bare. Missing keys
    /// return the defaults given, such as 1.0 for volumes and true for subtitles.
    /// </summary>
    private void LoadGlobals()
    {
        if (m_IsSaveDeleted)return;

        m_PercentComplete = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalPercentComplete),
            new List<string>(),
            m_saveFileName);
        m_MusicVolume = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalMusicVolume), 1.0f, m_saveFileName);
        m_SoundVolume = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalSoundVolume), 1.0f, m_saveFileName);
        m_VoiceVolume = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalVoiceVolume), 1.0f, m_saveFileName);
        m_TextSpeed = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalTextSpeed), UI_SettingsTextSpeed.TextSpeedValues.Medium, m_saveFileName);
        m_Difficulty = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalDifficulty), GameDifficulties.Normal, m_saveFileName);
        m_FriendlyFire = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalFriendlyFire), false, m_saveFileName);
        m_ShowSubtitles = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalShowSubtitles), true, m_saveFileName);
        m_ControllerRumble = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalControllerRumble), true, m_saveFileName);
        m_UseInGameLanguage = SaveManager_Main.LoadOrGetDefaultObject(saveKeyGlobalUseInGameLanguage, false, m_saveFileName);
        m_VOLanguage = SaveManager_Main.LoadOrGetDefaultObject(saveKeyGlobalVoiceOverLanguage, LocalizationLanguages.English, m_saveFileName);
        m_SubtitleLanguage = SaveManager_Main.LoadOrGetDefaultObject(saveKeyGlobalSubtitleLanguage, LocalizationLanguages.English, m_saveFileName);
    }

    /// <summary>
    /// Reads the same settings again under the chosen slot's prefix, then the slot state, then the
    /// per-character arrays. Each falls back to its given default when the key is absent.
    /// </summary>
    private void LoadSlotSpecificValues()
    {
        if (m_IsSaveDeleted || m_CurrentFileSlot == -1)return;

        m_PercentComplete = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalPercentComplete),
            new List<string>(),
            m_saveFileName);
        m_MusicVolume = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalMusicVolume), 1.0f, m_saveFileName);
        m_SoundVolume = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalSoundVolume), 1.0f, m_saveFileName);
        m_VoiceVolume = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalVoiceVolume), 1.0f, m_saveFileName);
        m_TextSpeed = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalTextSpeed), UI_SettingsTextSpeed.TextSpeedValues.Medium, m_saveFileName);
        m_Difficulty = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalDifficulty), GameDifficulties.Normal, m_saveFileName);
        m_FriendlyFire = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalFriendlyFire), false, m_saveFileName);
        m_ShowSubtitles = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalShowSubtitles), true, m_saveFileName);
        m_ControllerRumble = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeyGlobalControllerRumble), true, m_saveFileName);
        m_SaveScene = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotSaveScene), string.Empty, m_saveFileName);
        m_SaveDoor = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotSaveDoor), string.Empty, m_saveFileName);
        // Each list load replaces the field with a new list, so references taken before the load
        // no longer match this object's data.
        m_EventSystemDataValues = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotFinishedEvents), new List<EventSystemDataValue>(), m_saveFileName);
        m_SeenItems = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotSeenItems), new List<SaveDataInventoryItem>(), m_saveFileName);
        m_QuestInventory = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotQuestInventory), new List<SaveDataInventoryItem>(), m_saveFileName);
        m_moments = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotMoments), new List<string>(), m_saveFileName);
        m_UnlockedBusStops = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotUnlockedBusStop), new List<string>(), m_saveFileName);
        m_SeenScenes = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotSeenScenes), new List<string>(), m_saveFileName);

        // Each property loads its whole array under "Slot_{slot}_{key}". A missing key leaves the
        // fresh array from InitRefTypesPlayerSpecificProperties.
        Stamina.LoadValue(m_CurrentFileSlot, m_saveFileName);
        Special.LoadValue(m_CurrentFileSlot, m_saveFileName);
        Level.LoadValue(m_CurrentFileSlot, m_saveFileName);
        AddedStamina.LoadValue(m_CurrentFileSlot, m_saveFileName);
        AddedSpecial.LoadValue(m_CurrentFileSlot, m_saveFileName);
        AddedAgility.LoadValue(m_CurrentFileSlot, m_saveFileName);
        AddedWeapons.LoadValue(m_CurrentFileSlot, m_saveFileName);
        AddedAttack.LoadValue(m_CurrentFileSlot, m_saveFileName);
        AddedLuck.LoadValue(m_CurrentFileSlot, m_saveFileName);
        Experience.LoadValue(m_CurrentFileSlot, m_saveFileName);
        TotalExperience.LoadValue(m_CurrentFileSlot, m_saveFileName);
        Money.LoadValue(m_CurrentFileSlot, m_saveFileName);
        AcquiredMoves.LoadValue(m_CurrentFileSlot, m_saveFileName);
        PlayerInventory.LoadValue(m_CurrentFileSlot, m_saveFileName);
        PlayerConsumedItems.LoadValue(m_CurrentFileSlot, m_saveFileName);
        EquippedItems.LoadValue(m_CurrentFileSlot, m_saveFileName);
        PlayerRecruit.LoadValue(m_CurrentFileSlot, m_saveFileName);
        RecruitUnlocks = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotRecruitUnlocks), new List<SaveDataRecruitUnlock>(), m_saveFileName);
        IsNewGamePlus = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotNewGamePlus), false, m_saveFileName);
        ShowNewGameOptions = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotShowNewGameOptions), false, m_saveFileName);
        PlayedTimeInSeconds = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotTimePlayed), 0U, m_saveFileName);
        BaddiesBeaten = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotBaddiesBeaten), 0U, m_saveFileName);
        BucksSpent = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotBucksSpent), 0.0f, m_saveFileName);
        BossesClobbered = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotBossesClobbered), 0U, m_saveFileName);
        SpeedruniestCompletion = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotSpeedruniestCompletion), 360000U, m_saveFileName);
        TimePlayedThisRun = SaveManager_Main.LoadOrGetDefaultObject(GetSlotSpecificKey(saveKeySlotTimePlayedThisRun), 0U, m_saveFileName);
        // The type argument is written out because the default is null.
        Achievements = SaveManager_Main.LoadOrGetDefaultObject<AchievementTracker.Achievement[]>(GetSlotSpecificKey(saveKeySlotAchievements), null, m_saveFileName);
    }

    /// <summary>
    /// Writes percent complete under the slot-prefixed key, and the three language settings under
    /// bare keys shared by all slots. Volume and the other settings are written by
    /// SaveSlotSpecificValues.
    /// </summary>
    private void SaveGlobals()
    {
        if (m_IsSaveDeleted)return;

        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeyGlobalPercentComplete), m_PercentComplete, m_saveFileName);
        SaveManager_Main.SaveObject(saveKeyGlobalVoiceOverLanguage, m_VOLanguage, m_saveFileName);
        SaveManager_Main.SaveObject(saveKeyGlobalSubtitleLanguage, m_SubtitleLanguage, m_saveFileName);
        SaveManager_Main.SaveObject(saveKeyGlobalUseInGameLanguage, m_UseInGameLanguage, m_saveFileName);
    }

    /// <summary>
    /// Setting values come from GlobalSettings.instance rather than from this class's volume, text
    /// speed, difficulty and toggle fields, so GlobalSettings must exist whenever a save runs.
    /// </summary>
    private void SaveSlotSpecificValues()
    {
        if (m_IsSaveDeleted || m_CurrentFileSlot == -1)return;

        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeyGlobalMusicVolume), GlobalSettings.instance.Volumes.Music, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeyGlobalSoundVolume), GlobalSettings.instance.Volumes.Sfx, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeyGlobalVoiceVolume), GlobalSettings.instance.Volumes.Vo, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeyGlobalTextSpeed), GlobalSettings.instance.TextSpeed, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeyGlobalDifficulty), GlobalSettings.instance.GameDifficulty, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeyGlobalFriendlyFire), GlobalSettings.instance.FriendlyFire, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeyGlobalShowSubtitles), GlobalSettings.instance.ShowSubtitles, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeyGlobalControllerRumble), GlobalSettings.instance.RumbleOn, m_saveFileName);

        // Slot state and per-character arrays use the same keys as LoadSlotSpecificValues, in the
        // same order.
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotSaveScene), m_SaveScene, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotSaveDoor), m_SaveDoor, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotFinishedEvents), m_EventSystemDataValues, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotSeenItems), m_SeenItems, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotQuestInventory), m_QuestInventory, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotMoments), m_moments, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotUnlockedBusStop), m_UnlockedBusStops, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotSeenScenes), m_SeenScenes, m_saveFileName);

        Stamina.SaveValue(m_CurrentFileSlot, m_saveFileName);
        Special.SaveValue(m_CurrentFileSlot, m_saveFileName);
        Level.SaveValue(m_CurrentFileSlot, m_saveFileName);
        AddedStamina.SaveValue(m_CurrentFileSlot, m_saveFileName);
        AddedSpecial.SaveValue(m_CurrentFileSlot, m_saveFileName);
        AddedAgility.SaveValue(m_CurrentFileSlot, m_saveFileName);
        AddedWeapons.SaveValue(m_CurrentFileSlot, m_saveFileName);
        AddedAttack.SaveValue(m_CurrentFileSlot, m_saveFileName);
        AddedLuck.SaveValue(m_CurrentFileSlot, m_saveFileName);
        Experience.SaveValue(m_CurrentFileSlot, m_saveFileName);
        TotalExperience.SaveValue(m_CurrentFileSlot, m_saveFileName);
        Money.SaveValue(m_CurrentFileSlot, m_saveFileName);
        AcquiredMoves.SaveValue(m_CurrentFileSlot, m_saveFileName);
        PlayerInventory.SaveValue(m_CurrentFileSlot, m_saveFileName);
        PlayerConsumedItems.SaveValue(m_CurrentFileSlot, m_saveFileName);
        EquippedItems.SaveValue(m_CurrentFileSlot, m_saveFileName);
        PlayerRecruit.SaveValue(m_CurrentFileSlot, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotRecruitUnlocks), RecruitUnlocks, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotNewGamePlus), IsNewGamePlus, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotShowNewGameOptions), ShowNewGameOptions, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotTimePlayed), PlayedTimeInSeconds, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotBaddiesBeaten), BaddiesBeaten, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotBucksSpent), BucksSpent, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotBossesClobbered), BossesClobbered, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotSpeedruniestCompletion), SpeedruniestCompletion, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotTimePlayedThisRun), TimePlayedThisRun, m_saveFileName);
        SaveManager_Main.SaveObject(GetSlotSpecificKey(saveKeySlotAchievements), Achievements, m_saveFileName);
    }

    /// <summary>
    /// Uses whatever slot is current at call time; with slot -1 the key begins "Slot_-1_".
    /// </summary>
    string GetSlotSpecificKey(string saveKey)
    {
        return string.Format(kSlotFormattedString, m_CurrentFileSlot, saveKey);
    }

// Monobehaviours & Events

    void Awake()
    {
        // Subscribed here and removed in OnDestroy, so a destroyed instance stops receiving
        // PostSave.
        SaveManager_Main.PostSave += OnPostSave;
    }

    void Update()
    {

    }

    void OnDestroy()
    {
        SaveManager_Main.PostSave -= OnPostSave;
    }

    /// <summary>
    /// SaveAll runs pre-save listeners and schedules a delayed write that may not get to run once
    /// the application quits. CancelInvoke drops that write, and WriteOperation runs at once so the
    /// file is written before the app closes.
    /// </summary>
    void OnApplicationQuit()
    {
        SaveAll();
        CancelInvoke("WriteOperation");
        WriteOperation();
    }

    void OnApplicationPause()
    {

    }
}
