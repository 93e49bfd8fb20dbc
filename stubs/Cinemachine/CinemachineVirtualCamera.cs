// Stand-in for Cinemachine.CinemachineVirtualCamera (Cinemachine): follows its Follow target by moving in its own
// view plane until the target sits at the centre of the view; without a target it stays where its transform is.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 10f };
        Transform follow;

        public Transform Follow
        {
            get { return follow; }
            set { follow = value; }
        }

        internal override CameraState ComputeState()
        {
            if (follow != null)
            {
                CinemachineTargetGroup group = follow.GetComponent<CinemachineTargetGroup>();
                if (group != null)
                {
                    group.UpdateGroupPosition();
                }
                Vector3 forward = transform.rotation * Vector3.forward;
                Vector3 toTarget = follow.position - transform.position;
                transform.position += toTarget - forward * Vector3.Dot(toTarget, forward);
            }
            CameraState state = new CameraState();
            state.Lens = m_Lens;
            state.RawPosition = transform.position;
            state.RawOrientation = transform.rotation;
            return state;
        }
    }
}
