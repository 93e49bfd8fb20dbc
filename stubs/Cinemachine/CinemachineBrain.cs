// Stand-in for Cinemachine.CinemachineBrain (Cinemachine): sits on the output camera and, each LateUpdate while
// enabled, places it where the live virtual camera (the first active, enabled one) says, after that camera's
// extensions have run.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
        static readonly CinemachineCore.Stage[] stages =
        {
            CinemachineCore.Stage.Body, CinemachineCore.Stage.Aim, CinemachineCore.Stage.Noise, CinemachineCore.Stage.Finalize
        };

        void LateUpdate()
        {
            CinemachineVirtualCameraBase vcam = null;
            // Takes the first active camera that FindObjectsOfType returns, unlike Cinemachine,
            // which picks the camera by priority and blends between cameras.
            foreach (CinemachineVirtualCameraBase candidate in FindObjectsOfType<CinemachineVirtualCameraBase>())
            {
                if (candidate.isActiveAndEnabled)
                {
                    vcam = candidate;
                    break;
                }
            }
            if (vcam == null)
            {
                return;
            }

            CameraState state = vcam.ComputeState();
            CinemachineExtension[] extensions = vcam.GetComponents<CinemachineExtension>();
            foreach (CinemachineCore.Stage stage in stages)
            {
                foreach (CinemachineExtension extension in extensions)
                {
                    if (extension.enabled)
                    {
                        extension.InvokePostPipelineStageCallback(vcam, stage, ref state, Time.deltaTime);
                    }
                }
            }

            transform.position = state.FinalPosition;
            transform.rotation = state.RawOrientation;
            Camera camera = GetComponent<Camera>();
            if (camera != null)
            {
                camera.orthographicSize = state.Lens.OrthographicSize;
            }
        }
    }
}
