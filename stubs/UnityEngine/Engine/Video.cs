// Stand-in for UnityEngine.Video (Unity engine): a VideoPlayer plays nothing but keeps time; every movie lasts
// VideoPlayer.movieSeconds (default 1s), after which loopPointReached fires and the player stops unless it loops;
// playOnAwake starts it on its first active frame.
namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        // How long every movie lasts, in seconds (the host or a test may change it).
        public static double movieSeconds = 1.0;

        private static readonly EngineSet<VideoPlayer> s_All = new EngineSet<VideoPlayer>(Advance);

        // Playback state and listeners are not copied to a clone.
        [System.NonSerialized] private bool m_Preparing;
        [System.NonSerialized] private bool m_Playing;
        [System.NonSerialized] private bool m_Awoken;

        [field: System.NonSerialized] public event EventHandler loopPointReached;
        [field: System.NonSerialized] public event EventHandler prepareCompleted;

        public string url { get; set; }
        public VideoSource source { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public Renderer targetMaterialRenderer { get; set; }
        public string targetMaterialProperty { get; set; }
        public Camera targetCamera { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public ushort controlledAudioTrackCount { get; set; }
        /// <summary>
        /// Setting time only stores the value, whereas Unity seeks the clip to it.
        /// </summary>
        [field: System.NonSerialized] public double time { get; set; }
        [field: System.NonSerialized] public bool isPrepared { get; private set; }
        public bool isPlaying => m_Playing;

        /// <summary>
        /// This and the next two audio methods are empty and ignore their arguments, where Unity
        /// would route, mute or set the volume of the track's sound.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
        }

        // Preparation completes on the next frame.
        public void Prepare()
        {
            if (!isPrepared)
            {
                m_Preparing = true;
            }
        }

        public void Play()
        {
            Prepare();
            m_Playing = true;
        }

        public void Pause()
        {
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Preparing = false;
            isPrepared = false;
            time = 0.0;
        }

        internal override void OnAttached()
        {
            s_All.Add(this);
        }

        internal override void OnDetached()
        {
            s_All.Remove(this);
        }

        private static void Advance()
        {
            foreach (VideoPlayer v in s_All.Live())
            {
                if (v.isActiveAndEnabled)
                {
                    if (!v.m_Awoken && v.playOnAwake)
                    {
                        v.Play();
                    }
                    v.m_Awoken = true;
                    v.Step(Time.unscaledDeltaTime);
                }
            }
        }

        private void Step(float dt)
        {
            if (m_Preparing)
            {
                m_Preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
                return;
            }
            if (!m_Playing || !isPrepared)
            {
                return;
            }
            // Time advances by unscaled frame time alone, since no clip is decoded and no real
            // length or frame rate plays a part.
            time += dt;
            if (time >= movieSeconds)
            {
                time = isLooping ? time - movieSeconds : movieSeconds;
                m_Playing = isLooping;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
