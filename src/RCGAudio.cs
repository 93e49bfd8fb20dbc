/*
 * Wraps the FMOD Unity runtime behind a persistent singleton and keeps a fallback that plays
 * one-shots from AudioBank assets through Unity AudioSources. Awake claims the instance and sets
 * usingFMOD. Start caches the studio and low-level systems and the SFX, music and voice buses,
 * then a coroutine waits for the FMOD runtime, loads the master bank and raises initialized, which
 * the music scripts poll before touching banks or music. On the fallback path, LoadAudioBank fills
 * two dictionaries from Resources: banks by name and event data by path, which the string one-shot
 * methods read to pick a random clip. Most other members forward to FMODUnity.RuntimeManager or
 * RuntimeUtils, several only while usingFMOD is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RCGAudio : MonoBehaviour, IAssetable
{
    private FMOD.Studio.System m_studioSystem = default;
    private FMOD.Studio.CPU_USAGE m_cpuUsage = default;
    private FMOD.System m_lowLevelSystem = default;
    private uint m_version = default;

    private FMOD.Studio.Bus m_sfxBus = default;
    private FMOD.Studio.Bus m_musicBus = default;
    private FMOD.Studio.Bus m_VOBus = default;
    
    /// <summary>
    /// The fallback lookup filled by LoadAudioBank maps each event path to its clip set; the first
    /// bank that registers a path keeps it.
    /// </summary>
    private Dictionary<string, AudioEventData> m_audioEventsData = new Dictionary<string, AudioEventData>();
    /// <summary>
    /// Fallback banks by name, so a bank is registered only once and UnloadAudioBank can find which
    /// paths to remove.
    /// </summary>
    private Dictionary<string, AudioBank> m_audioBanks = new Dictionary<string, AudioBank>();

    private const string kMasterBankName = "Master Bank";
    private const string kSfxBusName = "bus:/SFX_mix";
    private const string kMusicBusName = "bus:/Music_mix";
    private const string kVOBusName = "bus:/VO_mix";

    [SerializeField]
    private GameObject m_oneShotAudioSourcePrefab = null;

    #region Public Properties

    public static RCGAudio instance { get; private set; }

    /// <summary>
    /// Set only by WaitForFMODRuntimeManager after the master bank load is requested; MusicManager
    /// and the level music scripts wait on it.
    /// </summary>
    public bool initialized { get; private set; }

    /// <summary>
    /// When false, one-shots are played from the loaded audio banks through Unity audio sources instead of FMOD.
    /// </summary>
    public bool usingFMOD { get; private set; }

    #endregion // Public Properties


    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else if (instance != this)
        {
            Destroy(this);
        }

        // Runs on every Awake, including that of a duplicate about to be destroyed.
        usingFMOD = true;
    }

    private void Start()
    {
        if (!initialized)
        {
            m_studioSystem = FMODUnity.RuntimeManager.StudioSystem;
            m_studioSystem.getCPUUsage(out m_cpuUsage);
            m_lowLevelSystem = FMODUnity.RuntimeManager.LowlevelSystem;
            m_lowLevelSystem.getVersion(out m_version);

            StartCoroutine(WaitForFMODRuntimeManager());
        }

        // The bus handles are fetched here without waiting for the coroutine, and the volume
        // setters at the end of the class use these cached handles.
        m_sfxBus = GetBus(kSfxBusName);
        m_musicBus = GetBus(kMusicBusName);
        m_VOBus = GetBus(kVOBusName);
    }

    IEnumerator WaitForFMODRuntimeManager()
    {
        Debug.Log("Start WaitForFMODRuntimeManager");

        // Checks once per frame and logs each frame it has to wait.
        while (!FMODUnity.RuntimeManager.IsInitialized)
        {
            Debug.Log("Still waiting for FMOD Runtime Manager");
            yield return null;
        }

        Debug.Log("FMOD Runtime Manager is initialized");

        // The master bank is requested before initialized is raised, so scripts that wait on the
        // flag find it already requested.
        LoadBank(kMasterBankName);

        initialized = true;
    }

    /// <summary>
    /// Overload for callers that keep the returned source in a ref variable; on the FMOD branch
    /// null is written back.
    /// </summary>
    public void PlayOneShot(string path, ref AudioSource _source, Vector3 position = new Vector3())
    {
        _source = PlayOneShot(path, position);
    }

    public AudioSource PlayOneShot(string path, Vector3 position = new Vector3())
    {
        AudioSource source = null;

        // A null or empty path returns null without logging.
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        if (usingFMOD == true)
        {
            // The FMOD runtime creates, starts and releases the one-shot itself, so no AudioSource
            // is returned on this branch.
            FMODUnity.RuntimeManager.PlayOneShot(path, position);
        }
        else if (m_oneShotAudioSourcePrefab != null)
        {
            // The fallback needs a registered path with at least one clip; otherwise it only logs
            // a warning.
            if (m_audioEventsData.ContainsKey(path) &&
                m_audioEventsData[path].m_clips != null &&
                m_audioEventsData[path].m_clips.Length > 0)
            {
                // Each call spawns a fresh copy of the prefab at the requested position.
                GameObject oneShotGo = Object.Instantiate(m_oneShotAudioSourcePrefab, position, Quaternion.identity);
                AudioSource oneShotAudioSource = oneShotGo.GetComponent<AudioSource>();
                // Random.Range with int arguments excludes the upper bound, so with 3 clips the
                // index is 0, 1 or 2.
                int randomClip = Random.Range(0, m_audioEventsData[path].m_clips.Length);
                oneShotAudioSource.PlayOneShot(m_audioEventsData[path].m_clips[randomClip]);
                source = oneShotAudioSource;
            }
            else
            {
                Debug.LogWarning("Unable to find Audio Clip \"" + path + "\"");
            }
        }
        else
        {
            Debug.LogError("One Shot Audio Source Prefab is null.");
        }

        return source;
    }

    /// <summary>
    /// The Guid overload does nothing without FMOD, since the fallback dictionaries are keyed by
    /// path.
    /// </summary>
    public void PlayOneShot(System.Guid guid, Vector3 position = new Vector3())
    {
        if (usingFMOD == true)
        {
            FMODUnity.RuntimeManager.PlayOneShot(guid, position);
        }
    }

    public void PlayOneShotAttached(string path, GameObject go)
    {
        // Unlike PlayOneShot, an empty path here is logged as an error.
        if (string.IsNullOrEmpty(path))
        {
            Debug.LogError("Path was Null or Empty.");
            return;
        }

        if (usingFMOD == true)
        {
            FMODUnity.RuntimeManager.PlayOneShotAttached(path, go);
        }
        else if (m_oneShotAudioSourcePrefab != null)
        {
            if (m_audioEventsData.ContainsKey(path) &&
                m_audioEventsData[path].m_clips != null &&
                m_audioEventsData[path].m_clips.Length > 0)
            {
                GameObject oneShotGo = Object.Instantiate(m_oneShotAudioSourcePrefab);
                // Parented at local zero so the sound follows the target object.
                oneShotGo.transform.SetParent(go.transform);
                oneShotGo.transform.localPosition = Vector3.zero;
                AudioSource oneShotAudioSource = oneShotGo.GetComponent<AudioSource>();
                int randomClip = Random.Range(0, m_audioEventsData[path].m_clips.Length);
                oneShotAudioSource.PlayOneShot(m_audioEventsData[path].m_clips[randomClip]);
            }
            else
            {
                Debug.LogWarning("Unable to find Audio Clip \"" + path + "\"");
            }
        }
        else
        {
            Debug.LogError("One Shot Audio Source Prefab is null.");
        }
    }

    public void PlayOneShotAttached(System.Guid guid, GameObject go)
    {
        if (usingFMOD == true)
        {
            FMODUnity.RuntimeManager.PlayOneShotAttached(guid, go);
        }
    }

    /// <summary>
    /// Asks only the FMOD runtime, so AudioBank clips are not consulted.
    /// </summary>
    public float GetAudioLength(string path)
    {
        float length = FMODUnity.RuntimeManager.GetLength(path);
        return length;
    }
    
    public FMOD.Studio.EventInstance CreateEventInstance(string path)
    {
        FMOD.Studio.EventInstance eventInstance = FMODUnity.RuntimeManager.CreateInstance(path);
        return eventInstance;
    }

    /// <summary>
    /// Returns a new instance for the caller to start, stop and release; MusicManager and
    /// PanDownAudioPlayer hold the handles they get here.
    /// </summary>
    public FMOD.Studio.EventInstance CreateEventInstance(System.Guid guid)
    {
        FMOD.Studio.EventInstance eventInstance = FMODUnity.RuntimeManager.CreateInstance(guid);
        return eventInstance;
    }

    public FMOD.Studio.EventDescription GetEventDescription(string path)
    {
        FMOD.Studio.EventDescription eventDescription = FMODUnity.RuntimeManager.GetEventDescription(path);
        return eventDescription;
    }

    public FMOD.Studio.EventDescription GetEventDescription(System.Guid guid)
    {
        FMOD.Studio.EventDescription eventDescription = FMODUnity.RuntimeManager.GetEventDescription(guid);
        return eventDescription;
    }

    /// <summary>
    /// Binds the instance's 3D position to the transform and rigidbody so it follows them, and is
    /// skipped without FMOD.
    /// </summary>
    public void AttachInstanceToGameObject(FMOD.Studio.EventInstance eventInstance, Transform goTransform, Rigidbody goRigidBody)
    {
        if (usingFMOD == true)
        {
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(eventInstance, goTransform, goRigidBody);
        }
    }

    public void AttachInstanceToGameObject(FMOD.Studio.EventInstance eventInstance, Transform goTransform, Rigidbody2D goRigidBody2D)
    {
        if (usingFMOD == true)
        {
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(eventInstance, goTransform, goRigidBody2D);
        }
    }

    public void DetachInstanceFromGameObject(FMOD.Studio.EventInstance eventInstance)
    {
        if (usingFMOD == true)
        {
            FMODUnity.RuntimeManager.DetachInstanceFromGameObject(eventInstance);
        }
    }

    /// <summary>
    /// Pauses or unpauses everything playing through the FMOD runtime, music included, and does
    /// nothing on the fallback path.
    /// </summary>
    public void PauseAllEvents(bool paused)
    {
        if (usingFMOD == true)
        {
            FMODUnity.RuntimeManager.PauseAllEvents(paused);
        }
    }

    public void MuteAllEvents(bool muted)
    {
        if (usingFMOD == true)
        {
            FMODUnity.RuntimeManager.MuteAllEvents(muted);
        }
    }

    public void LoadAudioBank(string bankName, bool loadSamples = false)
    {
        if (string.IsNullOrEmpty(bankName))
        {
            Debug.LogError("Bank Name was Null or Empty.");
            return;
        }

        // With FMOD, the bank name goes straight to the runtime and the dictionaries below are
        // untouched.
        if (usingFMOD == true)
        {
            LoadBank(bankName, loadSamples);
        }
        else
        {
            // The Resources path is the bank name prefixed with AudioData and a backslash; for
            // example, "music" gives AudioData\music.
            AudioBank audioBank = Resources.Load("AudioData\\" + bankName) as AudioBank;
            if (audioBank != null)
            {
                // A bank that is already registered only produces a warning, so its events are not
                // registered twice.
                if (!m_audioBanks.ContainsKey(bankName))
                {
                    m_audioBanks.Add(bankName, audioBank);
                    if (audioBank.m_audioEvents != null && audioBank.m_audioEvents.Length > 0)
                    {
                        for (int i = 0; i < audioBank.m_audioEvents.Length; ++i)
                        {
                            // Entries with no clips are skipped, so only entries with something to
                            // play are registered.
                            if (audioBank.m_audioEvents[i].m_clips != null &&
                                audioBank.m_audioEvents[i].m_clips.Length > 0)
                            {
                                // When two banks share a path, the entry from the first bank stays
                                // and a warning is logged.
                                if (!m_audioEventsData.ContainsKey(audioBank.m_audioEvents[i].m_path))
                                {
                                    m_audioEventsData.Add(audioBank.m_audioEvents[i].m_path, audioBank.m_audioEvents[i]);
                                }
                                else
                                {
                                    Debug.LogWarning("Audio Event Data already exists for \"" + audioBank.m_audioEvents[i].m_path + "\".");
                                }
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("Audio Bank \"" + bankName + "\" already loaded.");
                }
            }
            else
            {
                Debug.LogError("Unable to find Audio Bank \"" + bankName + "\".");
            }
        }
    }

    public void UnloadAudioBank(string bankName)
    {
        if (string.IsNullOrEmpty(bankName))
        {
            Debug.LogError("Bank Name was Null or Empty.");
            return;
        }

        if (usingFMOD == true)
        {
            UnloadBank(bankName);
        }
        else
        {
            if (m_audioBanks.ContainsKey(bankName))
            {
                AudioBank audioBank = m_audioBanks[bankName];
                // Paths missing from the dictionary, such as clip-less entries that were never
                // added, are passed over by the ContainsKey check.
                if(audioBank.m_audioEvents != null && audioBank.m_audioEvents.Length > 0)
                {
                    for(int i = 0; i < audioBank.m_audioEvents.Length; ++i)
                    {
                        if (m_audioEventsData.ContainsKey(audioBank.m_audioEvents[i].m_path))
                        {
                            m_audioEventsData.Remove(audioBank.m_audioEvents[i].m_path);
                        }
                    }
                }
                m_audioBanks.Remove(bankName);
            }
            else
            {
                Debug.LogWarning("Audio Bank \"" + bankName + "\" is not currently loaded.");
            }
        }
    }

    /// <summary>
    /// Both private LoadBank overloads and UnloadBank check usingFMOD again and do nothing when it
    /// is false.
    /// </summary>
    private void LoadBank(string bankName, bool loadSamples = false)
    {
        if (usingFMOD == true)
        {
            FMODUnity.RuntimeManager.LoadBank(bankName, loadSamples);
        }
    }

    private void LoadBank(TextAsset bankName, bool loadSamples = false)
    {
        if (usingFMOD == true)
        {
            FMODUnity.RuntimeManager.LoadBank(bankName, loadSamples);
        }
    }

    private void UnloadBank(string bankName)
    {
        if (usingFMOD == true)
        {
            FMODUnity.RuntimeManager.UnloadBank(bankName);
        }
    }

    /// <summary>
    /// Looks up a bus by path, such as bus:/Music_mix; Start uses this for the three cached buses.
    /// </summary>
    public FMOD.Studio.Bus GetBus(string path)
    {
        FMOD.Studio.Bus bus = FMODUnity.RuntimeManager.GetBus(path);
        return bus;
    }

    public FMOD.Studio.VCA GetVCA(string path)
    {
        FMOD.Studio.VCA vca = FMODUnity.RuntimeManager.GetVCA(path);
        return vca;
    }
    #region Helper Functions
    /// <summary>
    /// Helper functions around wrappers to make using FMOD API a bit more Pythonesque
    /// </summary>

    public FMOD.VECTOR ToFMODVector(Vector3 vec)
    {
        FMOD.VECTOR result = FMODUnity.RuntimeUtils.ToFMODVector(vec);
        return result;
    }

    public FMOD.ATTRIBUTES_3D To3DAttributes(Vector3 pos)
    {
        FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(pos);
        return attributes;
    }

    public FMOD.ATTRIBUTES_3D To3DAttributes(Transform transform)
    {
        FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(transform);
        return attributes;
    }

    public FMOD.ATTRIBUTES_3D To3DAttributes(Transform transform, Rigidbody rigidbody = null)
    {
        FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(transform, rigidbody);
        return attributes;
    }

    public FMOD.ATTRIBUTES_3D To3DAttributes(GameObject go, Rigidbody goRigidbody = null)
    {
        FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(go, goRigidbody);
        return attributes;
    }

    public System.Guid PathToGUID(string path)
    {
        System.Guid guid = FMODUnity.RuntimeManager.PathToGUID(path);
        return guid;
    }
    #endregion Helper Functions

    /// <summary>
    /// Volumes go to the buses cached in Start, so these setters should run after Start.
    /// </summary>
    public void SetSfxBusVolume(float volume)
    {
        m_sfxBus.setVolume(volume);
    }

    public void SetMusicBusVolume(float volume)
    {
        m_musicBus.setVolume(volume);
    }

    public void SetVOBusVolume(float volume)
    {
        m_VOBus.setVolume(volume);
    }
}
