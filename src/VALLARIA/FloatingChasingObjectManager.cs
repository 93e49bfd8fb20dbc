/*
 * Two behaviours spawn chasing enemies and keep a looping sound alive while those enemies exist.
 * FloatingChasingObjectManager collects its child spawn points at Awake. SpawnOnAllPosition then
 * creates one random prefab per point, up to a cap counted over a static list shared by all
 * managers, and sets each entity's target mode and first state. It also links the entity back to
 * itself, so the entity's OnDestroy calls RemoveFromList. For ground-chasing entities whose class
 * name matches, the sound behaviour is handed the object: it starts one FMOD event for the first
 * object, mirrors game pause onto that event each frame, and stops it once none of its objects is
 * alive and active.
 */
using UnityEngine;

using System.Collections.Generic;
using NaughtyAttributes;

public class SoundEnableOnAndOffWhenGroundChasingExist : MonoBehaviour
{
    AudioSource _myAudioSource;

    /// <summary>
    /// True from the first EnableSound until Update finds no live object and stops the event.
    /// </summary>
    bool bEnable = false;
    [FMODUnity.EventRef][SerializeField] private string _sfx_ToPlay = string.Empty;

    public string _className = string.Empty;    private FMOD.Studio.EventInstance   _eventInstance;

    /// <summary>
    /// Objects that keep the sound going; destroyed entries compare equal to null through Unity's
    /// equality and are skipped by IsStillActive.
    /// </summary>
    private List<GameObject> lstGameObjects = new List<GameObject>();
    public void EnableSound(GameObject inGameObject)
    {
        // Only the first object of a run creates and starts an instance, and later ones just join
        // the list. Update clears the list when it stops the event, so the next call starts a
        // fresh instance.
        if( lstGameObjects.Count == 0)
        {
            _eventInstance = RCGAudio.instance.CreateEventInstance(_sfx_ToPlay);
            _eventInstance.start();
        }

        lstGameObjects.Add(inGameObject);
        bEnable = true;
    }

	void Start ()
    {
    }

    void Update()
    {
        if ( bEnable == true) // is enabled
        {
            // Stops with fade-out and resets once every listed object is destroyed or inactive.
            if( IsStillActive() == false ) // gameobject is not still there. might be destroy all
            {
                _eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                bEnable = false;
                lstGameObjects.Clear();
            }

            // A timeScale of zero counts as paused. The event is paused here and resumed in the
            // else branch once time runs again, and getPaused keeps each call from repeating every
            // frame.
            if( Time.timeScale == 0.0f && bEnable == true) // pause and playing sound
            {
                bool _paused = false;
                _eventInstance.getPaused(ref _paused);
                if (_paused == false)
                {
                    _eventInstance.setPaused(true);
                }
            }
            else // not pause timeScale not equal 0.0f
            {
                bool _paused = false;
                _eventInstance.getPaused(ref _paused);
                if( _paused == true)
                {
                    _eventInstance.setPaused(false);
                }
            }
        }
    }

