/*
 * Plays a wall effect that matches SabukoEntity's current form and kills it again on request or
 * when destroyed. Start finds the entity in the scene, so EnableFormChange needs Start to have
 * run; it plays the matching entry's effect with NoAutoKill, so it lasts until DisableFormChange
 * kills every stored effect and clears its reference.
 */
using UnityEngine;

namespace VALLARIA
{
    public class SabukoWallVFX : MonoBehaviour
    {
        private SabukoEntity _SabukoEntity;

        [System.Serializable]
        public class WallDataVFX
        {
            public SabukoEntity.Forms _PlayOnForm;
            public GameObject _VFX_WhatToPlay;
            public Transform _Transform_WhereToPlay;
            /// <summary>
            /// Effect started for this wall, or null when none is playing.
            /// </summary>
            public quaveLia.VfxObject _TheVFXObject;

        }
        public WallDataVFX[] _AllWalls;

        // Start is called before the first frame update
        void Start()
        {
            _SabukoEntity = FindObjectOfType<SabukoEntity>();
        }

        public void EnableFormChange()
        {
            var form = _SabukoEntity._currentForm;

            for( int i = 0; i < _AllWalls.Length; i++)
            {
                var wall = _AllWalls[i];

                // Only the first entry matching the form plays, because of the break.
                if( wall._PlayOnForm == form)
                {
                    var vfx = quaveLia.VfxManager.Get.Play(wall._VFX_WhatToPlay,
                        wall._Transform_WhereToPlay, quaveLia.VfxManager.Flags.NoAutoKill);
                    VfxHelper.SetSortProxy(vfx, int.MinValue, null, 0);
                    wall._TheVFXObject = vfx;

                    break;
                }
            }
        }

        public void OnDestroy()
        {
            DisableFormChange();
        }

        public void DisableFormChange()
        {
            for (int i = 0; i < _AllWalls.Length; i++)
            {
                var wall = _AllWalls[i];

                if(wall._TheVFXObject != null)
                {
                    quaveLia.VfxManager.Get.KillVfxObject(wall._TheVFXObject);
                    wall._TheVFXObject = null;
                }
            }
        }
    }
}
