/*
 * Plays lightning strikes and the storm animation. PlayLightning spawns each strike's effect at a
 * randomly chosen spawn point, with repeats allowed, and plays one sound for the whole batch.
 * BeginStorm plays the animator state named after the storm clip.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaStormController : MonoBehaviour
    {
        private Animator _animator;
        private bool _isStorming;
        [SerializeField]
        private AnimationClip _stormAnimation;
        [SerializeField]
        private GameObject _lightningVFX;
        [SerializeField]
        private Transform[] _lightningSpawnPoints;
        private int _isStormingHash = -1;

        [SerializeField]
        [FMODUnity.EventRef] private string _lightningSFX = string.Empty;

        public Animator animator { get { return _animator; } }

        void Awake()
        {
            _animator = GetComponent<Animator>();
            _isStormingHash = Animator.StringToHash("isStorming");
        }

        public void PlayLightning(int number = 1)
        {
            if (!_lightningVFX)
                return;

            for(int i = 0; i < number; i ++)
            {
                // With no spawn points every strike is skipped, but the sound below still plays.
                Transform spawnPoint = _lightningSpawnPoints.Length > 0 ? _lightningSpawnPoints[Random.Range(0, _lightningSpawnPoints.Length)] : null;

                if(spawnPoint)
                {
                    var spawn = quaveLia.VfxManager.Get.PlayInWorld(_lightningVFX, quaveLia.VfxManager.Flags.None, spawnPoint.position, true);
                }

            }

            if (!string.IsNullOrEmpty(_lightningSFX))
            {
                RCGAudio.instance.PlayOneShot(_lightningSFX, default);
            }
        }

        public void BeginStorm()
        {
            if(_stormAnimation != null)
            {
                // Play looks the state up by the clip's name, so the animator needs a state with
                // exactly that name.
                animator.Play(_stormAnimation.name);
            }
        }
    }

}
