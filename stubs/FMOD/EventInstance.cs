// Stand-in for FMOD.Studio.EventInstance and FMOD.Studio.EventDescription (FMOD for Unity): handles to a playing
// event. Nothing is heard; the instance keeps its state (playing, paused, volume, parameters, 3D position,
// timeline) so the game reads back what it set. A started event plays until stopped.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD.Studio
{
    // What a handle points at. Copies of an EventInstance share it, as copies of a real handle do.
    internal class EventState
    {
        public string Path;
        public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
        public bool Paused;
        public bool Released;
        public float Volume = 1f;
        public float TimelineSeconds;
        public ATTRIBUTES_3D Attributes;
        public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
        public Transform AttachedTo;
        public Rigidbody AttachedBody;
        public Rigidbody2D AttachedBody2D;

        // A released event is destroyed once it has stopped; its handle is then no longer valid.
        public bool Alive
        {
            get { return !(Released && State == PLAYBACK_STATE.STOPPED); }
        }
    }

    public struct EventInstance
    {
        internal EventState State;

        internal EventInstance(EventState state)
        {
            State = state;
        }

        private bool Valid
        {
            get { return State != null && State.Alive; }
        }

        public bool hasHandle()
        {
            return State != null;
        }

        public void clearHandle()
        {
            State = null;
        }

        public RESULT start()
        {
            if (!Valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            State.State = PLAYBACK_STATE.PLAYING;
            State.TimelineSeconds = 0f;
            FMODUnity.RuntimeManager.OnStarted(State);
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (!Valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            // A fade-out stop lasts until the next update, as FMOD processes it then.
            State.State = mode == STOP_MODE.ALLOWFADEOUT && State.State == PLAYBACK_STATE.PLAYING ? PLAYBACK_STATE.STOPPING : PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (!Valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            State.Released = true;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = Valid ? State.State : PLAYBACK_STATE.STOPPED;
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setPaused(bool paused)
        {
            if (!Valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            State.Paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = Valid && State.Paused;
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume)
        {
            if (!Valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            State.Volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = Valid ? State.Volume : 0f;
            finalvolume = FMODUnity.RuntimeManager.Muted ? 0f : volume;
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterValue(string name, float value)
        {
            if (!Valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            State.Parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!Valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            State.Attributes = attributes;
            return RESULT.OK;
        }

        public RESULT getTimelinePosition(out int position)
        {
            position = Valid ? (int)(State.TimelineSeconds * 1000f) : 0;
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = new EventDescription(Valid ? State.Path : null);
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    public struct EventDescription
    {
        internal string Path;

        internal EventDescription(string path)
        {
            Path = path;
        }

        public RESULT getPath(out string path)
        {
            path = Path;
            return Path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getLength(out int length)
        {
            length = Path != null ? FMODUnity.RuntimeManager.LengthOf(Path) : 0;
            return Path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }
}

// Two callers (FloatingChasingObjectManager, NOIZE_GuitarStringManager) write getPaused(ref bool); C# cannot overload
// out against ref, so that form is an extension in the global namespace (one of them imports no FMOD namespace).
public static class FMODEventInstanceRefExtensions
{
    public static FMOD.RESULT getPaused(this FMOD.Studio.EventInstance instance, ref bool paused)
    {
        return instance.getPaused(out paused);
    }
}
