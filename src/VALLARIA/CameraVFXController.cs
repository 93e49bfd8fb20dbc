/*
 * Spawns one of the configured top-of-screen effects through VfxManager at the top edge of an
 * orthographic camera's view, either attached to the camera or left in the world.
 */
using UnityEngine;
using quaveLia;

namespace VALLARIA
{
    // Plays screen-space effects (dust falling from the top of the screen, ...) around the gameplay camera.
    public class CameraVFXController : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _VFX_TopOfScreen;

        [SerializeField]
        private Camera _camera;

        public void PlayVFX_TopOfScreen(int nIndex, float fOffsetX, bool bFollowCamera)
        {
            // A bad index or an empty slot plays nothing.
            if (_VFX_TopOfScreen == null || nIndex < 0 || nIndex >= _VFX_TopOfScreen.Length || _VFX_TopOfScreen[nIndex] == null)
            {
                return;
            }

            // Falls back to the gameplay camera singleton when no camera is assigned.
            Camera cam = _camera != null ? _camera : Singleton<GameplayCamera>.instance.Camera;
            // orthographicSize is half the view height, so with a size of 5 the effect sits 5
            // units above the camera's centre, shifted sideways by fOffsetX.
            Vector3 offset = new Vector3(fOffsetX, cam.orthographicSize, 0f);

            if (bFollowCamera)
            {
                // Parented to the camera, so it moves along with the view.
                VfxManager.Get.Play(_VFX_TopOfScreen[nIndex], cam.transform, VfxManager.Flags.InheritParentPosition, offset);
            }
            else
            {
                // The position is worked out once, so the effect stays put while the camera moves.
                VfxManager.Get.PlayInWorld(_VFX_TopOfScreen[nIndex], VfxManager.Flags.None, cam.transform.TransformPoint(offset));
            }
        }
    }
}
