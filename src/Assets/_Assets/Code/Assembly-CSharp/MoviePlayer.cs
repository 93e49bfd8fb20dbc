/*
 * Drives one VideoPlayer, found on the same object or added to it, to play a file by URL onto the
 * near plane of a given camera. Awake turns off autoplay and looping and subscribes to the
 * end-of-playback callback, and OnDestroy unsubscribes. Play picks the file's own sound or, when
 * an event name is given, mutes the file and starts that event through MusicManager.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

namespace quaveLia
{
    // Plays a movie file through a VideoPlayer onto a camera and says when it has reached its end.
    public class MoviePlayer : MonoBehaviour
    {
        [SerializeField]
        private VideoPlayer _videoPlayer;

        /// <summary>
        /// Raised from loopPointReached; with looping turned off in Awake, this happens when the
        /// movie ends.
        /// </summary>
        public event Action OnMovieCompleted;

        // _audioEvent: an FMOD event to play as the movie's sound instead of its own track (empty for none).
        public void Play(string _moviePath, Camera _targetCamera, string _audioEvent)
        {
            VideoPlayer player = GetVideoPlayer();
            player.source = VideoSource.Url;
            player.url = _moviePath;
            // The frames are drawn straight onto the camera, with no render texture needed.
            player.renderMode = VideoRenderMode.CameraNearPlane;
            player.targetCamera = _targetCamera;
            // SetVolume changes audio track 0 only under Direct output; with None there is no
            // track sound for it to change.
            player.audioOutputMode = string.IsNullOrEmpty(_audioEvent) ? VideoAudioOutputMode.Direct : VideoAudioOutputMode.None;
            player.Play();

            if (!string.IsNullOrEmpty(_audioEvent))
            {
                MusicManager.instance.SwitchLevelMusic(_audioEvent, 0f);
            }
        }

        public void Stop()
        {
            GetVideoPlayer().Stop();
        }

        public void SetVolume(float _volume)
        {
            GetVideoPlayer().SetDirectAudioVolume(0, _volume);
        }

        private VideoPlayer GetVideoPlayer()
        {
            // Cached after the first lookup. Awake calls this first, so the component exists
            // before Play or Stop.
            if (_videoPlayer == null)
            {
                _videoPlayer = GetComponent<VideoPlayer>();
                if (_videoPlayer == null)
                {
                    _videoPlayer = gameObject.AddComponent<VideoPlayer>();
                }
            }
            return _videoPlayer;
        }

        private void OnLoopPointReached(VideoPlayer _source)
        {
            if (OnMovieCompleted != null)
            {
                OnMovieCompleted();
            }
        }

        private void Awake()
        {
            VideoPlayer player = GetVideoPlayer();
            player.playOnAwake = false;
            player.isLooping = false;
            // Subscribed once here; OnDestroy removes it again.
            player.loopPointReached += OnLoopPointReached;
        }

        private void OnDestroy()
        {
            if (_videoPlayer != null)
            {
                _videoPlayer.loopPointReached -= OnLoopPointReached;
            }
        }
    }
}
