/*
 * A boss move state whose entry records where the move begins. End positions and the per-axis
 * curves are set on the asset.
 */
using UnityEngine;

namespace VALLARIA
{
    [CreateAssetMenu(fileName = "NOIZE_State", menuName = "Assets/Bosses/NOIZE_State_Move", order = 1)]
    public class NOIZE_State_Move : NOIZE_State
    {
        public Vector3 StartPosition;
        public Vector3 EndPosition;
        public Vector3 EndPositionActual;
        public AnimationCurve MoveCurveX;
        public AnimationCurve MoveCurveY;
        public AnimationCurve MoveCurveZ;

        public override void ChangeToThisState(Vector3 _position)
        {
            Debug.Log("Changing to NOIZE state:  " + this.StateName);
            base.ChangeToThisState(_position);
            // The position passed in on entry becomes the start of the move, replacing any
            // previous value.
            StartPosition = _position;
        }
    }
}
