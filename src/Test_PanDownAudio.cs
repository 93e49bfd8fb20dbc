/*
 * A persistent singleton that plays one FMOD event attached to its own transform and rigidbody.
 * PlayPanDownSFX creates and starts a new instance, StopPanDownSFX lets it fade out, and DestroyMe
 * releases it, so callers use them in that order.
 */
using UnityEngine;

public class PanDownAudioPlayer : MonoBehaviour
{
    [SerializeField]
    [FMODUnity.EventRef]
    private string m_panDownSFXEventPath;

    private FMOD.Studio.EventInstance m_panDownSFXEvent;

    private const string kIntroBank = "intro";

    private Rigidbody m_rigidBody = null;

    public static PanDownAudioPlayer instance { get; private set; }


    private void Awake()
    {

        if (instance == null)
        {
            instance = this;
            m_rigidBody = GetComponent<Rigidbody>();

            DontDestroyOnLoad(this.gameObject);
        }
        else if (this !=  instance)
        {
            Destroy(this);
        }

    }

    public void PlayPanDownSFX()
    {

        // Each call overwrites the stored handle, so only the latest instance can later be stopped
        // or released.
        m_panDownSFXEvent = RCGAudio.instance.CreateEventInstance(m_panDownSFXEventPath);
        m_panDownSFXEvent.start();
        RCGAudio.instance.AttachInstanceToGameObject(m_panDownSFXEvent, transform, m_rigidBody);

        
    }

    public void StopPanDownSFX()
    {

        m_panDownSFXEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

    }

    public void DestroyMe()
    {

        m_panDownSFXEvent.release();
    }

}
