// Stand-in for Cinemachine.CinemachineVirtualCameraBase (Cinemachine): a virtual camera that computes a CameraState
// each frame for the brain.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        internal abstract CameraState ComputeState();
    }
}
