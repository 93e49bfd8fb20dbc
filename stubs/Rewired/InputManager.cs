// Stand-in for Rewired.InputManager (Rewired input plug-in): the component of the "RewiredInput" prefab that holds the
// input configuration. The stand-in's players are always ready, so it only marks that Rewired was loaded.
namespace Rewired
{
    public class InputManager : UnityEngine.MonoBehaviour
    {
    }
}
