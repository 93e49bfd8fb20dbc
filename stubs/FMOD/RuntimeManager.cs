// Stand-in for FMODUnity.RuntimeManager (FMOD for Unity): the entry to the sound device. Banks load by name, events
// are created by path or GUID, buses are fetched by path. Nothing is heard; what played is kept for the host and tests
// in PlayedOneShots and StartedEvents, and HasBankLoaded tells which banks are loaded.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static readonly List<string> PlayedOneShots = new List<string>();
        public static readonly List<string> StartedEvents = new List<string>();

        private static readonly HashSet<string> _banks = new HashSet<string>();
        private static readonly Dictionary<string, BusState> _buses = new Dictionary<string, BusState>();
        private static readonly Dictionary<Guid, string> _paths = new Dictionary<Guid, string>();
        private static readonly Dictionary<string, int> _lengths = new Dictionary<string, int>();
        private static readonly List<EventState> _live = new List<EventState>();
        private static bool _paused;

        internal static bool Muted;

        static RuntimeManager()
        {
            PlayerLoopDriver.FrameUpdate += Advance;
            PlayerLoopDriver.SceneReset += Clear;
        }

        public static FMOD.Studio.System StudioSystem
        {
            // Gives a new empty handle on each call, unlike FMOD for Unity, which returns its one
            // initialized Studio system.
            get { return new FMOD.Studio.System(); }
        }

        public static FMOD.System LowlevelSystem
        {
            get { return new FMOD.System(); }
        }

        // The stand-in device is ready at once.
        public static bool IsInitialized
        {
            get { return true; }
        }

        public static void LoadBank(string bankName, bool loadSamples = false)
        {
            // Only records the name and ignores loadSamples, whereas FMOD for Unity reads and
            // loads the bank file.
            _banks.Add(bankName);
        }

        public static void LoadBank(TextAsset asset, bool loadSamples = false)
        {
            _banks.Add(asset.name);
        }

        public static void UnloadBank(string bankName)
        {
            _banks.Remove(bankName);
        }

        public static bool HasBankLoaded(string loadedBank)
        {
            return _banks.Contains(loadedBank);
        }

        public static Guid PathToGUID(string path)
        {
            // A stable GUID per path, remembered so that the GUID leads back to its path.
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(path));
            Guid guid = new Guid(hash);
            _paths[guid] = path;
            return guid;
        }

        public static EventInstance CreateInstance(string path)
        {
            EventState state = new EventState { Path = path };
            _live.Add(state);
            return new EventInstance(state);
        }

        public static EventInstance CreateInstance(Guid guid)
        {
            return CreateInstance(PathOf(guid));
        }

        public static EventDescription GetEventDescription(string path)
        {
            return new EventDescription(path);
        }

        public static EventDescription GetEventDescription(Guid guid)
        {
            return new EventDescription(PathOf(guid));
        }

        // Length in seconds of the event at path: 0 unless the host or a test gave it one with SetEventLength.
        public static float GetLength(string path)
        {
            return LengthOf(path) / 1000f;
        }

        public static void SetEventLength(string path, int milliseconds)
        {
            _lengths[path] = milliseconds;
        }

        public static void PlayOneShot(string path, Vector3 position)
        {
            // The position is ignored and no instance is made, whereas FMOD for Unity creates,
            // places, starts and releases one.
            PlayedOneShots.Add(path);
        }

        public static void PlayOneShot(Guid guid, Vector3 position)
        {
            PlayOneShot(PathOf(guid), position);
        }

        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
            // The object is ignored here; FMOD for Unity attaches the new instance to it.
            PlayedOneShots.Add(path);
        }

        public static void PlayOneShotAttached(Guid guid, GameObject gameObject)
        {
            PlayOneShotAttached(PathOf(guid), gameObject);
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody)
        {
            if (instance.State != null)
            {
                instance.State.AttachedTo = transform;
                instance.State.AttachedBody = rigidBody;
                instance.State.AttachedBody2D = null;
                Follow(instance.State);
            }
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody2D rigidBody2D)
        {
            if (instance.State != null)
            {
                instance.State.AttachedTo = transform;
                instance.State.AttachedBody = null;
                instance.State.AttachedBody2D = rigidBody2D;
                Follow(instance.State);
            }
        }

        public static void DetachInstanceFromGameObject(EventInstance instance)
        {
            if (instance.State != null)
            {
                instance.State.AttachedTo = null;
                instance.State.AttachedBody = null;
                instance.State.AttachedBody2D = null;
            }
        }

        public static void PauseAllEvents(bool paused)
        {
            // Only sets a flag that stops timelines from advancing, and an instance's getPaused
            // does not show it; FMOD for Unity pauses the master bus.
            _paused = paused;
        }

        public static void MuteAllEvents(bool muted)
        {
            Muted = muted;
        }

        public static Bus GetBus(string path)
        {
            BusState state;
            if (!_buses.TryGetValue(path, out state))
            {
                state = new BusState { Path = path };
                _buses[path] = state;
            }
            return new Bus(state);
        }

        public static VCA GetVCA(string path)
        {
            return new VCA(path);
        }

        internal static void OnStarted(EventState state)
        {
            StartedEvents.Add(state.Path);
        }

        internal static int LengthOf(string path)
        {
            int length;
            return _lengths.TryGetValue(path, out length) ? length : 0;
        }

        private static string PathOf(Guid guid)
        {
            string path;
            return _paths.TryGetValue(guid, out path) ? path : guid.ToString("B");
        }

        // Once a frame: playing events move along their timeline and attached events follow their object.
        private static void Advance()
        {
            _live.RemoveAll(s => !s.Alive);
            foreach (EventState state in _live)
            {
                if (state.State == PLAYBACK_STATE.PLAYING && !state.Paused && !_paused)
                {
                    state.TimelineSeconds += Time.unscaledDeltaTime;
                }
                else if (state.State == PLAYBACK_STATE.STOPPING)
                {
                    state.State = PLAYBACK_STATE.STOPPED;
                }
                Follow(state);
            }
        }

        private static void Follow(EventState state)
        {
            if (state.AttachedTo == null)
            {
                return;
            }
            state.Attributes = state.AttachedBody2D != null
                ? RuntimeUtils.To3DAttributes2D(state.AttachedTo, state.AttachedBody2D)
                : RuntimeUtils.To3DAttributes(state.AttachedTo, state.AttachedBody);
        }

        private static void Clear()
        {
            PlayedOneShots.Clear();
            StartedEvents.Clear();
            _banks.Clear();
            _buses.Clear();
            _paths.Clear();
            _lengths.Clear();
            _live.Clear();
            _paused = false;
            Muted = false;
        }
    }
}
