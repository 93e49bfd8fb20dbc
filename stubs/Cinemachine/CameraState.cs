// Stand-in for Cinemachine.CameraState (Cinemachine): a virtual camera's computed position, orientation and lens,
// plus the corrections extensions add on top.
using UnityEngine;

namespace Cinemachine
{
    public struct CameraState
    {
        public LensSettings Lens;
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
        public Vector3 PositionCorrection;

        public Vector3 FinalPosition
        {
            get { return RawPosition + PositionCorrection; }
        }
    }
}
