// Stand-in for UnityEngine.Tilemaps and UnityEngine.Audio (Unity engine): the game only imports these namespaces, so each holds
// just its main type, empty, for the using directives to resolve.
namespace UnityEngine.Tilemaps
{
    public class Tilemap : Component
    {
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
