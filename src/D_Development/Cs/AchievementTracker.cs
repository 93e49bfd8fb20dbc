/*
 * Keeps one completion fraction per achievement, indexed by the AchievementList enum value, and
 * forwards changes to Unity's Social API and to Steam. SetAchievementPercentComplete is the main
 * entry point. It reports to the Social platform when _authenticated is set, stores the value
 * locally, unlocks the Steam achievement once the value reaches 1, and then recomputes
 * RiverCityHero as the share of the other finished entries. AllAchievements must hold one entry
 * per enum value, filled by PreloadAchievements or the inspector, before any getter or setter
 * runs, because every lookup indexes the array by the cast enum. The instance registers itself in
 * OnEnable and survives scene loads, and IDebuggable reflection can trigger a progress dump or a
 * full reset through property setters.
 */
using Steamworks;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using IAchievement = UnityEngine.SocialPlatforms.IAchievement;

public class AchievementTracker : MonoBehaviour, IAssetable, IDebuggable
{
    #region MEMBERS

    /// <summary>
    /// Per-achievement record whose PercentComplete is used as a 0 to 1 fraction.
    /// SetAchievementPercentComplete treats a value of 1 or more as complete.
    /// </summary>
    [Serializable]
    public class Achievement
    {
        /// <summary>
        /// Holds the enum name written by SetDebugElement; it is serialized so it shows with the
        /// entry in the inspector.
        /// </summary>
        [SerializeField]
        string DebugElementMakeItPrettyString;

        public AchievementList AchievementNameEnglish;

        public string AchievementNameKey;

        public float PercentComplete;

        public void SetDebugElement(string _string)
        {
            DebugElementMakeItPrettyString = _string;
        }
    }

    /// <summary>
    /// Assigned in OnEnable, so the most recently enabled tracker wins.
    /// </summary>
    public static AchievementTracker Instance;
    /// <summary>
    /// Indexed by (int)AchievementList; PreloadAchievements sizes it to AchievementList.Count,
    /// which leaves one trailing slot for the Count marker itself.
    /// </summary>
    public AchievementTracker.Achievement[] AllAchievements;
    private bool _resetAchievements = false;

    /// <summary>
    /// Debug hook for the reflection-based SetPropertyValue. Assigning any value, true or false,
    /// writes the progress report, while the getter always returns true.
    /// </summary>
    public bool PrintAchievementProgresses
    {
        get
        {
            return true;
        }

        set
        {
            DebugAchievementProgress();
            var val = value;
        }
    }

    /// <summary>
    /// Any assignment, including false, stores the flag and runs Reset. That wipes local progress
    /// and, when Steam is initialized, all Steam stats and achievements.
    /// </summary>
    public bool ResetAchievements
    {
        get
        {
            return _resetAchievements;
        }

        set
        {
            _resetAchievements = value;
            Reset();
        }
    }
    #endregion

    #region DEBUG
   
    /// <summary>
    /// Builds a report of every entry except the trailing Count slot, split by whether
    /// PercentComplete is exactly 1.0f, then appends it to _achievementProgressTextFile and logs
    /// it. For example, with one entry at 0.5 and the rest at 1, it lists that one as incomplete
    /// and ends with All Complete: False.
    /// </summary>
    [NaughtyAttributes.Button]
    void DebugAchievementProgress()
    {
        bool fullCompletion = true;

        List<string> completedAchievements = new List<string>();
        List<string> uncompletedAchievements = new List<string>();
        var debugString = "~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~";
        debugString += "\r\nAchievement Progresses!! \r\n\r\n";

        // Stops before index Count - 1, so the Count placeholder slot is not reported.
        for (int i = 0; i < (int) AchievementList.Count - 1; ++i)
        {
            if (AllAchievements[i].PercentComplete != 1.0f)
            {
                uncompletedAchievements.Add("\r\n" + ((AchievementList)i).ToString() + ": " + AllAchievements[i].PercentComplete);
                fullCompletion = false;
            }
            else
            {
                completedAchievements.Add("\r\n" + ((AchievementList)i).ToString() + ": " + AllAchievements[i].PercentComplete);
            }
        }

        if (uncompletedAchievements.Count > 0)
        {
            debugString += "~ Incomplete Achievements ~";
            debugString += "\r\nIncomplete Count: " + uncompletedAchievements.Count; 
        }

        for (int i = 0; i < uncompletedAchievements.Count; i++)
        {
            debugString += uncompletedAchievements[i];
        }

        debugString += "\r\n";

        if (completedAchievements.Count > 0)
        {
            debugString += "\r\n~ Complete Achievements ~";
            debugString += "\r\nComplete Count: " + completedAchievements.Count;
        }

        for (int i = 0; i < completedAchievements.Count; i++)
        {
            debugString += completedAchievements[i];
        }

        debugString += "\r\n\r\nAll Complete: " + fullCompletion + "\r\n";

        // The true argument opens the file in append mode, so each run adds a report below earlier
        // ones. A null or empty path makes the constructor throw.
        System.IO.StreamWriter file = new System.IO.StreamWriter(_achievementProgressTextFile,
             true);

        file.Write(debugString);
        file.Close();
        Debug.Log(debugString);
    }
    public string _achievementProgressTextFile;