    void OnDestroy()
    {
        // Stops the event only while one is running, so destroying this behaviour before any spawn
        // does nothing.
        if( bEnable == true)
        {
            _eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    /// <summary>
    /// Returns true as soon as one listed object is non-null and active itself; activeSelf ignores
    /// the state of its parents.
    /// </summary>
    bool IsStillActive()
    {
        for (int i = 0; i < lstGameObjects.Count; i++)
        {
            if (lstGameObjects[i] == null)
                continue;

            if (lstGameObjects[i].activeSelf == false)
                continue;

            return true;
        }

        return false;
    }
}



namespace VALLARIA
{
    public class FloatingChasingObjectManager : MonoBehaviour
    {
        /// <summary>
        /// Prefab pool drawn at random per spawn point; a point that draws a null entry spawns
        /// nothing.
        /// </summary>
        [SerializeField] GameObject[] _spawnableObjects;
        /// <summary>
        /// Filled in Awake from the children, inactive ones included; its order fixes which spawn
        /// point each loop index uses.
        /// </summary>
        FloatingChasingObjectSpawnPoints[] _AllSpawnPoints;

        /// <summary>
        /// Compared against the static list, so the cap holds over all managers' spawns together.
        /// With a cap of 6 and 4 live objects, a six-point call spawns only at the first two points
        /// that draw a non-null prefab.
        /// </summary>
        [SerializeField] int _maximumObjects = 6;
        /// <summary>
        /// Entities spawned by this manager only; each leaves through RemoveFromList when it is
        /// destroyed.
        /// </summary>
        List<FloatingChasingEntity> _lstCurrentlySpawned = new List<FloatingChasingEntity>();

        /// <summary>
        /// Static, so it is shared by all managers; destroyed entries stay in it until
        /// SpawnOnAllPosition prunes them.
        /// </summary>
        static List<GameObject> _currentObjects = new List<GameObject>();
        public static List<GameObject> currentObjects
        {
            get { return _currentObjects; }
        }

        /// <summary>
        /// SpawnAtSpawnPoints instantiates at each point; the other value instantiates at this
        /// manager's position, and ground-chasing entities then travel to their point.
        /// </summary>
        public enum HowToStart
        {
            SpawnAtSpawnPoints,
            SpawnHereThenMoveToSpawnPoints
        }
        public HowToStart _HowToStart;

        [BoxGroup("For SpawnHereThenMoveToSpawnPoints")]
        [SerializeField] float _Duration_Start;
        [BoxGroup("For SpawnHereThenMoveToSpawnPoints")]
        [SerializeField] float _Duration_MoveToSpawn;
        [BoxGroup("For SpawnHereThenMoveToSpawnPoints")]
        [SerializeField] float _Duration_WaitAtSpawnPoint;

        public SoundEnableOnAndOffWhenGroundChasingExist _SoundForChasing;

        /// <summary>
        /// Invoked once after each SpawnOnAllPosition call, even when nothing was spawned; OnRemove
        /// fires for each entity actually removed.
        /// </summary>
        public System.Action OnSpawn;
        public System.Action OnRemove;
        public void Awake()
        {
            // Passing true includes inactive children.
            _AllSpawnPoints = GetComponentsInChildren<FloatingChasingObjectSpawnPoints>(true);

            // Scene-wide lookup; a null result disables the sound hookup in SpawnOnAllPosition.
            _SoundForChasing = FindObjectOfType<SoundEnableOnAndOffWhenGroundChasingExist>();
        }

        public void Update()
        {
            
        }

        /// <summary>
        /// Splits the points by the mean of their x positions. Points at x 0, 2 and 7 give a mean
        /// of 3, so the first two target the leftmost player and the third the rightmost. A point
        /// exactly at the mean goes right.
        /// </summary>
        public void SetWhichToTargetBaseOnPosition()
        {
            if (_AllSpawnPoints == null || _AllSpawnPoints.Length <= 0)
            {
                Debug.LogWarning("no spawn points");
                return;
            }
                
            float fAverageXOfAllPoints = 0.0f;
            for (int i = 0; i < _AllSpawnPoints.Length; i++)
            {
                fAverageXOfAllPoints += _AllSpawnPoints[i].transform.position.x; 
            }
            fAverageXOfAllPoints = fAverageXOfAllPoints / _AllSpawnPoints.Length;

            for (int i = 0; i < _AllSpawnPoints.Length; i++)
            {
                if (_AllSpawnPoints[i].transform.position.x < fAverageXOfAllPoints)
                {
                    _AllSpawnPoints[i].mWhichToTarget = FloatingChasingEntity.WhichToTarget.MostLeftOfScreen;
                }
                else
                {
                    _AllSpawnPoints[i].mWhichToTarget = FloatingChasingEntity.WhichToTarget.MostRightOfScreen;
                }
            }
        }

        /// <summary>
        /// Destroys every active object in the shared list, including those of other managers.
        /// Unity defers Destroy to the end of the frame, so the list does not change during the
        /// loop; each entity's OnDestroy later removes it from its own manager.
        /// </summary>
        public void DestroyAllProjectiles()
        {
            // find destroy
            if (currentObjects != null)
            {
                for (int i = 0; i < currentObjects.Count; i++)
                {
                    GameObject go = currentObjects[i];
                    if (go == null) { continue; }
                    if (!go.activeSelf) { continue; }

                    Destroy(go);
                }
            }
        }

        [Button()]
        public void SpawnOnAllPosition()
        {
            // spawn
            for (int i = 0; i < _AllSpawnPoints.Length; i++)
            {
                Vector3 vecStart = Vector3.zero;
                if (_HowToStart == HowToStart.SpawnAtSpawnPoints)
                {
                    vecStart = _AllSpawnPoints[i].transform.position;
                }
                else
                {
                    vecStart = this.transform.position;
                }

                // Pruned on every iteration, so objects created earlier in this loop count toward
                // the cap and destroyed ones do not.
                currentObjects.RemoveAll((GameObject o) => o == null);

                // Drawn per point, so different points can get different prefabs.
                int iRandom = Random.Range(0, _spawnableObjects.Length);
                if (_maximumObjects > currentObjects.Count && _spawnableObjects[iRandom] != null)
                {
                    GameObject go = Instantiate(_spawnableObjects[iRandom], vecStart, Quaternion.identity);
                    currentObjects.Add(go);
                    FloatingChasingEntity entity = go.GetComponent<FloatingChasingEntity>();
                    entity.CallAwake();
                    // Copied from the point before the first state is chosen, so the FindTarget
                    // calls in that state read the point's mode.
                    entity.mWhichToTarget = _AllSpawnPoints[i].mWhichToTarget;
                    entity.SetSpawnBy(this);
                    _lstCurrentlySpawned.Add(entity);
                    // Ground-chasing entities start in their start-up state and store the point's
                    // position as the end of their move, even when they were instantiated at the
                    // manager's position.
                    if(entity is GroundChasingSteeringEntity)
                    {
                        entity.Fsm.ChangeState<FCO_GroundChasingAndSteering_Starting>();
                        ((GroundChasingSteeringEntity)entity)._vec3SpawnPoint = _AllSpawnPoints[i].transform.position;
                        // FMOD
                        if (_SoundForChasing != null && _SoundForChasing._className == entity.ClassName)
                        {
                            _SoundForChasing.EnableSound(entity.gameObject);
                        }
                    }
                    else
                    {
                    // Any other entity starts chasing right away.
                    entity.Fsm.ChangeState<FCO_MoveToTarget>();
                    }
                }
            }

            if (OnSpawn != null)
            {
                OnSpawn();
            }
        }

        public void RemoveFromList(FloatingChasingEntity inChasing)
        {
            // A false result means the entity was not in this manager's list; only a real removal
            // raises OnRemove.
            bool bSuccess = _lstCurrentlySpawned.Remove(inChasing);
            if( bSuccess == false)
            {
                Debug.LogWarning("FloatingChasingObjectManager: This cannot be removed. " + inChasing.name);
            }
            else if( OnRemove != null)
            {
                OnRemove();
            }
        }

        /// <summary>
        /// Counts this manager's live entities, not the shared static list.
        /// </summary>
        public int GetObjectCount()
        {
            return _lstCurrentlySpawned.Count;
        }
    }

}
