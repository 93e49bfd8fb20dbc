// Stand-in for Cinemachine.CinemachineConfiner (Cinemachine): the game only sets its damping and gives it no bounding
// shape, so it leaves the camera state as it is.
namespace Cinemachine
{
    public class CinemachineConfiner : CinemachineExtension
    {
        public float m_Damping;

        protected override void PostPipelineStageCallback(
            CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
        }
    }
}