    /// <summary>
    /// Sets slot 0 locally to 0.75, reports RiverCityHero at 0.75 to the Social API, and prints
    /// whether the platform accepted it.
    /// </summary>
    [NaughtyAttributes.Button("Attempt Report Slot 0")]
    void DebugAttemptReportSlot0()
    {
        AllAchievements[0].PercentComplete = 0.75f;
        IAchievement achievement = Social.CreateAchievement();
        achievement.id = AchievementList.RiverCityHero.ToString();
        achievement.percentCompleted = 0.75;
        achievement.ReportProgress((bool result) =>
        {
            if (result)
                print("Successful Report!");
            else
                print("Failed Report!");
        });
    }

    [NaughtyAttributes.Button("Attempt Load Slot 0")]
    void DebugAttemptLoadSlot0()
    {
       Social.LoadAchievements(DebugAchievementsLoaded);
    }

    /// <summary>
    /// Copies only the first loaded entry into slot 0, so the platform must return at least one
    /// achievement.
    /// </summary>
    void DebugAchievementsLoaded(IAchievement[] _loadedAchievements)
    {
        AllAchievements[0].PercentComplete = (float) _loadedAchievements[0].percentCompleted;
    }
    #endregion

    #region MAIN FUNCTIONS
   /// <summary>
   /// Replaces AllAchievements with AchievementList.Count fresh entries at 0, each labelled with
   /// its enum name; for example, index 5 becomes MasterofUnlocking.
   /// </summary>
   [NaughtyAttributes.Button("Preload Achievements")]
    public void PreloadAchievements()
    {
        AllAchievements = new Achievement[(int)AchievementList.Count];

        for (int i = 0; i < AllAchievements.Length; i++)
        {
            AllAchievements[i] = new Achievement();
            AllAchievements[i].SetDebugElement(((AchievementList)i).ToString());

            AllAchievements[i].AchievementNameEnglish = (AchievementList)i;
            AllAchievements[i].PercentComplete = 0;
        }
    }

    /// <summary>
    /// Values start at 0 and run in order, so each member's value is its index in AllAchievements.
    /// Count is a size marker rather than an achievement, so new members go before it.
    /// </summary>
    public enum AchievementList
    {
        RiverCityHero = 0,
        Yourlessonsareboring,
        KilledbyMath,
        Shopuntiltheydrop,
        Bonafidebargain,
        MasterofUnlocking,
        AnExplosiveEntrance,
        FullService,
        RiverCityRansom,
        WeaponsHandler,
        Carpediem,
        Youreout,
        Backatme,
        BestFriendsForLife,
        FriendlyBeatdown,
        PerfectParry,
        Stylish,
        PowerUp,
        HelpanOldPal,
        SmashedStatues,
        ARealWorkout,
        DefeatingtheDarkArts,
        FashionableBeatdown,
        AByeBye,
        SoMetal,
        LikeFatherLikeDaughter,
        OMGSeriously,
        Renegade,
        Dontmesswithus,
        TAKETHEWORLDON,
        PowerofLove,
        ANewChallenger,
        Completionist,
        Count,
    }

    /// <summary>
    /// Reads by enum index, so AllAchievements must already hold at least (int)_id + 1 entries.
    /// </summary>
    public float GetAchievementPercentComplete(AchievementList _id)
    {
        return AllAchievements[(int)_id].PercentComplete;
    }

    /// <summary>
    /// Order matters here. The Social check reads the stored value before it is overwritten, so an
    /// entry already at 1 is not reported again, and the local store happens before the
    /// RiverCityHero recount so the new value is included.
    /// </summary>
    public void SetAchievementPercentComplete(AchievementList _id, float _percentComplete)
    {
        if (_authenticated)
        {
            if(AllAchievements[(int)_id].PercentComplete < 1.0f)
            {
                IAchievement achievement = Social.CreateAchievement();
                achievement.id = _id.ToString();
                achievement.percentCompleted = _percentComplete;
                achievement.ReportProgress((bool result) =>
                {
                    if (result)
                        print("Successful Report!");
                    else
                        print("Failed Report!");
                });
            }
           
        }

        AllAchievements[(int)_id].PercentComplete = _percentComplete;

        // Steam only gets completion, not partial progress. GetAchievement reads whether the
        // achievement is already unlocked, and it is set once _percentComplete reaches 1 if still
        // locked.
        if (SteamManager.Initialized)
        {

            bool b = false;
            SteamUserStats.GetAchievement(_id.ToString(), out b);
            if (_percentComplete >= 1.0f && b == false)
            {
                SteamUserStats.IndicateAchievementProgress(_id.ToString(), 1, 1);
                SteamUserStats.SetAchievement(_id.ToString());
            }
        }
       

        // Get the RCH to have a percentage of progress!
        if (_id != AchievementList.RiverCityHero)
        {
            bool isCompleted = true;
            int count = 0;
            // Counts finished entries from index 1 to the end, skipping RiverCityHero at 0. With
            // the 33-entry array from PreloadAchievements, that covers indices 1 to 32 and the
            // divisor below is 32, so 16 finished entries give 0.5.
            for (int i = 1; i < AllAchievements.Length; i++)
            {
                if (AllAchievements[i].PercentComplete < 1.0f)
                {
                    isCompleted = false;
                    continue;
                }
                count++;
            }

            float rchPerc = (float) count / (AllAchievements.Length - (float) 1);
            // The recursive call passes RiverCityHero, which skips this block, so the recursion
            // goes only one level deep.
            SetAchievementPercentComplete(AchievementList.RiverCityHero, rchPerc);
        }
    }

