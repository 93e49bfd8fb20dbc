/*
 * Plays a wall-hit effect at this object's transform and shakes the gameplay camera. The normal
 * path uses a custom shake description and the heavy path a plain duration shake. Init must run
 * first: the spawned effect is sorted against the avatar sprite it stores.
 */
using UnityEngine;
using quaveLia;

namespace VALLARIA
{
    public class WallHit_VFX : MonoBehaviour
    {
        [SerializeField] private GameObject _VFX_WallHit_Default;
        [SerializeField] private GameObject _VFX_WallHit_Heavy;
        private VfxObject _VFXObject;

        private RalleLio.SpriteComponent _SpriteComponent_Avatar;


        /// <summary>
        /// Custom shake for the normal hit, passed to Shake in place of the single-duration
        /// overload used by the heavy hit.
        /// </summary>
        private CameraShakeDesc _CameraShake_Default = new CameraShakeDesc(
            0.05f, // this.time =
            0.1f, // this.angle =
            0.1f, // this.rotation =
            0.025f, // this.decayrate =
            false, // this.angularVibration =
            Vector2.up, // this.directionInfluence =
            false); // this.shakeHorizontally =

        public void Init(CombatEntity inCombatEntity)
        {
            _SpriteComponent_Avatar = inCombatEntity.CharacterSprite;
        }

        public void PlayVFXAndShake(bool playHeavy = false)
        {
            var flags = VfxManager.Flags.None;
            flags |= VfxManager.Flags.InheritParentRotation;

            if (playHeavy == false)
            {
                _VFXObject = VfxManager.Get.Play(_VFX_WallHit_Default, transform, flags);

                GameplayCamera.instance.Shake(_CameraShake_Default);
            }
            else
            {
                _VFXObject = VfxManager.Get.Play(_VFX_WallHit_Heavy, transform, flags);
                GameplayCamera.instance.Shake(0.15f);
            }

            // The SortProxy is optional; when present it draws the effect with the avatar sprite
            // at priority 1, so the effect layers against the character.
            var sortProxy = _VFXObject.Vfx.GetComponentInChildren<RalleLio.SortProxy>();

            if (sortProxy != null)
            {
                sortProxy.sortWithObj = _SpriteComponent_Avatar.gameObject;
                sortProxy.sortWithPriority = 1;
                sortProxy.updateTarget();
            }
        }
    }
}
