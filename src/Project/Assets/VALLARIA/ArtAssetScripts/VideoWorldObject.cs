/*
 * Plays a movie from StreamingAssets onto a SpriteRenderer's material, with its sound sent to this
 * object's AudioSource. The video pauses while the game is paused, and the GameObject is destroyed
 * when playback reaches the end. Start configures the VideoPlayer and subscribes to
 * loopPointReached before calling Play; Update checks GameState every frame and passes the result
 * to PauseVideo.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Video;


    public class VideoWorldObject : MonoBehaviour
    {
        [SerializeField] private VideoPlayer m_VideoPlayer;
        [SerializeField] private SpriteRenderer m_SpriteRenderer;
        [SerializeField] private string m_MovieFileName;

        private string StreamingAssetsMoviePath
        {
            // A file name of "Intro" resolves to streamingAssetsPath/Movies/Intro.mp4; ".mp4" is
            // always appended, so the name is set without an extension.
            get { return Path.Combine(Application.streamingAssetsPath, Path.Combine("Movies", m_MovieFileName+".mp4")); }
        }      

        public void PauseVideo(bool pause)
        {
            // Both branches check isPlaying, so calling this every frame issues Pause or Play only
            // when the state actually has to change.
            if (pause && m_VideoPlayer.isPlaying)
            {
                m_VideoPlayer.Pause();
            }
            else if (!pause && !m_VideoPlayer.isPlaying)
            {
                m_VideoPlayer.Play();
            }
        }

        private void OnDestroyThisObject(VideoPlayer videoPlayer)
        {
            // Unsubscribes before destroying so the handler is not left registered on the player.
            m_VideoPlayer.loopPointReached -= OnDestroyThisObject;
            Destroy(this.gameObject);
        }

        private void Start()
        {            
            m_VideoPlayer.playOnAwake = false;
            m_VideoPlayer.renderMode = VideoRenderMode.MaterialOverride;
            m_VideoPlayer.targetMaterialRenderer = m_SpriteRenderer;
            m_VideoPlayer.targetMaterialProperty = "_MainTex";
            m_VideoPlayer.source = VideoSource.Url;
            m_VideoPlayer.url = StreamingAssetsMoviePath;        

            m_VideoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            var source = GetComponent<AudioSource>();
            // Audio goes out on track 0 to the AudioSource on this GameObject; all routing is set
            // before Play is called.
            m_VideoPlayer.controlledAudioTrackCount = 1;
            m_VideoPlayer.EnableAudioTrack(0, true);
            m_VideoPlayer.SetTargetAudioSource(0, source);

            m_VideoPlayer.loopPointReached += OnDestroyThisObject;

            m_VideoPlayer.Play();
        }

        private void Update()
        {
            PauseVideo(GameState.CurrentState == GameStates.Paused);
        }
    }