    /// <summary>
    /// Reloading from the Social platform when _authenticated is set needs AllAchievements to be
    /// filled already.
    /// </summary>
    void OnEnable()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);

        if (_authenticated)
        {
            Social.LoadAchievements(AchievementsLoaded);
        }
    }
    
    /// <summary>
    /// Copies by position, so the platform's list must be in AchievementList order and no longer
    /// than AllAchievements.
    /// </summary>
    private void AchievementsLoaded(IAchievement[] _loadedAchievements)
    {
        for (int i = 0; i < _loadedAchievements.Length; i++)
        {
            AllAchievements[i].PercentComplete = (float)_loadedAchievements[i].percentCompleted;
        }
    }

    /// <summary>
    /// ResetAllStats(true) also clears Steam achievements. The local loop zeroes every entry except
    /// the trailing Count slot.
    /// </summary>
    private void Reset()
    {
        if(SteamManager.Initialized)
        {
            SteamUserStats.ResetAllStats(true);
        }
        for (int i = 0; i < ((int)AchievementList.Count - 1); i++)
        {
            AllAchievements[i].PercentComplete = 0;
        }
    }
    #endregion

    #region INTERFACE FUNCTIONS

    public string DebugDataKey
    {
        get
        {
            return _debugDataKey;
        }
    }

    public string[] DebugHashKeys
    {
        get
        {
            return _debugHashKeys;
        }
    }

    public string[] DebugProperties
    {
        get
        {
            return _debugProperties;
        }
    }

    [NaughtyAttributes.BoxGroup("IDebuggable")]
    [SerializeField]
    private string _debugDataKey;

    [NaughtyAttributes.BoxGroup("IDebuggable")]
    [SerializeField]
    private string[] _debugHashKeys;

    [NaughtyAttributes.BoxGroup("IDebuggable")]
    [SerializeField]
    private string[] _debugProperties;

    /// <summary>
    /// With _nestedName, reads that property on this tracker and then _name on the result; without
    /// it, reads _name directly. An unknown name makes GetProperty return null, so the GetValue
    /// call throws.
    /// </summary>
    public object GetPropertyValue(string _name, string _nestedName = null)
    {
        if (!string.IsNullOrEmpty(_nestedName))
        {
            var member = this.GetType().GetProperty(_nestedName).GetValue(this, null);
            var otherMember = member.GetType().GetProperty(_name).GetValue(member, null);
            return otherMember;
        }
        else
        {
            return this.GetType().GetProperty(_name).GetValue(this, null);
        }
    }

    /// <summary>
    /// Int and float values are converted to float before assignment, and anything else is passed
    /// unchanged, so it must match the property's type.
    /// </summary>
    public void SetPropertyValue(string _name, object _value)
    {
        if (_value is int || _value is float)
        {
            // Setting a lot of floats from integers
            this.GetType().GetProperty(_name).SetValue(this, Convert.ToSingle(_value), null);
        }
        else
        {
            this.GetType().GetProperty(_name).SetValue(this, _value, null);
        }
    }

    /// <summary>
    /// Runs only if the table contains _debugDataKey. Each _debugProperties[i] is set from the
    /// entry under _debugHashKeys[i], so both arrays must line up by index, and setting
    /// PrintAchievementProgresses or ResetAchievements here triggers their side effects.
    /// </summary>
    public void UpdatePropertyValues(Hashtable _data) // loads the data
    {
        if (_data != null && _data.ContainsKey(_debugDataKey))
        {
            for (int i = 0; i < _debugProperties.Length; ++i)
            {
                SetPropertyValue(_debugProperties[i], _data[_debugHashKeys[i]]);
            }
        }
    }
    #endregion

    #region STEAM STUFF
    /// <summary>
    /// Gates Social reporting in SetAchievementPercentComplete and the load in OnEnable; it starts
    /// false.
    /// </summary>
    bool _authenticated = false;

    static void PrintSteamID(bool result)
    {
        if (result)
        {
        }
    }
    #endregion
}
