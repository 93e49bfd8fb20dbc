/*
 * Shifts a Cinemachine camera by the negated, scaled anchored position of the announcer's shake
 * rect; without an announcer from Init, or without its rect, it does nothing.
 */
using UnityEngine;
using Cinemachine;

namespace VALLARIA
{
	public class CameraOffset_UIBossFightAnnouncer : CinemachineExtension
	{
        private UI_BossFightAnnouncer _BossFightAnnouncer;
        public float _intensity = 0.002f;

        public void Init(UI_BossFightAnnouncer inBossFightAnnouncer)
        {
            _BossFightAnnouncer = inBossFightAnnouncer;
        }

		protected override  void PostPipelineStageCallback(
			CinemachineVirtualCameraBase vcam,
			CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
		{

            if (_BossFightAnnouncer == null || _BossFightAnnouncer.mRectToShake == null) return;
            Vector3 offset = _BossFightAnnouncer.mRectToShake.anchoredPosition;
            // For example, an anchored position of (100, 50) at the default 0.002 moves the camera
            // by (-0.2, -0.1, 0).
            state.PositionCorrection -= offset * _intensity;

		
		}
    }
}
