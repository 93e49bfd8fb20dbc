/*
 * Shows and hides a speaker through the VfxManager. Spawn plays the spawn effect on this transform
 * and remembers it, and Despawn stops that effect and plays the despawn effect. Both point any
 * SortProxy on the new effect at the speaker controller.
 */
using UnityEngine;

namespace VALLARIA
{
    public class NOIZE_Speaker : MonoBehaviour
    {
        [SerializeField]
        protected GameObject _speakerController;

        [SerializeField]
        protected GameObject _speakerSpawnVFX;

        [SerializeField]
        protected GameObject _speakerDespawnVFX;
            
        protected quaveLia.VfxObject _activeVFX;
        
        public bool isActive { get => _activeVFX != null && _activeVFX.Vfx != null; }
        

        public void Spawn()
        {
            // Calling Spawn again first stops emission on the effect it is about to replace.
            if(_activeVFX != null && _activeVFX.Vfx != null) _activeVFX.StopEmitting();

            quaveLia.VfxManager.Flags flags = quaveLia.VfxManager.Flags.NoAutoKill | quaveLia.VfxManager.Flags.InheritParentPosition | quaveLia.VfxManager.Flags.InheritParentRotation;
            _activeVFX = quaveLia.VfxManager.Get.Play(_speakerSpawnVFX, transform, flags);

            _activeVFX.Vfx.transform.position = transform.position;
			RalleLio.SortProxy sortProxy = _activeVFX.Vfx.GetComponent<RalleLio.SortProxy>();
			if(sortProxy) sortProxy.sortWithObj = _speakerController;
        }

        public void Despawn()
        {
            // Without an earlier Spawn nothing happens, so no despawn effect plays.
            if(_activeVFX != null)
            {
                _activeVFX.StopEmitting();

                quaveLia.VfxObject vfx = quaveLia.VfxManager.Get.Play(_speakerDespawnVFX, transform);
                vfx.Vfx.transform.position = transform.position;
				RalleLio.SortProxy sortProxy = vfx.Vfx.GetComponent<RalleLio.SortProxy>();
				if(sortProxy) sortProxy.sortWithObj = _speakerController;
            }
        }
    }
}
