// Stand-in for the FMOD low-level and Studio API value types (FMOD for Unity): results, vectors, 3D attributes,
// playback and stop modes, and the two system handles the game reads.
namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }

    public struct System
    {
        public RESULT getVersion(out uint version)
        {
            // No FMOD library stands behind this: there is no version to report.
            version = 0;
            return RESULT.OK;
        }
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED,
        STOPPING
    }

    public struct CPU_USAGE
    {
    }

    public struct System
    {
        public RESULT getCPUUsage(out CPU_USAGE usage)
        {
            // Nothing is mixed, so no time is spent.
            usage = new CPU_USAGE();
            return RESULT.OK;
        }
    }
}
