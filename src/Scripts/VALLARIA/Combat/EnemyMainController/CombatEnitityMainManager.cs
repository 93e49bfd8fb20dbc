/*
 * Keeps a per-scene registry of combat entities by team, plus a flat list of all of them, and uses
 * it to assign enemy targets and spawn enemies. Entities join through AddReference and leave
 * through RemoveReference, and a team switch removes and then re-adds. A coroutine started in
 * OnEnable, and the scene transitioner's fade start, run SetAndGoAllEnemyAI. That pass first gives
 * each enemy its closest player and sorts each player's targeted-by list by distance, then changes
 * enemy states. Update times a chasing attack, and FixedUpdate separates one entity per step along
 * z. Spawn methods place a weighted-random or factory enemy at a door or beside the camera and
 * start its entry state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VALLARIA;
using System;
using UnityEngine.Events;
using UnityEngine.AI;
using NaughtyAttributes;
using DG.Tweening;

namespace VALLARIA
{
    public class CombatEnitityMainManager : MonoBehaviour
    {
        /// <summary>
        /// A concrete, serializable subclass of the generic UnityEvent, so OnSpawn callbacks that
        /// take the spawned CombatEntity can be serialized and wired up in the Inspector.
        /// </summary>
        [System.Serializable]
        public class UnityEvent_CombatEntity : UnityEvent<CombatEntity>
        { }

        /// <summary>
        /// Settings for spawning just past a side edge of the view. SpawnOffScreen puts x at the
        /// camera x plus or minus fOffsetOfCamera and picks z at random between fRangeZ_Min and
        /// fRangeZ_Max, unless an override transform is given.
        /// </summary>
        [System.Serializable]
        public class SpawningSetup_SideOfCamera
        {
            public SpawnData[] mAllSpawnData;
            public float fOffsetOfCamera = 9.0f;
            public float fRangeZ_Max = -0.5f;
            public float fRangeZ_Min = -4.0f;
            public UnityEvent_CombatEntity OnSpawn;
        }
        /// <summary>
        /// Settings for one fixed door location. The spawn is placed at mSpawningLocation,
        /// mHowLongForEnemyToWaitBeforeMoving is copied into the enemy's WaitBeforeMovingStart, and
        /// mHowToEnter sets both facing and _HowToMoveAtSpawn.
        /// </summary>
        [System.Serializable]
        public class SpawningSetup
        {
            public Transform mSpawningLocation;
            public float mHowLongForEnemyToWaitBeforeMoving = 0.0f;
            public float mHowLongToWaitBeforeTurningOnCollision = 0.0f;
            public SpawnData[] mAllSpawnData;
            public HowToEnter mHowToEnter;
            public UnityEvent_CombatEntity OnSpawn;
        }
        /// <summary>
        /// One candidate prefab and its relative weight. GetRandomPrefabIndex picks entries in
        /// proportion to mWeightToRandomSpawn, so weights 1 and 3 give roughly 25% and 75%.
        /// </summary>
        [System.Serializable]
        public class SpawnData
        {
            public GameObject mPrefabToSpawn;
            public float mWeightToRandomSpawn = 1.0f;
        }

        /// <summary>
        /// Entry direction for door spawns. MoveLeft and MoveRight set the facing directly, while
        /// MoveDown and MoveUp face the enemy toward the target it was just given.
        /// </summary>
        public enum HowToEnter
        {
            MoveDown = 0,
            MoveLeft = 1,
            MoveRight = 2,
            MoveUp = 3,
        }

        /// <summary>
        /// Appended to every spawned object's name and then incremented, so the first spawn gets
        /// suffix 0 and the next gets 1. It is shared by all spawn methods and never reset here.
        /// </summary>
        private int mSpawnCount = 0;

        /// <summary>
        /// Looked up in Start. When present, the offscreen spawn paths take their position from its
        /// GetRunInLocation instead of computing one from the camera.
        /// </summary>
        private RunInSpawnLocation mRunInLocation = null;

        public enum EnemyClassType
        {
            Nothing = 0,
            MaleThug = 1,
            Cheerleader = 2,
            Tigerman = 3,
            SchoolBoy = 4,
            SchoolGirl = 5,
            Cyborg = 6,
            YakuzaMale = 7,
            BadCop = 8,
            YakuzaF = 9,
            ZombieSchoolBoy = 10,
            Trash = 11,
            Waver = 12,
            Linda = 13,

            MAX = 14,
        }
        /// <summary>
        /// Indexed by EnemyClassType value. GetClassTypeByString casts the matching index back to
        /// the enum, so entries must stay in the same order as the enum members.
        /// </summary>
        private static string[] _StringClassName = new string[] {
        string.Empty,//Nothing,
        "Thug",//MaleThug,
        "CheerLeader",//Cheerleader,
        "Tigerman",//Tigerman,
        "Schoolboy",//SchoolBoy,
        "SchoolGirl",//SchoolGirl,
        "Cyborg",//Cyborg,
        "YakuzaMale",//YakuzaMale,
        "BadCop",//BadCop,
        "YakuzaF",//YakuzaF
        "ZombieSchoolBoy",//ZombieSchoolBoy,
        "Trash",//Trash,
        "Waver",//Waver,
        "Linda",//Linda,
        "MAX",//MAX,
    };
        /// <summary>
        /// The input is lower-cased and stripped of spaces before any comparison. Any text
        /// containing both "yakuza" and "female" becomes YakuzaF before the table is searched; for
        /// example "Yakuza Female" gives YakuzaF, while "YakuzaMale" lacks "female" and matches the
        /// table entry at index 7. "School Girl" becomes "schoolgirl" and matches index 5. Text
        /// with no match logs an error and returns Nothing. A null input throws on ToLower.
        /// </summary>
        public static EnemyClassType GetClassTypeByString(string inString)
        {
            inString = inString.ToLower();
            inString = inString.Replace(" ", string.Empty);
            if (inString.Contains("yakuza") && inString.Contains("female"))
            {
                return EnemyClassType.YakuzaF;
            }
            for (int i = 0; i < _StringClassName.Length; i++)
            {
                if (inString.Equals(_StringClassName[i].ToLower()))
                {
                    return (EnemyClassType)i;
                }
            }
            Debug.LogErrorFormat("Cannot find EnemyClassType for {0}", inString);
            return EnemyClassType.Nothing;
        }

        /// <summary>
        /// Found by FindObjectOfType in Awake. LastEnemyInScene reads its spawn count, and a
        /// missing controller is treated as having nothing left to spawn.
        /// </summary>
        [HideInInspector]
        public EnemySpawnController mEnemySpawnController;

        /// <summary>
        /// Cached by GetInstance and cleared in OnDestroy, so after a scene change the next call
        /// searches the new scene.
        /// </summary>
        private static CombatEnitityMainManager Instance = null;
        /// <summary>
        /// One list per TeamType. Lists are created lazily by AddNewTeamTypeReference and never
        /// removed, so an emptied team keeps an empty list. Awake creates the Enemy and Player
        /// lists up front.
        /// </summary>
        Dictionary<TeamType, List<CombatEntity>> DictionaryOfTeamAndCombatEnitity = new Dictionary<TeamType, List<CombatEntity>>();

        /// <summary>
        /// Holds Player entities, which are also in their team list. Each entity here has
        /// OnPlayerDeathCallback subscribed to its OnDeathEvent until RemoveReference takes it out.
        /// </summary>
        List<CombatEntity> ListOfPlayers = new List<CombatEntity>();
        public System.Action<CombatEntity> OnAddedPlayer;


        /// <summary>
        /// Raised at the end of every successful AddReference. OnRemoveCombatEntity is raised on
        /// removal, except when the removal is part of a team switch.
        /// </summary>
        public System.Action<CombatEntity> OnAddedCombatEntity;
        public System.Action<CombatEntity> OnRemoveCombatEntity;

        UI_SceneTransitioner _sceneTransitioner = null;
        /// <summary>
        /// With nothing cached and CreateIfNull true, this searches the scene. If the search finds
        /// nothing, it logs an error and adds the component to a new GameObject, so the result is
        /// then never null. With CreateIfNull false, it just returns the cached value, which may be
        /// null.
        /// </summary>
        public static CombatEnitityMainManager GetInstance(bool CreateIfNull = true)
        {
            if (null == Instance && CreateIfNull)
            {
                CombatEnitityMainManager demoObj = FindObjectOfType<CombatEnitityMainManager>();
                Instance = demoObj as CombatEnitityMainManager;
                if (null == Instance)
                {
                    Debug.LogError("Cannot find CombatEnitityMainManager from the current scene. must have it at every scene");


                    GameObject newCombactEnitityMainObj = new GameObject("CombatEnitityMainManager");
                    Instance = newCombactEnitityMainObj.AddComponent<CombatEnitityMainManager>();
                }
            }
            return Instance;
        }

        /// <summary>
        /// Unsubscribing keeps the transitioner, which lives on, from calling SetAndGoAllEnemyAI on
        /// this destroyed component at its next fade.
        /// </summary>
        private void OnDestroy()
        {
            Instance = null;
            if (_sceneTransitioner != null)
            {
                _sceneTransitioner.OnFadeStart -= _sceneTransitioner_OnFadeStart;
            }
        }
        #region Team/CombatEntity Difinition
        /// <summary>
        /// Registration refuses NPCEntity instances and entities without a Team component,
        /// returning false for both. Otherwise the entity joins its team's list, which is created
        /// if missing. The team list does not check for duplicates, so registering twice lists the
        /// entity twice there. Players also join ListOfPlayers and get the death callback, and
        /// OnAddedPlayer fires before OnAddedCombatEntity. Last, the entity joins the flat list
        /// that Update_ZMoveAway walks.
        /// </summary>
        public bool AddReference(CombatEntity inCombatEnitity)
        {
            if (inCombatEnitity is NPCEntity)
            {
                Debug.Log(inCombatEnitity.name + " will not be added to CombatEnitityMainManager. this is an NPC");
                return false;
            }
            Team teamComponent = inCombatEnitity.GetComponent<Team>();
            if (teamComponent == null)
            {
                Debug.LogErrorFormat("Cannot find current Team. Will not be added\nName = {0}", inCombatEnitity.name);
                return false;
            }
            AddNewTeamTypeReference(teamComponent.TeamType);
            DictionaryOfTeamAndCombatEnitity[teamComponent.TeamType].Add(inCombatEnitity);

            if (inCombatEnitity is Player)
            {
                ListOfPlayers.Add(inCombatEnitity);
                inCombatEnitity.OnDeathEvent += OnPlayerDeathCallback;

                if (OnAddedPlayer != null)
                {
                    OnAddedPlayer(inCombatEnitity);
                }
            }

            if (OnAddedCombatEntity != null)
            {
                OnAddedCombatEntity(inCombatEnitity);
            }
            AddCombatEntityToAll(inCombatEnitity);
            return true;
        }
        /// <summary>
        /// Returns true only when it created a new empty list. An existing list for that team is
        /// left as it is.
        /// </summary>
        public bool AddNewTeamTypeReference(TeamType inTeamType)
        {
            if (!DictionaryOfTeamAndCombatEnitity.ContainsKey(inTeamType))
            {
                DictionaryOfTeamAndCombatEnitity.Add(inTeamType, new List<CombatEntity>());
                return true;
            }
            return false;
        }

        /// <summary>
        /// The entity leaves the flat z-separation list before any check, so it is gone from there
        /// even if a later check returns false. For Player2, an empty Player2 list makes the method
        /// rewrite the Team component's TeamType to Player as a side effect and search that list
        /// instead. Players are unsubscribed from death events. Both lists are then purged of null
        /// entries, which with Unity's overloaded == also catches destroyed objects.
        /// </summary>
        public bool RemoveReference(CombatEntity inCombatEnitity, bool teamSwitch = false)
        {
            RemoveCombatEntityToAll(inCombatEnitity);

            Team teamComponent = inCombatEnitity.GetComponent<Team>();
            if (teamComponent == null)
            {
                Debug.LogErrorFormat("Cannot find current Team. Will not be added\nName = {0}", inCombatEnitity.name);
                return false;
            }

            List<CombatEntity> listOfCurrentTeam = GetListOfCombatEntity(teamComponent.TeamType);
            if (IsCombatEntityListNullOrEmpty(listOfCurrentTeam))
            {
                //this might have just have happened due to switching team
                if (teamComponent.TeamType == TeamType.Player2)
                {
                    teamComponent.TeamType = TeamType.Player;
                    listOfCurrentTeam = GetListOfCombatEntity(teamComponent.TeamType);
                    if (IsCombatEntityListNullOrEmpty(listOfCurrentTeam))
                    {
                        //if still empty, we will treat this as an error
                        Debug.LogError("Cannot remove. nothing inside combat enitity");
                        return false;
                    }
                }
                else
                {
                    Debug.LogError("Cannot remove. nothing inside combat enitity");
                    return false;
                }
            }

            if (!listOfCurrentTeam.Contains(inCombatEnitity))
            {
                Debug.LogError("Cannot remove. CombatEnitity is not inside correct List");
                return false;
            }


            if (inCombatEnitity is Player)
            {
                inCombatEnitity.OnDeathEvent -= OnPlayerDeathCallback;
                ListOfPlayers.Remove(inCombatEnitity);

                ListOfPlayers.RemoveAll((item) =>
                {
                    return item == null;
                });
            }
            listOfCurrentTeam.Remove(inCombatEnitity);
            listOfCurrentTeam.RemoveAll((item) =>
            {
                return item == null;
            });

            //Check If This CombatEnitity has been set as the target of other combatEnitity. and so on..
            if (inCombatEnitity is EnemyEnitity)
            {
                EnemyEnitity _testComponent = (EnemyEnitity)inCombatEnitity;
                CombatEntity currTarget = _testComponent._target;
                if (currTarget != null)
                {
                    //it might already gotten remove from previous process already since removeing the target
                    if (currTarget.GetListOfTargetBy() != null && inCombatEnitity != null && currTarget.ContainsTargetBy(inCombatEnitity))
                    {
                        currTarget.RemoveTargetBy(inCombatEnitity);
                    }
                }

                CombatEntity nextTarget = _testComponent.mTargetNext;
                if (nextTarget != null)
                {
                    if (nextTarget.GetListOfTargetBy() != null && inCombatEnitity != null && nextTarget.ContainsTargetBy(inCombatEnitity))
                    {
                        nextTarget.RemoveTargetBy(inCombatEnitity);
                    }
                }
            }

            // teamSwitch suppresses the removal event, so listeners do not treat a team change as
            // the entity leaving combat. AddReference still raises the add events afterward.
            if (OnRemoveCombatEntity != null && teamSwitch == false)
            {
                OnRemoveCombatEntity(inCombatEnitity);
            }

            return true;
        }

        /// <summary>
        /// A switch is a remove with teamSwitch true, then a write of the new TeamType, then a full
        /// AddReference. Players therefore get OnAddedPlayer again and are re-subscribed to their
        /// death event. If the add fails, the entity ends up in no team list while already carrying
        /// the new TeamType.
        /// </summary>
        public bool SwitchTeamReference(CombatEntity inCombatEnitity, TeamType teamTypeToSwitchTo)
        {
            Team teamComponent = inCombatEnitity.GetComponent<Team>();
            if (teamComponent == null)
            {
                Debug.LogErrorFormat("Cannot find current Team. Will not be switch\nName = {0}", inCombatEnitity.name);
                return false;
            }

            if (!RemoveReference(inCombatEnitity, true))
            {
                Debug.LogErrorFormat("Cannot remove. Will not be switch\nName = {0}", inCombatEnitity.name);
                return false;
            }

            teamComponent.TeamType = teamTypeToSwitchTo;
            if (!AddReference(inCombatEnitity))
            {
                Debug.LogErrorFormat("Cannot Add. Will not be switch\nName = {0}", inCombatEnitity.name);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Switch Player 2 to Player 1 team type to turn disable friendly fire
        /// Swithc Player 1 to Player 2 team type to turn enable friendly fire
        /// </summary>
        /// <param name="bEnable"></param>
        public void SetFriendlyFire(bool bEnable)
        {
            // Both branches loop over a copy of the team list, because SwitchTeamReference removes
            // entries from the live list and would shift the indexes mid-loop.
            if (!bEnable)
            {
                // turnOffFF
                List<CombatEntity> lstPlayer2s = new List<CombatEntity>(GetListOfCombatEntity(TeamType.Player2));
                for (int i = 0; i < lstPlayer2s.Count; i++)
                {
                    SwitchTeamReference(lstPlayer2s[i], TeamType.Player);
                }
            }
            else
            {
                //turnOnFF
                List<CombatEntity> lstPlayer1s = new List<CombatEntity>(GetListOfCombatEntity(TeamType.Player));
                // Only the Player with PlayerID 1, and recruited assist enemies whose
                // _recruit_PlayerID is 1, move to Player2. Everything else stays on the Player
                // team, which leaves two teams able to hit each other.
                for (int i = 0; i < lstPlayer1s.Count; i++)
                {
                    if (lstPlayer1s[i] is Player)
                    {
                        Player currPlayer = lstPlayer1s[i] as Player;
                        if (currPlayer != null && currPlayer.PlayerID == 1)
                        {
                            SwitchTeamReference(currPlayer, TeamType.Player2);
                        }
                    }
                    else if (lstPlayer1s[i] is EnemyEnitity)
                    {
                        EnemyEnitity enemyEnitity = lstPlayer1s[i] as EnemyEnitity;
                        if (enemyEnitity != null && enemyEnitity.IsRecruitAssistEntity() && enemyEnitity._recruit_PlayerID == 1)
                        {
                            SwitchTeamReference(enemyEnitity, TeamType.Player2);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// With bAliveOnly false, this returns the live internal list, so a caller that changes it
        /// changes the registry. With true, it builds a new list that skips entities whose IsDead
        /// is set.
        /// </summary>
        public List<CombatEntity> GetListOfPlayers(bool bAliveOnly = false)
        {
            if (!bAliveOnly)
            {
                return ListOfPlayers;
            }
            List<CombatEntity> aliveList = new List<CombatEntity>();
            for (int i = 0; i < ListOfPlayers.Count; i++)
            {
                if (!ListOfPlayers[i].IsDead)
                {
                    aliveList.Add(ListOfPlayers[i]);
                }
            }
            return aliveList;
        }

        /// <summary>
        /// Sets LockInput to the opposite of bEnable. Disabling controls also makes every player
        /// unhittable, and enabling them makes players hittable again. Players without a
        /// PlayerInput component only get the hittable change.
        /// </summary>
        public void EnableControlsOnAllPlayers(bool bEnable = true)
        {
            if (ListOfPlayers == null)
                return;

            for (int i = 0; i < ListOfPlayers.Count; i++)
            {
                PlayerInput inputComponent = ListOfPlayers[i].GetComponent<PlayerInput>();
                if (inputComponent != null)
                {
                    inputComponent.LockInput = !bEnable;
                }

                if (bEnable)
                {
                    ListOfPlayers[i]._CanNotGetHit = false;
                }
                else
                {
                    ListOfPlayers[i]._CanNotGetHit = true;
                }
            }
        }

        /// <summary>
        /// Changes only _CanNotGetHit and leaves input untouched, unlike
        /// EnableControlsOnAllPlayers.
        /// </summary>
        public void EnableCanNotGetHitOnAllPlayers(bool bEnable)
        {
            if (ListOfPlayers == null)
                return;

            for (int i = 0; i < ListOfPlayers.Count; i++)
            {
                ListOfPlayers[i]._CanNotGetHit = bEnable;
            }
        }

        /// <summary>
        /// Never returns null, because a missing team is logged as a warning and given a new empty
        /// list. The returned list is the live one stored in the dictionary.
        /// </summary>
        public List<CombatEntity> GetListOfCombatEntity(TeamType inTeamType)
        {
            if (!DictionaryOfTeamAndCombatEnitity.ContainsKey(inTeamType))
            {
                Debug.LogWarning("No team found for this type. creating a new one");
                AddNewTeamTypeReference(inTeamType);
            }
            return DictionaryOfTeamAndCombatEnitity[inTeamType];
        }

        /// <summary>
        /// Counts members whose Stamina is above zero. An unknown team returns 0 without creating a
        /// list, unlike GetListOfCombatEntity.
        /// </summary>
        public int GetAlivedTeamMember(TeamType inTeamType)
        {
            int nAliveTeamMember = 0;
            if (!DictionaryOfTeamAndCombatEnitity.ContainsKey(inTeamType))
            {
                return 0;
            }
            List<CombatEntity> teamMember = GetListOfCombatEntity(inTeamType);
            for (int i = 0; i < teamMember.Count; i++)
            {
                if (teamMember[i].Stamina > 0)
                {
                    nAliveTeamMember++;
                }
            }

            return nAliveTeamMember;
        }

        /// <summary>
        /// Buffer reused by every call to GetListOfCombatEntity_Excluding, so a list returned
        /// earlier is cleared and refilled by the next call.
        /// </summary>
        List<CombatEntity> _List_Excluding = new List<CombatEntity>();
        /// <summary>
        /// Concatenates every team list except one, in dictionary enumeration order. Callers get
        /// the shared buffer, not a copy.
        /// </summary>
        public List<CombatEntity> GetListOfCombatEntity_Excluding(TeamType inTeamType_Exclude)
        {
            if (_List_Excluding == null)
                _List_Excluding = new List<CombatEntity>();

            _List_Excluding.Clear();

            foreach (var item in DictionaryOfTeamAndCombatEnitity)
            {
                if (item.Key != inTeamType_Exclude)
                    _List_Excluding.AddRange(item.Value);
            }
            return _List_Excluding;

        }

        /// <summary>
        /// A linear scan that starts from the first entry and replaces it only on a strictly
        /// smaller distance, so the earliest-listed entity wins ties. An empty team logs an error
        /// through IsCombatEntityListNullOrEmpty and returns null.
        /// </summary>
        public CombatEntity GetCombatEnitityByClosest(TeamType teamToSearchFor, Vector3 positionOfWhereItClosestTo)
        {
            List<CombatEntity> listTeamToSearchFor = GetListOfCombatEntity(teamToSearchFor);

            if (IsCombatEntityListNullOrEmpty(listTeamToSearchFor))
                return null;

            CombatEntity currClosestCombatEntity = listTeamToSearchFor[0];
            float currClosestDistance = Vector3.Distance(positionOfWhereItClosestTo, currClosestCombatEntity.transform.position);

            for (int i = 1; i < listTeamToSearchFor.Count; i++)
            {
                CombatEntity currCombatEntity = listTeamToSearchFor[i];
                float newDistance = Vector3.Distance(positionOfWhereItClosestTo, currCombatEntity.transform.position);
                if (newDistance < currClosestDistance)
                {
                    currClosestCombatEntity = currCombatEntity;
                    currClosestDistance = newDistance;
                }
            }
            return currClosestCombatEntity;
        }
        /// <summary>
        /// Only teamsToIgnore[0] is excluded; any further teams passed in are not looked at. An
        /// empty params array returns null. When bIncludeDeadEntity is false, entities whose
        /// CanDie() returns true are removed from the shared exclusion buffer before the
        /// closest-distance scan, which keeps ties in list order.
        /// </summary>
        public CombatEntity GetCombatEnitityByClosest_Excluding(Vector3 positionOfWhereItClosestTo, bool bIncludeDeadEntity, params TeamType[] teamsToIgnore)
        {
            if (teamsToIgnore.Length == 0)
                return null;

            List<CombatEntity> listTeamToSearchFor = GetListOfCombatEntity_Excluding(teamsToIgnore[0]);

            if (!bIncludeDeadEntity)
            {
                List<CombatEntity> removeList = new List<CombatEntity>();
                for (int i = 0; i < listTeamToSearchFor.Count; i++)
                {
                    var combatEntity = listTeamToSearchFor[i];
                    if (combatEntity.CanDie())
                    {
                        removeList.Add(combatEntity);
                    }
                }

                for (int i = 0; i < removeList.Count; i++)
                {
                    listTeamToSearchFor.Remove(removeList[i]);
                }
            }

            if (listTeamToSearchFor.Count <= 0)
                return null;

            CombatEntity currClosestCombatEntity = listTeamToSearchFor[0];
            float currClosestDistance = Vector3.Distance(positionOfWhereItClosestTo, currClosestCombatEntity.transform.position);

            for (int i = 1; i < listTeamToSearchFor.Count; i++)
            {
                CombatEntity currCombatEntity = listTeamToSearchFor[i];
                float newDistance = Vector3.Distance(positionOfWhereItClosestTo, currCombatEntity.transform.position);
                if (newDistance < currClosestDistance)
                {
                    currClosestCombatEntity = currCombatEntity;
                    currClosestDistance = newDistance;
                }
            }
            return currClosestCombatEntity;
        }
        /// <summary>
        /// The integer Random.Range excludes its upper bound, so the index always falls within 0 to
        /// Count minus 1. An empty or missing team returns null after an error log.
        /// </summary>
        public CombatEntity GetCombatEnitityRandom(TeamType teamToSearchFor)
        {
            List<CombatEntity> listTeamToSearchFor = GetListOfCombatEntity(teamToSearchFor);
            if (IsCombatEntityListNullOrEmpty(listTeamToSearchFor))
                return null;

            int nRandomIndex = UnityEngine.Random.Range(0, listTeamToSearchFor.Count);

            return listTeamToSearchFor[nRandomIndex];
        }


        /// <summary>
        /// Logs an error for both a null and an empty list, so every caller that meets an empty
        /// team also produces an error log.
        /// </summary>
        private bool IsCombatEntityListNullOrEmpty(List<CombatEntity> listCombatEnitity)
        {
            if (listCombatEnitity == null)
            {
                Debug.LogError("No team found for this type");
                return true;
            }
            if (listCombatEnitity.Count <= 0)
            {
                Debug.LogError("List is empty");
                return true;
            }
            return false;
        }

        public bool CanAttackCombatEntity(CombatEntity combatEnitity)
        {
            if (combatEnitity == null)
            {
                Debug.LogError("Cannot attack null combatEnitity");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Per-entity counter that starts at 0 when first seen and goes up by one per call.
        /// RemoveCurrentBeingAttackCombatEnity is its counterpart.
        /// </summary>
        public bool SetCurrentlyBeingAttackCombatEntity(CombatEntity combatEnitity)
        {
            if (combatEnitity == null)
            {
                Debug.LogError("Cannot set,  null combatEnitity");
                return false;
            }
            if (!m_dictionaryCombatEnitiyBeingAttacked.ContainsKey(combatEnitity))
            {
                m_dictionaryCombatEnitiyBeingAttacked.Add(combatEnitity, 0);
            }
            m_dictionaryCombatEnitiyBeingAttacked[combatEnitity]++;
            return true;
        }
        /// <summary>
        /// Decrements with no lower bound and never removes the key. Calling it for an entity that
        /// was never set logs an error and returns false.
        /// </summary>
        public bool RemoveCurrentBeingAttackCombatEnity(CombatEntity combatEnitity)
        {
            if (combatEnitity == null)
            {
                Debug.LogError("Cannot remove,  null combatEnitity");
                return false;
            }
            if (!m_dictionaryCombatEnitiyBeingAttacked.ContainsKey(combatEnitity))
            {
                Debug.LogError("Cannot remove, No key for this combatEnitity");
                return false;
            }
            m_dictionaryCombatEnitiyBeingAttacked[combatEnitity]--;
            return true;
        }

        /// <summary>
        /// When false, the coroutine keeps running but skips SetAndGoAllEnemyAI. The fade-start
        /// path still runs it.
        /// </summary>
        [BoxGroup("CheckForCloseToPlayer")]
        [SerializeField]
        bool mAlwaysCheckAndSetEnemiesClosesToPlayer = true;
        /// <summary>
        /// Seconds between coroutine passes. It is read again on every loop, so a change takes
        /// effect after the current wait.
        /// </summary>
        [BoxGroup("CheckForCloseToPlayer")]
        [SerializeField]
        float mCheckAndSetEnemiesClosesToPlayer_TimeCount = 1.0f;
        /// <summary>
        /// When true, SetGroupOfEnemyToAttackPlayerV2_UpdateStates also re-sends enemies whose
        /// current state is ready to attack, not only those whose CheckForReadyToChangeTarget is
        /// true.
        /// </summary>
        [BoxGroup("CheckForCloseToPlayer")]
        [SerializeField]
        bool mAlsoChangeIfReadyToAttack = false;
        private Coroutine mCorutine_CheckEnemyDistanceToPlayer = null;

        /// <summary>
        /// Optional factory. When it is set and the spawn call carries enemy data, the spawn
        /// methods use the object it returns instead of instantiating the configured prefab.
        /// </summary>
        public Data_EnemiesForFactory mSpawnFactoryData = null;

        [BoxGroup("Enemy Spawning OffScreen Left")]
        [SerializeField]
        bool mEnableSpawnOutside_Left = true;

        [BoxGroup("Enemy Spawning OffScreen Left")]
        [SerializeField]
        private GameObject[] mAllEnemiesToSpawn;

        [BoxGroup("Enemy Spawning OffScreen Left")]
        [SerializeField]
        SpawningSetup_SideOfCamera mSpawnSetup_LeftOfScreen;

        [BoxGroup("Enemy Spawning OffScreen Right")]
        [SerializeField]
        bool mEnableSpawnOutside_Right = true;
        [BoxGroup("Enemy Spawning OffScreen Right")]
        [SerializeField]
        SpawningSetup_SideOfCamera mSpawnSetup_RightOfScreen;



        [BoxGroup("Enemy Spawning Door Spawn")]
        [SerializeField]
        bool mEnableSpawnAtDoor = true;

        /// <summary>
        /// Maximum distance, in world units, from the requested position to the nearest door for a
        /// door spawn to be used. With 5.1, a door 4.0 away qualifies and one 6.0 away does not.
        /// </summary>
        [BoxGroup("Enemy Spawning Door Spawn")]
        float mLocationSpawnAtXLocation = 5.1f;
        [SerializeField]
        [BoxGroup("Enemy Spawning Door Spawn")]
        SpawningSetup[] mSpawnSetup_SetLocations = null;

        /// <summary>
        /// Seconds between chasing-attack attempts in Update_DoChasingAttack. m_CountdownToChase
        /// holds the time left and is refilled from this value.
        /// </summary>
        public float m_TimeToChase = 5.0f;
        float m_CountdownToChase = 5.0f;
        Camera mCamera;

        [SerializeField]
        GameObject mPrefab_NavMeshAgent;

        /// <summary>
        /// Cap on attackers assigned per defender in SetGroupOfEnemyToAttackPlayer. Two slots are
        /// tracked through lstAlreadyUsedDefender and lstAlreadyUsedDefender_Second.
        /// </summary>
        const int CONST_NUMBER_OF_ATTACKER_AT_ONCE = 2;
        Dictionary<CombatEntity, int> m_dictionaryCombatEnitiyBeingAttacked = new Dictionary<CombatEntity, int>();

        /// <summary>
        /// Scratch index lists for SetGroupOfEnemyToAttackPlayer, kept as fields and cleared at the
        /// end of each call. A defender index goes into the first defender list with its first
        /// attacker and into the second with its second.
        /// </summary>
        List<int> lstAlreadyUsedAttacker = new List<int>();
        List<int> lstAlreadyUsedDefender = new List<int>();
        List<int> lstAlreadyUsedDefender_Second = new List<int>();


        public struct AttackerDefenderDistance
        {
            public CombatEntity mAttacker;
            public CombatEntity mDefender;
            public float fDistance;
        }
        List<AttackerDefenderDistance> m_lstAttackerDefenderDistance = new List<AttackerDefenderDistance>();

        string szDebug = string.Empty;

        #endregion

        /// <summary>
        /// Creates the Enemy and Player lists so the lookups made by the AI passes find them. If
        /// the required assets are already loaded, the fade-start handler is hooked now; otherwise
        /// OnAllAssetsLoaded hooks it later.
        /// </summary>
        public void Awake()
        {
            mCorutine_CheckEnemyDistanceToPlayer = null;
            mEnemySpawnController = FindObjectOfType<EnemySpawnController>();

            AddNewTeamTypeReference(TeamType.Enemy);
            AddNewTeamTypeReference(TeamType.Player);

            if (!LoadRequiredAssets.HasLoaded())
            {
                LoadRequiredAssets.OnAllAssetsLoaded += OnAllAssetsLoaded;
            }
            else
            {
                _sceneTransitioner = LoadRequiredAssets.GetLoadedComponent<UI_SceneTransitioner>();
                if (_sceneTransitioner == null)
                {
                    Debug.LogError("CombatEntityMainManager. LoadRequiredAssets.HasLoaded() yet _sceneTransitioner is null");
                }
                else
                {
                    _sceneTransitioner.OnFadeStart += _sceneTransitioner_OnFadeStart;
                }

            }
        }
        private void OnAllAssetsLoaded(GameObject[] _assets)
        {
            _sceneTransitioner = LoadRequiredAssets.GetLoadedComponent<UI_SceneTransitioner>();
            _sceneTransitioner.OnFadeStart += _sceneTransitioner_OnFadeStart;
        }
        /// <summary>
        /// Runs a full target-and-state pass as soon as a fade begins, instead of waiting up to one
        /// coroutine interval.
        /// </summary>
        private void _sceneTransitioner_OnFadeStart()
        {
            SetAndGoAllEnemyAI();
        }

        /// <summary>
        /// Camera and RunInSpawnLocation are cached in Start, and the offscreen spawn methods read
        /// both.
        /// </summary>
        public void Start()
        {
            mCamera = Camera.main;
            mRunInLocation = FindObjectOfType<RunInSpawnLocation>();
        }

        public void Update()
        {
            Update_DoChasingAttack();
        }

        /// <summary>
        /// Runs in FixedUpdate because Update_ZMoveAway moves bodies with Rigidbody.MovePosition,
        /// which applies at the physics step.
        /// </summary>
        public void FixedUpdate()
        {
            Update_ZMoveAway();
        }

        /// <summary>
        /// The coroutine handle is kept so OnDisable can stop it. Each enable starts a fresh loop.
        /// </summary>
        public void OnEnable()
        {

            mCorutine_CheckEnemyDistanceToPlayer = StartCoroutine(CoAlwaysRunning_CheckEnemyDistanceToPlayers());
        }
        public void OnDisable()
        {
            if (mCorutine_CheckEnemyDistanceToPlayer != null)
            {
                StopCoroutine(mCorutine_CheckEnemyDistanceToPlayer);
                mCorutine_CheckEnemyDistanceToPlayer = null;
            }
        }

        /// <summary>
        /// Loops until stopped. The flag and the interval are both read on every pass, so either
        /// can be changed at runtime.
        /// </summary>
        IEnumerator CoAlwaysRunning_CheckEnemyDistanceToPlayers()
        {
            while (true)
            {
                if (mAlwaysCheckAndSetEnemiesClosesToPlayer)
                {
                    SetAndGoAllEnemyAI();
                }
                yield return new WaitForSeconds(mCheckAndSetEnemiesClosesToPlayer_TimeCount);
            }
        }

        /// <summary>
        /// Order matters. The V3 pass first sets each enemy's next target and re-sorts targeted-by
        /// lists, and the state pass then acts on that fresh ordering.
        /// </summary>
        void SetAndGoAllEnemyAI()
        {
            SetGroupOfEnemyToAttackPlayerV3(TeamType.Enemy, TeamType.Player);

            SetGroupOfEnemyToAttackPlayerV2_UpdateStates(TeamType.Enemy);
        }


        /// <summary>
        /// Set the other team to attack another team. This does not call to call the enemy to attack the other team
        /// </summary>
        public void SetGroupOfEnemyToAttackPlayer(TeamType teamAttacker, TeamType teamDefender)
        {
            // Greedy pairing. Distances for every attacker and defender pair go into a jagged
            // array. Each round then takes the globally closest pair whose attacker is unused and
            // whose defender has fewer than two attackers, with at most two per defender. For
            // example, with one player and enemies at 1, 2 and 3 units: the first round pairs the
            // enemy at 1, the second the enemy at 2, and the third finds no pair and breaks. The
            // enemy at 3 is then handled by the leftover loop.
            List<CombatEntity> lstAttackers = GetListOfCombatEntity(teamAttacker);
            List<CombatEntity> lstDef = GetListOfCombatEntity(teamDefender);

            // 1. Calculate Distance. AttackersCount * DefenderCount number times

            float[][] dicDistanceOfAttackerAndDefender = new float[lstAttackers.Count][];
            for (int i = 0; i < dicDistanceOfAttackerAndDefender.Length; i++)
            {
                dicDistanceOfAttackerAndDefender[i] = new float[lstDef.Count];
            }

            for (int i = 0; i < lstAttackers.Count; i++)
            {
                CombatEntity currAttacker = lstAttackers[i];
                // Every attacker is cast to EnemyEnitity and its _target cleared, so the attacker
                // team must hold only enemies or the cast throws.
                EnemyEnitity currEnemyAttacker = (EnemyEnitity)currAttacker;
                currEnemyAttacker._target = null;
                for (int j = 0; j < lstDef.Count; j++)
                {
                    CombatEntity currDefender = lstDef[j];
                    float newDistance = Vector3.Distance(currDefender.transform.position, currAttacker.transform.position);
                    dicDistanceOfAttackerAndDefender[i][j] = newDistance;
                }
            }

            // Side flags are reset on every defender so this call assigns left and right from
            // scratch.
            for (int i = 0; i < lstDef.Count; i++)
            {
                lstDef[i].IsTargetLeft = false;
                lstDef[i].IsTargetRight = false;
            }

            //For Loop - NumberOfAttacker * NumberOfDefender
            for (int k = 0; k < lstDef.Count * CONST_NUMBER_OF_ATTACKER_AT_ONCE; k++)
            {
                // Each round scans all unused attackers against all defenders that still have a
                // free slot and keeps the smallest distance. If none is found, the index stays -1
                // and the loop ends early.
                int nClosestAttackerIndex = -1;
                int nClosestDefenderIndex = -1;
                float nClosestDistance = float.MaxValue;
                for (int i = 0; i < lstAttackers.Count; i++)
                {
                    if (lstAlreadyUsedAttacker.Contains(i))
                        continue;
                    for (int j = 0; j < lstDef.Count; j++)
                    {
                        if (lstAlreadyUsedDefender.Contains(j) && lstAlreadyUsedDefender_Second.Contains(j))
                            continue;
                        if (nClosestDistance > dicDistanceOfAttackerAndDefender[i][j])
                        {
                            nClosestAttackerIndex = i;
                            nClosestDefenderIndex = j;
                            nClosestDistance = dicDistanceOfAttackerAndDefender[i][j];
                        }
                    }
                }
                if (nClosestAttackerIndex < 0)
                    break;
                lstAlreadyUsedAttacker.Add(nClosestAttackerIndex);
                if (lstAlreadyUsedDefender.Contains(nClosestDefenderIndex))
                {
                    lstAlreadyUsedDefender_Second.Add(nClosestDefenderIndex);
                }
                else
                {
                    lstAlreadyUsedDefender.Add(nClosestDefenderIndex);
                }

                EnemyEnitity currEnemy = (EnemyEnitity)lstAttackers[nClosestAttackerIndex];
                CombatEntity currPlayer = lstDef[nClosestDefenderIndex];
                currEnemy.IsAttackingTarget = true;
                currEnemy._target = currPlayer;
                bool bLeftSide = false;
                // Side choice. If only the right side is taken, the new attacker goes left; if
                // only the left is taken, it goes right. With neither taken, an enemy whose x is
                // greater than the defender's goes right, otherwise left, so the first attacker
                // keeps to the side it is already on.
                if (!currPlayer.IsTargetLeft && currPlayer.IsTargetRight)
                {
                    bLeftSide = true;
                }
                else if (currPlayer.IsTargetLeft && !currPlayer.IsTargetRight)
                {
                    bLeftSide = false;
                }
                else if (!currPlayer.IsTargetLeft && !currPlayer.IsTargetRight)
                {
                    Vector3 direction = currEnemy.transform.position - currPlayer.transform.position;
                    if (direction.x > 0.0f)
                    {
                        bLeftSide = false;
                    }
                    else
                    {
                        bLeftSide = true;
                    }
                }
                else
                {
                    Debug.LogError("Both Side is already being targeted. you shouldn't have gotten this Error");
                }
                if (bLeftSide)
                {
                    currPlayer.IsTargetLeft = true;
                    currEnemy.IsLeftOfTarget = true;
                }
                else
                {
                    currPlayer.IsTargetRight = true;
                    currEnemy.IsLeftOfTarget = false;
                }

            }



            // Attackers left without a slot still get their nearest defender as _target, but with
            // IsAttackingTarget cleared. Only those previously flagged as attacking are sent to
            // AI_Idle, so the state change happens once, when an enemy loses its slot.
            for (int i = 0; i < lstAttackers.Count; i++)
            {
                if (lstAlreadyUsedAttacker.Contains(i))
                    continue;
                int nClosestDefenderIndex = -1;
                float nClosestDistance = float.MaxValue;
                for (int j = 0; j < lstDef.Count; j++)
                {
                    if (nClosestDistance > dicDistanceOfAttackerAndDefender[i][j])
                    {
                        nClosestDefenderIndex = j;
                        nClosestDistance = dicDistanceOfAttackerAndDefender[i][j];
                    }
                }
                EnemyEnitity currEnemy = (EnemyEnitity)lstAttackers[i];
                if (currEnemy.IsAttackingTarget)
                {
                    currEnemy.AI_ChangeState<AI_Idle>();
                }
                currEnemy.IsAttackingTarget = false;
                currEnemy._target = nClosestDefenderIndex >= 0 ? lstDef[nClosestDefenderIndex] : null;

            }

            // These index lists are fields, so clearing them here lets the next call start with
            // every attacker and defender free.
            lstAlreadyUsedAttacker.Clear();
            lstAlreadyUsedDefender.Clear();
            lstAlreadyUsedDefender_Second.Clear();
        }

        /// <summary>
        /// Only enemies whose Fsm is in EnemyIdle and that hold an attacking slot move into
        /// AI_MoveToRange. Every entry in the team is cast to EnemyEnitity.
        /// </summary>
        public void ChangeStateOfAttackerToMoveToRange(TeamType teamAttacker)
        {
            List<CombatEntity> lstAttackers = GetListOfCombatEntity(teamAttacker);

            for (int i = 0; i < lstAttackers.Count; i++)
            {
                EnemyEnitity currentEnemy = (EnemyEnitity)lstAttackers[i];
                if (currentEnemy.Fsm.IsCurrentState<EnemyIdle>() && currentEnemy.IsAttackingTarget)
                {
                    currentEnemy.AI_ChangeState<AI_MoveToRange>();
                }

            }
        }

        /// <summary>
        /// Returns false if either entity is null; otherwise compares the FacingSign of the two.
        /// </summary>
        public bool IsFacingSameDirection(CombatEntity entityOne, CombatEntity entityTwo)
        {
            if (entityOne == null)
                return false;

            if (entityTwo == null)
                return false;

            return entityOne.Facing.FacingSign == entityTwo.Facing.FacingSign;
        }

        /// <summary>
        /// Three passes. First, each enemy not in EnemyPassiveIdle_Loop gets its closest player as
        /// mTargetNext; if it has no mTarget, it is sent toward the target. If mTarget differs, the
        /// enemy moves from the old target's targeted-by list to the new one's and loses
        /// aggression. Second, each defender's targeted-by list is sorted nearest first. Third,
        /// enemies missing from their _target's list, or at index 2 or later, lose aggression, so
        /// only indexes 0 and 1 keep theirs.
        /// </summary>
        public void SetGroupOfEnemyToAttackPlayerV3(TeamType teamAttacker, TeamType teamDefender)
        {
            List<CombatEntity> lstAttackers = GetListOfCombatEntity(teamAttacker);
            List<CombatEntity> lstDef = GetListOfCombatEntity(teamDefender);

            // NEW stuff            
            for (int i = 0; i < lstAttackers.Count; i++)
            {
                // Entries that are not EnemyEnitity, such as recruited players on the attacking
                // team, are skipped here, as are enemies without an Fsm.
                if (!(lstAttackers[i] is EnemyEnitity))
                    continue;

                EnemyEnitity currEnemyAttacker = (EnemyEnitity)lstAttackers[i];

                if (currEnemyAttacker.Fsm == null)
                    continue;

                if (currEnemyAttacker.Fsm.IsCurrentState<EnemyPassiveIdle_Loop>())
                    continue;

                CombatEntity nextTarget = GetPlayer_TargetClosest(currEnemyAttacker);
                currEnemyAttacker.mTargetNext = nextTarget;

                if (currEnemyAttacker.mTarget == null && currEnemyAttacker.mTargetNext != null)
                {
                    //Just Close to appear
                    currEnemyAttacker.ChangeState_GoToTargetBaseOnIndexOfAttackBy(false);

                }
                else if (currEnemyAttacker.mTarget != null && currEnemyAttacker.mTarget != currEnemyAttacker.mTargetNext)
                {
                    //change
                    if (currEnemyAttacker.mTarget.ContainsTargetBy(currEnemyAttacker))
                    {
                        currEnemyAttacker.mTarget.RemoveTargetBy(currEnemyAttacker);
                    }
                    else
                    {
                        Debug.Log("Target Already been removed. Most likey current Enemy haven't swap over to new target yet.");
                    }
                    if (currEnemyAttacker.mTargetNext != null)
                    {
                        if (!currEnemyAttacker.mTargetNext.ContainsTargetBy(currEnemyAttacker))
                        {
                            currEnemyAttacker.mTargetNext.AddTargetBy(currEnemyAttacker);
                        }
                        else
                        {
                            Debug.Log("Target Already been added. Most likey current Enemy haven't swap over to new target yet.");
                        }
                    }
                    currEnemyAttacker.IsAggressive = false;

                }
            }

            for (int j = 0; j < lstDef.Count; j++)
            {
                CombatEntity currDefender = lstDef[j];

                if (currDefender == null)
                    continue;

                List<CombatEntity> lstTargetIsTargetBy = currDefender.GetListOfTargetBy();
                for (int i = 0; i < lstTargetIsTargetBy.Count; i++)
                {
                    EnemyEnitity currEnemyAttacker = (EnemyEnitity)lstTargetIsTargetBy[i];

                    if (currEnemyAttacker == null)
                        continue;

                    // The distance is stored on each enemy so DistanceSortingCheck can compare
                    // enemies without recomputing it.
                    currEnemyAttacker.fDistanceFromTargetCalculation = Vector3.Distance(currDefender.transform.position, currEnemyAttacker.transform.position);
                }
                // Sorts the returned list in place, nearest first. Index 0 is then the closest
                // attacker, which the third pass and SendNextAIToPlayer rely on. List.Sort is not
                // stable, so enemies at equal distance may swap order.
                lstTargetIsTargetBy.Sort(DistanceSortingCheck);
            }

            for (int k = 0; k < lstAttackers.Count; k++)
            {
                //depending on the index for them to action.

                if (!(lstAttackers[k] is EnemyEnitity))
                    continue;

                EnemyEnitity currEnemyAttacker = (EnemyEnitity)lstAttackers[k];

                if (currEnemyAttacker._target == null)
                    continue;

                int nIndexOfTargetBy = currEnemyAttacker._target.GetIndexOfTargetBy(currEnemyAttacker);
                if (nIndexOfTargetBy < 0)   //means the currEnemyAttacker is not found
                {
                    currEnemyAttacker.IsAggressive = false;
                }
                if (nIndexOfTargetBy >= 2)
                {
                    currEnemyAttacker.IsAggressive = false;
                }
            }
        }
        /// <summary>
        /// Returns the sign of the float difference instead of casting it to int, which would
        /// truncate small gaps. For 1.2 against 1.6, the difference is -0.4; cast to int that would
        /// be 0 and count as a tie, but here it gives -1.
        /// </summary>
        int DistanceSortingCheck(CombatEntity x, CombatEntity y)
        {
            float result = ((EnemyEnitity)x).fDistanceFromTargetCalculation - ((EnemyEnitity)y).fDistanceFromTargetCalculation;
            if (result < 0)
                return -1;

            if (result > 0)
                return 1;

            return 0;
        }

        /// <summary>
        /// For each enemy in the team, re-issues ChangeState_GoToTargetBaseOnIndexOfAttackBy(false)
        /// when CheckForReadyToChangeTarget is true. If mAlsoChangeIfReadyToAttack is set, it also
        /// does so when the current state is ready to attack.
        /// </summary>
        public void SetGroupOfEnemyToAttackPlayerV2_UpdateStates(TeamType teamAttacker)
        {
            List<CombatEntity> lstAttackers = GetListOfCombatEntity(teamAttacker);

            for (int i = 0; i < lstAttackers.Count; i++)
            {
                if (!(lstAttackers[i] is EnemyEnitity))
                    continue;

                EnemyEnitity currEnemyAttacker = (EnemyEnitity)lstAttackers[i];

                bool bSetChangeState = false;
                if (mAlsoChangeIfReadyToAttack)
                {
                    bSetChangeState = currEnemyAttacker.IsCurrentStateReadyToAttack();
                }

                if (bSetChangeState || currEnemyAttacker.CheckForReadyToChangeTarget())
                {
                    currEnemyAttacker.ChangeState_GoToTargetBaseOnIndexOfAttackBy(false);
                }
            }
        }

        /// <summary>
        /// For each defender, clears IsPrimaryAttacker on every enemy in its targeted-by list, then
        /// marks the one at nIndex and sends it toward the target. A null result at that index
        /// skips the defender.
        /// </summary>
        public void SendFirstAttackerToDefender(TeamType teamDefender, int nIndex = 0)
        {
            List<CombatEntity> lstDef = GetListOfCombatEntity(teamDefender);
            for (int i = 0; i < lstDef.Count; i++)
            {
                //First Set all to PrimaryAttacker to false
                for (int j = 0; j < lstDef[i].GetSizeOfTargetBy(); j++)
                {
                    EnemyEnitity currEnemyAttacker = (EnemyEnitity)lstDef[i].GetTargetByIndex(j);
                    currEnemyAttacker.IsPrimaryAttacker = false;
                }

                //Second set the new Primary attacker
                EnemyEnitity enemyPrimaryAttacker = (EnemyEnitity)lstDef[i].GetTargetByIndex(nIndex);
                if (enemyPrimaryAttacker == null)
                    continue;
                enemyPrimaryAttacker.IsPrimaryAttacker = true;
                enemyPrimaryAttacker.ChangeState_GoToTarget();
            }
        }

        public void AttackerEngageWithDefender_Callback(CombatEntity entityAttacker)
        {
        }

        /// <summary>
        /// True only when more than three enemies target the entity and the ones at index 2 and 3
        /// are both in AI_WaitOutsideRange or AI_MoveToRandomRange. For example, a list of size 3
        /// returns false at once.
        /// </summary>
        public bool DoesTargetHasTwoWaitOutsideRange(CombatEntity entityTarget)
        {
            if (entityTarget.GetSizeOfTargetBy() <= 3)
            {
                return false;
            }
                

            EnemyEnitity targetByThree = (EnemyEnitity)entityTarget.GetTargetByIndex(2);
            EnemyEnitity targetByFour = (EnemyEnitity)entityTarget.GetTargetByIndex(3);

            if (!targetByThree.AI_IsCurrentState<AI_WaitOutsideRange>() && !targetByThree.AI_IsCurrentState<AI_MoveToRandomRange>())
            {
                return false;
            }
                

            if (!targetByFour.AI_IsCurrentState<AI_WaitOutsideRange>() && !targetByFour.AI_IsCurrentState<AI_MoveToRandomRange>())
            {
                return false;
            }
                

            return true;
        }
        public void SetPrimaryAttacker(TeamType teamDefender)
        {
        }

        /// <summary>
        /// Moves the enemy to a back slot of its target's targeted-by list. With three entries, it
        /// swaps with index 2. With four or more, it swaps with whichever of index 2 or 3 is nearer
        /// to it; later indexes are never considered. With two or fewer entries, nothing changes.
        /// For example, if entry 2 is 3.0 away and entry 3 is 2.0 away, it swaps with 3. It then
        /// takes that enemy's side and moves to the other side.
        /// </summary>
        public void SendNextAIToPlayer(EnemyEnitity inEnemy)
        {
            if (inEnemy._target == null) //cannot find, might have been a test thing.
                return;

            List<CombatEntity> lstTargetIsTargetBy = inEnemy._target.GetListOfTargetBy();
            int nIndexOfCurrent = lstTargetIsTargetBy.IndexOf(inEnemy);
            int nIndexToSwapWith = -1;


            if (lstTargetIsTargetBy.Count <= 2)
            {
                return;
            }

            if (lstTargetIsTargetBy.Count == 3)
            {
                nIndexToSwapWith = 2;
            }
            else if (lstTargetIsTargetBy.Count >= 4)
            {

                Vector3 currPos = inEnemy.transform.position;

                Vector3 currPlayerPos_Two = lstTargetIsTargetBy[2].transform.position;
                Vector3 currPlayerPos_Three = lstTargetIsTargetBy[3].transform.position;

                float nDistance_One = Vector3.Distance(currPos, currPlayerPos_Two);
                float nDistance_Two = Vector3.Distance(currPos, currPlayerPos_Three);

                if (nDistance_One < nDistance_Two)
                {
                    nIndexToSwapWith = 2;
                }
                else
                {
                    nIndexToSwapWith = 3;
                }
            }
            if (nIndexToSwapWith == -1)
            {
                Debug.LogError("Cannot swap. for some reason nIndexToSwapWith is still -1");
                return;
            }

            //Change Both
            EnemyEnitity currEnemy = inEnemy;

            if (nIndexOfCurrent >= 0 && nIndexOfCurrent < lstTargetIsTargetBy.Count &&
                nIndexToSwapWith >= 0 && nIndexToSwapWith < lstTargetIsTargetBy.Count)
            {
                CombatEntity outSideCombatEnitity = lstTargetIsTargetBy[nIndexOfCurrent];
                lstTargetIsTargetBy[nIndexOfCurrent] = lstTargetIsTargetBy[nIndexToSwapWith];
                lstTargetIsTargetBy[nIndexToSwapWith] = outSideCombatEnitity;

                EnemyEnitity enemyToSwapWith = (EnemyEnitity)lstTargetIsTargetBy[nIndexOfCurrent];
                // After the swap, the slot at nIndexOfCurrent holds the other enemy, so the
                // current enemy copies that enemy's IsLeftOfTarget.
                currEnemy.IsLeftOfTarget = enemyToSwapWith.IsLeftOfTarget;
            }
            else
            {
                Debug.LogWarningFormat("Cannot do swap\nlstTargetIsTargetBy.Count = {0}\nnIndexOfCurrent = {1}, nIndexToSwapWith = {2}",
                    lstTargetIsTargetBy.Count, nIndexOfCurrent, nIndexToSwapWith);
            }
            // Runs even when the swap was refused, for example when the enemy is not in the list
            // and IndexOf returned -1.
            currEnemy.AI_ChangeState<AI_MoveToRange_OtherSide>();
        }

        /// <summary>
        /// Added this way late in the game so its kinda awkward and its messy. just make everything that spawning to use this instead. it checks if its close enough before spawning. otherwise it spawns offscreen
        /// </summary>
        /// <param name="inPosition"></param>
        /// <param name="IfNotCloseEnoughtSpawnOffscreen"></param>
        /// <param name="enemyDataToSpawn"></param>
        /// <returns></returns>
        public CombatEntity SpawnCloses(Vector3 inPosition, bool IfNotCloseEnoughtSpawnOffscreen = false, Data_EnemySpawnPerScene.EnemyToSpawnData enemyDataToSpawn = null)
        {
            int currClosesLocation = -1;
            float currClosesDistance = float.MaxValue;
            // Finds the nearest door, skipping null setups and setups without a transform.
            // currClosesLocation stays -1 if none qualifies.
            for (int i = 0; i < mSpawnSetup_SetLocations.Length; i++)
            {
                if (mSpawnSetup_SetLocations[i] == null || mSpawnSetup_SetLocations[i].mSpawningLocation == null)
                {
                    Debug.LogWarning("missing location, skip to next");
                    continue;
                }
                Vector3 currLocation = mSpawnSetup_SetLocations[i].mSpawningLocation.position;

                float newDistance = Vector3.Distance(inPosition, currLocation);

                if (currClosesDistance > newDistance)
                {
                    currClosesLocation = i;
                    currClosesDistance = newDistance;
                }
            }

            // A door spawn needs a door found, a distance within mLocationSpawnAtXLocation, and
            // door spawning enabled. Otherwise the enemy spawns offscreen when
            // IfNotCloseEnoughtSpawnOffscreen is set, and the method returns null when it is not.
            bool bCloseEnough = true;
            if (currClosesLocation < 0)
            {
                bCloseEnough = false;
            }
            if (currClosesDistance > mLocationSpawnAtXLocation)
            {
                bCloseEnough = false;
            }
            if (!mEnableSpawnAtDoor)
            {
                bCloseEnough = false;
            }

            if (bCloseEnough)
            {
                return SpawnFromLocation(currClosesLocation, enemyDataToSpawn);
            }
            else if (IfNotCloseEnoughtSpawnOffscreen)
            {
                return SpawnOffScreen_Random(enemyDataToSpawn);
            }
            return null;
        }

        /// <summary>
        /// spawn an enemy
        /// </summary>
        /// <param name="inPosition"></param>
        /// <param name="inEnemyDataActStats">the data of the enemy to use for spawning, pass null if no data is available( this is new, so its added to the bottom of the old code)</param>
        public CombatEntity RoomSpawn_SpawnClose(Vector3 inPosition, EnemyDataActStats inEnemyDataActStats, EnemyEnitity.enumDifficultyType inDifficultyType)
        {
            bool bCloseEnough = true;

            int currClosesLocation = -1;
            float currClosesDistance = float.MaxValue;

            if (mSpawnSetup_SetLocations == null)
            {
                Debug.LogError("mSpawnSetup_SetLocations is null");
                return null;
            }

            for (int i = 0; i < mSpawnSetup_SetLocations.Length; i++)
            {
                if (mSpawnSetup_SetLocations[i] == null)
                {
                    Debug.LogWarningFormat("Missing mSpawnSetup_SetLocations at index {0}", i);
                    continue;
                }
                else if (mSpawnSetup_SetLocations[i].mSpawningLocation == null)
                {
                    Debug.LogWarningFormat("Missing mSpawnSetup_SetLocations.mSpawningLocation at index {0}", i);
                    continue;
                }
                Vector3 currLocation = mSpawnSetup_SetLocations[i].mSpawningLocation.position;

                float newDistance = Vector3.Distance(inPosition, currLocation);

                if (currClosesDistance > newDistance)
                {
                    currClosesLocation = i;
                    currClosesDistance = newDistance;
                }
            }

            if (currClosesLocation < 0)
            {
                bCloseEnough = false;
            }
            if (currClosesDistance > mLocationSpawnAtXLocation)
            {
                bCloseEnough = false;
            }
            if (!mEnableSpawnAtDoor)
            {
                bCloseEnough = false;
            }

            if (bCloseEnough)
            {
                return RoomSpawn_SpawnFromLocation(currClosesLocation, inEnemyDataActStats, inDifficultyType);
            }
            else
            {
                return RoomSpawn_SpawnOffScreen_Random(inEnemyDataActStats, inDifficultyType);
            }
        }

        public CombatEntity SpawnOffScreen_Random(Data_EnemySpawnPerScene.EnemyToSpawnData inDataToUseForSpawn = null)
        {
            // With a RunInSpawnLocation, this always passes true for the left side, so the prefab
            // list and OnSpawn come from the left setup. If no location comes back, only a warning
            // is logged, and SpawnOffScreen falls back to a position left of the camera.
            if (mRunInLocation != null)
            {
                Transform overrideTransform = mRunInLocation.GetRunInLocation(mCamera.transform.position.x, 8.0f, 9.0f, true);
                if (overrideTransform == null)
                {
                    Debug.LogWarning("Cannot spawn. No location found");
                }

                return SpawnOffScreen(true, overrideTransform, inDataToUseForSpawn);
            }
            else
            {
                // Without a RunInSpawnLocation, the side comes from the enable flags. When both
                // are on, Random.Range(0, 2) gives 0 or 1 for a 50/50 pick. With both off, the
                // method returns null.
                if (mEnableSpawnOutside_Left && mEnableSpawnOutside_Right)
                {
                    int nRandomNumber = UnityEngine.Random.Range(0, 2);
                    if (nRandomNumber == 0)
                    {
                        return SpawnOffScreen(true, null, inDataToUseForSpawn);
                    }
                    else
                    {
                        return SpawnOffScreen(false, null, inDataToUseForSpawn);
                    }
                }
                else if (mEnableSpawnOutside_Left)
                {
                    return SpawnOffScreen(true, null, inDataToUseForSpawn);
                }
                else if (mEnableSpawnOutside_Right)
                {
                    return SpawnOffScreen(false, null, inDataToUseForSpawn);
                }
            }
            return null;
        }


        /// <summary>
        /// The room path needs both a RunInSpawnLocation and a returned location. Without either,
        /// it returns null, and it never uses the camera-relative fallback.
        /// </summary>
        public CombatEntity RoomSpawn_SpawnOffScreen_Random(EnemyDataActStats inEnemyDataActStats = null, EnemyEnitity.enumDifficultyType inDifficultyType = EnemyEnitity.enumDifficultyType.Normal)
        {
            if (mRunInLocation != null)
            {
                Transform overrideTransform = mRunInLocation.GetRunInLocation(mCamera.transform.position.x, 8.0f, 9.0f, true);
                if (overrideTransform == null)
                {
                    Debug.LogWarning("Cannot spawn. No location found");
                    return null;
                }
                return RoomSpawn_SpawnOffScreen(true, overrideTransform, inEnemyDataActStats, inDifficultyType);
            }

            return null;
        }

        public CombatEntity RoomSpawn_SpawnFromLocation(int nLocationIndex, EnemyDataActStats inEnemyDataActStats, EnemyEnitity.enumDifficultyType inDifficultyType)
        {
            // The index is checked against both ends of the door array before it is used.
            if (nLocationIndex < 0)
            {
                Debug.LogErrorFormat("Index in the degative\nnLocationIndex = {0}", nLocationIndex);
                return null;
            }
            if (nLocationIndex >= mSpawnSetup_SetLocations.Length)
            {
                Debug.LogErrorFormat("Index is above the set of locations\nnLocationIndex = {0}\nmSpawnSetup_SetLocations.Length = {1}", nLocationIndex, mSpawnSetup_SetLocations.Length);
                return null;
            }
            SpawningSetup spawningSetupToUseForThisSpawn = mSpawnSetup_SetLocations[nLocationIndex];

            // The weighted pick runs even when the factory supplies the enemy, so a door with no
            // spawn data, or with zero total weight, spawns nothing and returns null.
            int nRandomPrefab = GetRandomPrefabIndex(spawningSetupToUseForThisSpawn.mAllSpawnData);
            if (nRandomPrefab >= 0)
            {
                GameObject prefabToSpawn = null;
                // Without a factory or stats, the configured prefab is instantiated. Otherwise the
                // factory's GetEnemyPrefab result is used directly as the scene object, without
                // another Instantiate.
                if (mSpawnFactoryData == null || inEnemyDataActStats == null)
                {
                    prefabToSpawn = spawningSetupToUseForThisSpawn.mAllSpawnData[nRandomPrefab].mPrefabToSpawn;
                    //Instantiated
                    prefabToSpawn = Instantiate<GameObject>(prefabToSpawn);
                }
                else
                {
                    prefabToSpawn = mSpawnFactoryData.GetEnemyPrefab(inEnemyDataActStats, inDifficultyType);
                }

                prefabToSpawn.name = prefabToSpawn.name + mSpawnCount.ToString();
                mSpawnCount++;
                prefabToSpawn.transform.position = spawningSetupToUseForThisSpawn.mSpawningLocation.position;

                EnemyEnitity enemyComponent = prefabToSpawn.GetComponent<EnemyEnitity>();
                // The target has to be set before the facing switch below, because MoveDown and
                // MoveUp face the enemy toward it.
                enemyComponent._target = GetPlayer_TargetClosest(enemyComponent);

                //Turn Player to their spawning location
                switch (spawningSetupToUseForThisSpawn.mHowToEnter)
                {
                    case HowToEnter.MoveLeft:
                        enemyComponent.Facing.FaceLeft();
                        break;
                    case HowToEnter.MoveRight:
                        enemyComponent.Facing.FaceRight();
                        break;
                    case HowToEnter.MoveDown:
                    case HowToEnter.MoveUp:
                        enemyComponent.SetFacingFromTarget();
                        break;
                }

                //Set collider to walk through player to off

                enemyComponent.SetColliderByTag(false);
                enemyComponent.WaitBeforeMovingStart = spawningSetupToUseForThisSpawn.mHowLongForEnemyToWaitBeforeMoving;
                // The entry direction is stored on the enemy as well, presumably for the door-wait
                // state to read.
                enemyComponent.BlackToGrayScaleToColor();
                enemyComponent._HowToMoveAtSpawn = spawningSetupToUseForThisSpawn.mHowToEnter;
                Fsm_AIBrain HitComboFSM = prefabToSpawn.GetComponent<Fsm_AIBrain>();
                if (HitComboFSM != null)
                {
                    // Fsm_AIBrain is only checked for presence; the state change itself goes
                    // through the enemy component with the argument 999.
                    enemyComponent.ChangeState<EnemySpawnFromDoor_Wait>(999);
                }
                else
                {
                    Debug.LogError("There is not Fsm_AIBrain on this Object!!!");
                }

                //let spawning script turn this on. this is to fix jumping attacks

                EnemyWeaponController weaponController = enemyComponent.GetComponent<EnemyWeaponController>();
                // Enables the weapon controller, if there is one, as the door spawn finishes
                // setting up the enemy.
                if (weaponController != null)
                {
                    weaponController.enabled = true;
                }


                // The door's OnSpawn listeners receive the finished enemy last, after position,
                // target, facing and state have been set.
                if (spawningSetupToUseForThisSpawn.OnSpawn != null)
                {
                    spawningSetupToUseForThisSpawn.OnSpawn.Invoke(enemyComponent);
                }
                return enemyComponent;
            }
            return null;
        }


        /// <summary>
        /// Same steps as RoomSpawn_SpawnFromLocation. Here the factory is asked with
        /// EnemyToSpawnData and no difficulty, and the configured prefab is read even when the
        /// factory supplies the enemy.
        /// </summary>
        public CombatEntity SpawnFromLocation(int nLocationIndex, Data_EnemySpawnPerScene.EnemyToSpawnData enemyDataToSpawn = null)
        {
            if (nLocationIndex < 0)
            {
                Debug.LogErrorFormat("Index in the degative\nnLocationIndex = {0}", nLocationIndex);
                return null;
            }
            if (nLocationIndex >= mSpawnSetup_SetLocations.Length)
            {
                Debug.LogErrorFormat("Index is above the set of locations\nnLocationIndex = {0}\nmSpawnSetup_SetLocations.Length = {1}", nLocationIndex, mSpawnSetup_SetLocations.Length);
                return null;
            }
            SpawningSetup spawningSetupToUseForThisSpawn = mSpawnSetup_SetLocations[nLocationIndex];

            int nRandomPrefab = GetRandomPrefabIndex(spawningSetupToUseForThisSpawn.mAllSpawnData);
            if (nRandomPrefab >= 0)
            {
                GameObject prefabToSpawn = null;
                prefabToSpawn = spawningSetupToUseForThisSpawn.mAllSpawnData[nRandomPrefab].mPrefabToSpawn;

                //Retrieved Prefab from dataFactory 
                GameObject dataFactoryPrefab = null;

                if (mSpawnFactoryData == null || enemyDataToSpawn == null)
                {
                    //Instantiated
                    dataFactoryPrefab = Instantiate<GameObject>(prefabToSpawn);
                }
                else
                {
                    //Instantiated 
                    dataFactoryPrefab = mSpawnFactoryData.GetEnemyPrefab(enemyDataToSpawn);
                }

                dataFactoryPrefab.name = dataFactoryPrefab.name + mSpawnCount.ToString();
                mSpawnCount++;
                dataFactoryPrefab.transform.position = spawningSetupToUseForThisSpawn.mSpawningLocation.position;

                EnemyEnitity enemyComponent = dataFactoryPrefab.GetComponent<EnemyEnitity>();
                enemyComponent._target = GetPlayer_TargetClosest(enemyComponent);

                //Turn Player to their spawning location
                switch (spawningSetupToUseForThisSpawn.mHowToEnter)
                {
                    case HowToEnter.MoveLeft:
                        enemyComponent.Facing.FaceLeft();
                        break;
                    case HowToEnter.MoveRight:
                        enemyComponent.Facing.FaceRight();
                        break;
                    case HowToEnter.MoveDown:
                    case HowToEnter.MoveUp:
                        enemyComponent.SetFacingFromTarget();
                        break;
                }

                //Set collider to walk through player to off

                enemyComponent.SetColliderByTag(false);
                enemyComponent.WaitBeforeMovingStart = spawningSetupToUseForThisSpawn.mHowLongForEnemyToWaitBeforeMoving;
                enemyComponent.BlackToGrayScaleToColor();
                enemyComponent._HowToMoveAtSpawn = spawningSetupToUseForThisSpawn.mHowToEnter;
                Fsm_AIBrain HitComboFSM = dataFactoryPrefab.GetComponent<Fsm_AIBrain>();
                if (HitComboFSM != null)
                {
                    enemyComponent.ChangeState<EnemySpawnFromDoor_Wait>(999);
                }
                else
                {
                    Debug.LogError("There is not Fsm_AIBrain on this Object!!!");
                }

                //let spawning script turn this on. this is to fix jumping attacks

                EnemyWeaponController weaponController = enemyComponent.GetComponent<EnemyWeaponController>();
                if (weaponController != null)
                {
                    weaponController.enabled = true;
                }


                if (spawningSetupToUseForThisSpawn.OnSpawn != null)
                {
                    spawningSetupToUseForThisSpawn.OnSpawn.Invoke(enemyComponent);
                }
                return enemyComponent;
            }
            return null;
        }

        public CombatEntity SpawnOffScreen(bool bLeftSide, Transform overrideLocation = null, Data_EnemySpawnPerScene.EnemyToSpawnData inDataToUseForSpawn = null, bool RunInAndJump = false)
        {
            // The side setup supplies both the candidate prefabs and the OnSpawn listeners, even
            // when an override location decides the position.
            SpawningSetup_SideOfCamera spawningSetupToUseForThisSpawn;
            if (bLeftSide)
            {
                spawningSetupToUseForThisSpawn = mSpawnSetup_LeftOfScreen;
            }
            else
            {
                spawningSetupToUseForThisSpawn = mSpawnSetup_RightOfScreen;
            }

            int nRandomPrefab = GetRandomPrefabIndex(spawningSetupToUseForThisSpawn.mAllSpawnData);
            if (nRandomPrefab >= 0)
            {
                GameObject prefabToSpawn = spawningSetupToUseForThisSpawn.mAllSpawnData[nRandomPrefab].mPrefabToSpawn;
                GameObject prefabToSpawn_Prop = null;
                if (inDataToUseForSpawn == null || mSpawnFactoryData == null)
                {

                    //Instantiated
                    prefabToSpawn_Prop = Instantiate<GameObject>(prefabToSpawn);
                }
                else
                {
                    prefabToSpawn_Prop = mSpawnFactoryData.GetEnemyPrefab(inDataToUseForSpawn);
                }

                prefabToSpawn_Prop.name = prefabToSpawn_Prop.name + mSpawnCount.ToString();
                mSpawnCount++;
                Transform spawningPosition = prefabToSpawn_Prop.transform;
                // Starts at zero, so in the camera-relative case y stays 0 and only x and z are
                // set.
                Vector3 spawningLocation = new Vector3();
                if (overrideLocation == null)
                {
                    if (bLeftSide)
                    {
                        // For example, with the camera at x 20 and the default offset of 9, a left
                        // spawn lands at x 11 and a right spawn at x 29. z is drawn between -4 and
                        // -0.5 with the default range.
                        spawningLocation.x = mCamera.transform.position.x - spawningSetupToUseForThisSpawn.fOffsetOfCamera;
                    }
                    else
                    {
                        spawningLocation.x = mCamera.transform.position.x + spawningSetupToUseForThisSpawn.fOffsetOfCamera;
                    }

                    float nFWithZBetween = UnityEngine.Random.Range(spawningSetupToUseForThisSpawn.fRangeZ_Min, spawningSetupToUseForThisSpawn.fRangeZ_Max);
                    spawningLocation.z = nFWithZBetween;

                    spawningPosition.position = spawningLocation;
                }
                else
                {
                    spawningLocation = overrideLocation.position;
                    spawningPosition.position = spawningLocation;
                }

                //Startign with the one that is close to the player
                EnemyEnitity enemyComponent = prefabToSpawn_Prop.GetComponent<EnemyEnitity>();
                enemyComponent._target = GetPlayer_TargetClosest(enemyComponent);
                enemyComponent.SetColliderByTag(false);
                Fsm_AIBrain HitComboFSM = prefabToSpawn_Prop.GetComponent<Fsm_AIBrain>();
                if (HitComboFSM != null)
                {
                    // A normal run-in also enables the weapon controller. The jump variant enters
                    // AI_RunInFromOffscreen_Jump and leaves the controller as it is.
                    if (!RunInAndJump)
                    {
                        HitComboFSM.ChangeState<AI_RunInFromOffscreen>();
                        EnemyWeaponController weaponController = enemyComponent.GetComponent<EnemyWeaponController>();
                        if (weaponController != null)
                        {
                            weaponController.enabled = true;
                        }
                    }
                    else
                    {
                        HitComboFSM.ChangeState<AI_RunInFromOffscreen_Jump>();
                    }
                }
                else
                {
                    Debug.LogError("There is not Fsm_AIBrain on this Object!!!");
                }

                if (spawningSetupToUseForThisSpawn.OnSpawn != null)
                {
                    spawningSetupToUseForThisSpawn.OnSpawn.Invoke(enemyComponent);
                }
                return enemyComponent;
            }
            Debug.LogError("Trying to spawn something but there is nothing");
            return null;
        }

        /// <summary>
        /// Room variant of SpawnOffScreen. The enemy comes from the factory with difficulty when
        /// both factory and stats are present, and the position must come from overrideLocation.
        /// Without one, it logs an error and returns null instead of using the camera-relative
        /// position.
        /// </summary>
        public CombatEntity RoomSpawn_SpawnOffScreen(bool bLeftSide, Transform overrideLocation = null, EnemyDataActStats inEnemyDataActStats = null, EnemyEnitity.enumDifficultyType inDifficultyType = EnemyEnitity.enumDifficultyType.Normal, bool RunInAndJump = false)
        {
            SpawningSetup_SideOfCamera spawningSetupToUseForThisSpawn;
            if (bLeftSide)
            {
                spawningSetupToUseForThisSpawn = mSpawnSetup_LeftOfScreen;
            }
            else
            {
                spawningSetupToUseForThisSpawn = mSpawnSetup_RightOfScreen;
            }

            int nRandomPrefab = GetRandomPrefabIndex(spawningSetupToUseForThisSpawn.mAllSpawnData);
            if (nRandomPrefab >= 0)
            {
                GameObject prefabToSpawn = spawningSetupToUseForThisSpawn.mAllSpawnData[nRandomPrefab].mPrefabToSpawn;

                GameObject prefabToSpawn_fromFactory = null;
                if (mSpawnFactoryData == null || inEnemyDataActStats == null)
                {

                    //Instantiated
                    prefabToSpawn_fromFactory = Instantiate<GameObject>(prefabToSpawn);
                    Debug.Log("old Instantiate");
                }
                else
                {
                    prefabToSpawn_fromFactory = mSpawnFactoryData.GetEnemyPrefab(inEnemyDataActStats, inDifficultyType);

                    Debug.Log("new Instantiate");
                }

                if (prefabToSpawn_fromFactory == null)
                {
                    Debug.LogError("Cannot get spawn object");
                }

                prefabToSpawn_fromFactory.name = prefabToSpawn_fromFactory.name + mSpawnCount.ToString();
                mSpawnCount++;
                Transform spawningPosition = prefabToSpawn_fromFactory.transform;
                Vector3 spawningLocation = new Vector3();


                if (overrideLocation == null)
                {
                    Debug.LogError("We should always have an override location.");
                    return null;
                }
                else
                {
                    spawningLocation = overrideLocation.position;
                    spawningPosition.position = spawningLocation;
                }

                //Startign with the one that is close to the player
                EnemyEnitity enemyComponent = prefabToSpawn_fromFactory.GetComponent<EnemyEnitity>();
                enemyComponent._target = GetPlayer_TargetClosest(enemyComponent);
                enemyComponent.SetColliderByTag(false);
                Fsm_AIBrain HitComboFSM = prefabToSpawn_fromFactory.GetComponent<Fsm_AIBrain>();
                if (HitComboFSM != null)
                {
                    if (!RunInAndJump)
                    {
                        HitComboFSM.ChangeState<AI_RunInFromOffscreen>();
                        EnemyWeaponController weaponController = enemyComponent.GetComponent<EnemyWeaponController>();
                        if (weaponController != null)
                        {
                            weaponController.enabled = true;
                        }
                    }
                    else
                    {
                        HitComboFSM.ChangeState<AI_RunInFromOffscreen_Jump>();
                    }

                }
                else
                {
                    Debug.LogError("There is not Fsm_AIBrain on this Object!!!");
                }

                if (spawningSetupToUseForThisSpawn.OnSpawn != null)
                {
                    spawningSetupToUseForThisSpawn.OnSpawn.Invoke(enemyComponent);
                }
                return enemyComponent;
            }

            Debug.LogError("Trying to spawn something but there is nothing");
            return null;


        }


        /// <summary>
        /// Weighted pick over cumulative bands. First the weights are summed; a total of zero or
        /// less logs an error and returns -1. A roll in [0, total) is then matched against
        /// successive bands. For weights 1 and 3, the total is 4: a roll below 1 picks index 0, and
        /// a roll from 1 up to 4 picks index 1. A zero-weight entry has an empty band and is never
        /// chosen.
        /// </summary>
        public int GetRandomPrefabIndex(SpawnData[] allSpawnData)
        {
            if (allSpawnData == null || allSpawnData.Length <= 0)
                return -1;

            float totalWeight = 0.0f;
            for (int i = 0; i < allSpawnData.Length; i++)
            {
                SpawnData currSpawnData = allSpawnData[i];
                totalWeight += currSpawnData.mWeightToRandomSpawn;
            }

            if (totalWeight <= 0.0f)
            {
                Debug.LogError("Max RandomWeight is 0. it is not going to get the item");
                return -1;
            }

            float nRandomWeight = UnityEngine.Random.Range(0.0f, totalWeight);
            float nMinWeight = 0.0f;
            float nMaxWeight = 0.0f;
            for (int i = 0; i < allSpawnData.Length; i++)
            {
                SpawnData currSpawnData = allSpawnData[i];
                nMaxWeight = nMinWeight + currSpawnData.mWeightToRandomSpawn;
                if (nMinWeight <= nRandomWeight && nRandomWeight < nMaxWeight)
                {
                    return i;
                }
                nMinWeight = nMaxWeight;
            }
            Debug.LogErrorFormat("Cannot get Random Index at the end. RandomNumber = {0}", nRandomWeight);
            return -1;
        }



        /// <summary>
        /// Finds the closest valid member of the Player team and of the Player2 team, then returns
        /// the nearer of the two. Equal distances go to Player2 because the comparison is strict. A
        /// null source makes both searches skip every entry, so the result is null.
        /// </summary>
        public CombatEntity GetPlayer_TargetClosest(CombatEntity currSource)
        {

            CombatEntity player1 = GetTargetClosest(currSource, TeamType.Player);
            CombatEntity player2 = GetTargetClosest(currSource, TeamType.Player2);
            if (player1 == null && player2 == null)
            {
                return null;
            }

            if (player1 != null && player2 == null)
            {
                return player1;
            }

            if (player1 == null && player2 != null)
            {
                return player2;
            }

            float nPlayerOneDistance = Vector3.Distance(currSource.transform.position, player1.transform.position);
            float nPlayerTwoDistance = Vector3.Distance(currSource.transform.position, player2.transform.position);
            if (nPlayerOneDistance < nPlayerTwoDistance)
            {
                return player1;
            }
            return player2;
        }

        /// <summary>
        /// Skips null entries, players whose death state reports dying, and players in the
        /// PlayerEnterDoor state. Non-Player members, such as recruited enemies, get no state
        /// checks. The result is null if nothing qualifies.
        /// </summary>
        public CombatEntity GetTargetClosest(CombatEntity currSource, TeamType whatTeamToFind)
        {
            List<CombatEntity> lstPlayers = GetListOfCombatEntity(whatTeamToFind);


            if (lstPlayers == null)
            {
                Debug.LogError("the list of CombatEntity is null");
                return null;
            }

            if (lstPlayers.Count <= 0)
            {
                return null;
            }


            CombatEntity currCombat = null;
            float nDistance = float.MaxValue;
            for (int i = 0; i < lstPlayers.Count; i++)
            {
                CombatEntity targetPlayer = lstPlayers[i];

                if (targetPlayer == null)
                    continue;

                if (currSource == null)
                    continue;

                Player inPlayer = targetPlayer as Player;
                if (inPlayer != null)
                {
                    if (inPlayer.PlayerDeath.IsDying())
                    {
                        continue;
                    }
                    if (inPlayer.Fsm.IsCurrentState<PlayerEnterDoor>())
                        continue;
                }

                float nNewDistance = Vector3.Distance(targetPlayer.transform.position, currSource.transform.position);
                if (nNewDistance < nDistance)
                {
                    nDistance = nNewDistance;
                    currCombat = targetPlayer;
                }
            }

            return currCombat;
        }

        /// <summary>
        /// The state depends on how many enemies already target this one's target. With none, it
        /// becomes the first and moves to range. With one, it takes the side opposite that enemy
        /// and moves to range on the other side. With two, it moves outside range on the other
        /// side; with three, outside range. With four or more, it idles without joining the list. A
        /// null target also idles.
        /// </summary>
        public void SetEnemyAIToAttackTarget(EnemyEnitity Enemy)
        {
            Fsm_AIBrain fsm_AIBrain = Enemy.GetComponent<Fsm_AIBrain>();

            if (Enemy._target == null)//cannot find, might have been a test thing.
            {
                fsm_AIBrain.ChangeState<AI_Idle>();
            }
            else if (Enemy._target.GetSizeOfTargetBy() <= 0)
            {
                Enemy._target.AddTargetBy(Enemy);
                SetPrimaryAttacker(TeamType.Player);
                Enemy.AI_ChangeState<AI_MoveToRange>();
            }
            else if (Enemy._target.GetSizeOfTargetBy() <= 1)
            {
                EnemyEnitity other = (EnemyEnitity)Enemy._target.GetTargetByIndex(0);
                Enemy.IsLeftOfTarget = !other.IsLeftOfTarget;
                Enemy._target.AddTargetBy(Enemy);
                SetPrimaryAttacker(TeamType.Player);
                Enemy.AI_ChangeState<AI_MoveToRange_OtherSide>();
            }
            else if (Enemy._target.GetSizeOfTargetBy() <= 2)
            {
                Enemy._target.AddTargetBy(Enemy);
                SetPrimaryAttacker(TeamType.Player);
                Enemy.AI_ChangeState<AI_MoveToOutsideRange_Otherside>();
            }
            else if (Enemy._target.GetSizeOfTargetBy() <= 3)//2 attacker + one waiting in the back, one trying to get atk range
            {
                Enemy._target.AddTargetBy(Enemy);
                SetPrimaryAttacker(TeamType.Player);
                Enemy.AI_ChangeState<AI_MoveToOutsideRange>();
            }
            else
            {
                fsm_AIBrain.ChangeState<AI_Idle>();
            }
        }

        /// <summary>
        /// How many is targeting and is ready to attack or about to attack
        /// </summary>
        public int HowManyTargetByIsReadyToAttack(CombatEntity target)
        {
            int nHowFighting = 0;
            for (int i = 0; i < target.GetSizeOfTargetBy(); i++)
            {
                EnemyEnitity enemyTargetBy = target.GetTargetByIndex(i) as EnemyEnitity;

                if (enemyTargetBy.AI_IsAboutToOrIsAttackingSomeone())
                {
                    nHowFighting++;
                }
            }
            return nHowFighting;
        }

        /// <summary>
        /// Counts the enemies in the target's targeted-by list that have IsEngageWithTarget set.
        /// </summary>
        public int HowManyIsEngageWithThisCombatEntity(CombatEntity target)
        {

            int nHowManyEngage = 0;
            for (int i = 0; i < target.GetSizeOfTargetBy(); i++)
            {
                EnemyEnitity enemyTargetBy = target.GetTargetByIndex(i) as EnemyEnitity;
                if (enemyTargetBy.IsEngageWithTarget)
                {
                    nHowManyEngage++;
                }
            }

            return nHowManyEngage;
        }

        /// <summary>
        /// Counts the enemies in the target's targeted-by list whose IsAggressive is set.
        /// SetGroupOfEnemyToAttackPlayerV3 clears it for enemies beyond index 1.
        /// </summary>
        public int HowManyIsAgressiveWithThisCombatEntity(CombatEntity target)
        {
            int nHowMany = 0;
            for (int i = 0; i < target.GetSizeOfTargetBy(); i++)
            {
                EnemyEnitity enemyTargetBy = target.GetTargetByIndex(i) as EnemyEnitity;
                if (enemyTargetBy.IsAggressive)
                {
                    nHowMany++;
                }
            }
            return nHowMany;
        }

        public void EnemyKnockDown_SetTheOtherWhoIsAttackingToAgressive(EnemyEnitity theKnockDown)
        {
        }

        IEnumerator CheckPathFindingForEnemies(TeamType inTeamType)
        {
            List<CombatEntity> currEntity = GetListOfCombatEntity(TeamType.Enemy);
            int nCurrentEnemy = 0;
            while (true)
            {
                if (currEntity.Count > 0)
                {
                    EnemyEnitity currEnemy = (EnemyEnitity)currEntity[nCurrentEnemy];
                }
                else
                {
                    nCurrentEnemy = 0;
                }
                yield return null;
            }
        }

        public UnityEngine.AI.NavMeshAgent CreateAndGetNavMeshAgent()
        {

            GameObject prefab = GameObject.Instantiate(mPrefab_NavMeshAgent);
            return null;
        }


        /// <summary>
        /// True only when the spawn controller reports nothing left to spawn, or is missing, and
        /// the team has at most one member. A count of one still counts as last, so the check holds
        /// while the final enemy is itself still listed.
        /// </summary>
        public bool LastEnemyInScene(TeamType teamType)
        {
            if (mEnemySpawnController != null && mEnemySpawnController.GetSpawnCount() > 0)
            {
                return false;
            }
            int nAmountOnScreen = GetListOfCombatEntity(teamType).Count;

            if (nAmountOnScreen <= 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Offsets the entity's position by its pre-drag velocity. x and z are each scaled by 0.6
        /// and then by fAimAhead_X and fAimAhead_Y respectively, while y is added unscaled. For
        /// example, a velocity of (5, 0, 2) with factors 1 and 0.5 adds (3, 0, 0.6). A NavMesh
        /// raycast over all areas from the current position then clamps the result to the point
        /// where the path is blocked.
        /// </summary>
        public Vector3 PredictPosition(CombatEntity inCombatEntity, float fAimAhead_X, float fAimAhead_Y)
        {
            if (inCombatEntity == null)
            {
                Debug.LogError("CombatEntity is null");

                return Vector3.zero;
            }

            Vector3 currEntityPosition = inCombatEntity.transform.position;

            Vector3 predictPosition = currEntityPosition;
            EntityPhysics Physics = inCombatEntity.EntityPhysics;

            float fAimAhead_X_Calc = fAimAhead_X;
            float fAimAhead_Y_Calc = fAimAhead_Y;

            Vector3 dragVelocity = Physics.PredragVelocity;
            dragVelocity.x *= 0.6f;
            dragVelocity.z *= 0.6f;

            Vector3 frameVelocity = inCombatEntity.GetFrameVelocity();

            dragVelocity.x *= fAimAhead_X_Calc;
            dragVelocity.z *= fAimAhead_Y_Calc;

            predictPosition += dragVelocity;

            UnityEngine.AI.NavMeshHit hit;
            if (UnityEngine.AI.NavMesh.Raycast(currEntityPosition, predictPosition, out hit, -1))
            {
                predictPosition = hit.position;
            }
            return predictPosition;
        }

        /// <summary>
        /// Refills the countdown to the full m_TimeToChase.
        /// </summary>
        public void ResetChaseCountdown(float fPercentage = 1.0f)
        {
            m_CountdownToChase = m_TimeToChase;
        }
        /// <summary>
        /// Counts down every frame. On expiry, it tries up to 10 random enemies, possibly the same
        /// one more than once, and stops at the first DoChasingAttack that returns true. The
        /// countdown is refilled in every outcome, including an empty team, so there is at most one
        /// chasing attack per m_TimeToChase seconds, which is 5 by default.
        /// </summary>
        public void Update_DoChasingAttack()
        {
            m_CountdownToChase -= Time.deltaTime;
            if (m_CountdownToChase <= 0.0f)
            {
                List<CombatEntity> lstAllEnemies = GetListOfCombatEntity(TeamType.Enemy);
                if (lstAllEnemies.Count <= 0)
                {
                    ResetChaseCountdown();
                    return;
                }
                int nTryCount = 10;
                for (int i = 0; i < nTryCount; i++)
                {

                    int nRandom = UnityEngine.Random.Range(0, lstAllEnemies.Count);
                    EnemyEnitity currEnemyEnitity = lstAllEnemies[nRandom] as EnemyEnitity;
                    if (currEnemyEnitity != null)
                    {
                        bool bFound = currEnemyEnitity.DoChasingAttack();
                        if (bFound)
                        {
                            ResetChaseCountdown(1.0f);
                            return;
                        }
                    }
                }
                ResetChaseCountdown(0.5f);
            }
        }    
        /// <summary>
        /// Flat list of every registered entity, with NPCs excluded by AddReference. The add helper
        /// checks Contains, so there are no duplicates. Update_ZMoveAway walks it.
        /// </summary>
        List<CombatEntity> lstAllCombatEntities = new List<CombatEntity>(64);//Will not add NPC
        private void AddCombatEntityToAll(CombatEntity inCombatEnity)
        {
            if (lstAllCombatEntities == null)
            {
                lstAllCombatEntities = new List<CombatEntity>(64);
            }

            if (!lstAllCombatEntities.Contains(inCombatEnity))
            {
                lstAllCombatEntities.Add(inCombatEnity);
            }
        }

        private void RemoveCombatEntityToAll(CombatEntity inCombatEnity)
        {
            if (lstAllCombatEntities == null)
            {
                lstAllCombatEntities = new List<CombatEntity>(64);
            }

            if (lstAllCombatEntities.Contains(inCombatEnity))
            {
                lstAllCombatEntities.Remove(inCombatEnity);
            }
        }

        /// <summary>
        /// Round-robin cursor into the flat list, so each physics step checks only one entity. It
        /// wraps to 0 when the list has shrunk below it.
        /// </summary>
        int _MoveAwayZIndex = 0;
        /// <summary>
        /// Z gap below which two entities count as overlapping. The push is this amount plus 0.001.
        /// </summary>
        float _MoveAwayZ_AmountToMoveAway = 0.01f;
        /// <summary>
        /// Checks one entity per physics step, skipping NPCs, climbers, entities with a z
        /// navigation lock, and puppet masters or slaves. It finds the other entity nearest in z
        /// alone, whatever the x distance. For example, self at z -2.000 and other at -2.005 give a
        /// signed gap of +0.005, under 0.01, so self moves to -1.989 and the gap becomes 0.016. A
        /// zero gap picks a direction at random.
        /// </summary>
        public void Update_ZMoveAway()
        {
            if (lstAllCombatEntities == null || lstAllCombatEntities.Count <= 1)
                return;

            if (_MoveAwayZIndex >= lstAllCombatEntities.Count)
            {
                _MoveAwayZIndex = 0;
            }

            CombatEntity currCombatEntity = lstAllCombatEntities[_MoveAwayZIndex];
            _MoveAwayZIndex++;

            if (currCombatEntity is NPCEntity)
                return;


            if (currCombatEntity.Climb.IsClimbing)
                return;

            if (currCombatEntity.ZNavLock.Enabled)
                return;

            //already controlling by someone
            if (currCombatEntity.Puppet.IsMaster || currCombatEntity.Puppet.IsSlave)
                return;

            CombatEntity closestEntity = null;
            float closestDistance = float.MaxValue;
            float closestWithSign = float.MaxValue;
            for (int i = 0; i < lstAllCombatEntities.Count; i++)
            {
                CombatEntity currOtherCombatEntity = lstAllCombatEntities[i];

                if (currCombatEntity == currOtherCombatEntity)
                {
                    continue;
                }

                float signDistance = currCombatEntity.transform.position.z - currOtherCombatEntity.transform.position.z;
                float distance = Mathf.Abs(signDistance);
                if (distance < closestDistance)
                {
                    closestEntity = currOtherCombatEntity;
                    closestDistance = distance;
                    closestWithSign = signDistance;
                }
            }

            if (closestEntity == null)
                return;


            if (closestDistance < _MoveAwayZ_AmountToMoveAway)
            {
                int nPlusOrMinus = 0;
                if (closestWithSign < 0.0f)
                {
                    nPlusOrMinus = -1;
                }
                else if (closestWithSign > 0.0f)
                {
                    nPlusOrMinus = 1;
                }
                else
                {
                    int nRandom = UnityEngine.Random.Range(0, 2);
                    if (nRandom == 0)
                    {
                        nPlusOrMinus = 1;
                    }
                    else
                    {
                        nPlusOrMinus = -1;
                    }
                }
                Vector3 finalPosition = currCombatEntity.transform.position;
                finalPosition.z += nPlusOrMinus * (_MoveAwayZ_AmountToMoveAway + 0.001f);

                currCombatEntity.Rigidbody.MovePosition(finalPosition);

            }
        }

        /// <summary>
        /// Subscribed to each Player's OnDeathEvent in AddReference, and forwards the death to
        /// every enemy in the Enemy team.
        /// </summary>
        public void OnPlayerDeathCallback()
        {
            List<CombatEntity> lstEnemies = GetListOfCombatEntity(TeamType.Enemy);
            for (int i = 0; i < lstEnemies.Count; i++)
            {
                EnemyEnitity enemyEnitity = lstEnemies[i] as EnemyEnitity;

                if (enemyEnitity != null)
                    enemyEnitity.OnPlayerDeathCallback();
            }
        }
        #region New EnemyEnitity

        /// <summary>
        /// Disabling turns off each enemy's own AI state-change flag and forces AI_Idle through the
        /// non-standard change. Enabling only turns the flag back on and leaves the current state
        /// alone. Bosses are skipped when bIncludeBoss is false.
        /// </summary>
        public void TurnEnableAllAIOnEnemies(bool bEnable = false, bool bIncludeBoss = true)
        {
            List<CombatEntity> lstEnemies = GetListOfCombatEntity(TeamType.Enemy);
            for (int i = 0; i < lstEnemies.Count; i++)
            {
                EnemyEnitity enemyEnitity = lstEnemies[i] as EnemyEnitity;

                if (enemyEnitity != null)
                {
                    if (bIncludeBoss == false && enemyEnitity is BossBaseEntity)
                    {
                        continue;
                    }

                    if (!bEnable)
                    {
                        enemyEnitity.SetAIChangeState_CombatEntityMainManager(false);
                        enemyEnitity.AI_ChangeState_NonStandard<AI_Idle>();
                    }
                    else
                    {
                        enemyEnitity.SetAIChangeState_CombatEntityMainManager(true);

                    }
                }
            }
        }

        /// <summary>
        /// Destroys the GameObject of every non-boss enemy. Unity defers Destroy to the end of the
        /// frame, so the list entries stay valid while this loop runs.
        /// </summary>
        public void RemoveAllEnemiesExceptForPlayerAndBoss()
        {
            List<CombatEntity> lstEnemies = GetListOfCombatEntity(TeamType.Enemy);
            for (int i = 0; i < lstEnemies.Count; i++)
            {
                EnemyEnitity enemyEnitity = lstEnemies[i] as EnemyEnitity;

                if (enemyEnitity != null && enemyEnitity is BossBaseEntity == false)
                {

                    Destroy(enemyEnitity.gameObject);

                }
            }
        }


        /// <summary>
        /// Buffer reused by GetAllSingleHandedWeaponsOnEnemies, so a list returned earlier is
        /// overwritten by the next call.
        /// </summary>
        List<enumWeapon> _lstWeaponToReturn = new List<enumWeapon>();
        /// <summary>
        /// Collects the weapon enum of each enemy whose picked-up object is a one-handed weapon.
        /// Duplicates are kept, so two enemies with the same weapon add it twice.
        /// </summary>
        public List<enumWeapon> GetAllSingleHandedWeaponsOnEnemies()
        {
            _lstWeaponToReturn.Clear();

            List<CombatEntity> lstEnemiesFound = GetListOfCombatEntity(TeamType.Enemy);
            for (int i = 0; i < lstEnemiesFound.Count; i++)
            {
                CombatEntity currEnemy = lstEnemiesFound[i];
                Weapon_OneHanded wpn_oh = currEnemy.PickupObject as Weapon_OneHanded;
                if (wpn_oh != null)
                {
                    Data_WeaponItem_OOS wpn_oos = wpn_oh.GetWeaponDataAsOOS();
                    _lstWeaponToReturn.Add(wpn_oos.enumWeapon);
                }
            }
            return _lstWeaponToReturn;
        }

        #endregion

    }
}
