// Stand-in for FMOD.Studio.Bus and FMOD.Studio.VCA (FMOD for Unity): mixer handles fetched by path.
// A bus keeps the volume set on it; every handle to the same path shares it.
namespace FMOD.Studio
{
    internal class BusState
    {
        public string Path;
        public float Volume = 1f;
    }

    public struct Bus
    {
        internal BusState State;

        internal Bus(BusState state)
        {
            State = state;
        }

        public RESULT setVolume(float volume)
        {
            if (State == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            State.Volume = volume;
            return RESULT.OK;
        }

        /// <summary>
        /// finalvolume ignores parent buses and VCAs, which FMOD folds in.
        /// </summary>
        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = State != null ? State.Volume : 0f;
            finalvolume = FMODUnity.RuntimeManager.Muted ? 0f : volume;
            return State != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    public struct VCA
    {
        internal string Path;

        internal VCA(string path)
        {
            Path = path;
        }
    }
}
