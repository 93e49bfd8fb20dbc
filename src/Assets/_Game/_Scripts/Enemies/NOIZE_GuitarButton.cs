/*
 * A projectile that slides along a NOIZE_GuitarStringPath from start to end and damages what it
 * touches as an unblockable attacker. SetPath must run before the first Update. Update reads the
 * path each frame and advances a 0-to-1 progress value by the given speed per second. Start gives
 * the button a fresh hit ID and an idle effect parented to it. On a hit it plays effects, sound
 * and camera shake, tells the string manager to play a riff, and destroys itself; reaching the
 * path's end also destroys it.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using NaughtyAttributes;
using RalleLio;
using UnityEngine;
using quaveLia;

namespace VALLARIA
{
    public class NOIZE_GuitarButton : MonoBehaviour, IAttacking
    {
        public bool DODEBUGSCRUB;
        [SerializeField] private DamageInfo _damageInfo;
        [SerializeField] private SpriteComponent _sprite;
        [SerializeField] private NOIZE_GuitarStringPath _path;
        /// <summary>
        /// Progress along the path, from 0 at the start to 1 at the end; Update destroys the button
        /// once it reaches 1.
        /// </summary>
        [Range(0, 1)]
        [SerializeField] private float _scrubValue;

        [BoxGroup("VFX")]
        [SerializeField] private GameObject _idleVFX;

        [BoxGroup("VFX")]
        [SerializeField] private GameObject _hitPlayerVFX;

        [BoxGroup("SFX")]
        [EventRef]
        [SerializeField] private string _hitPlayerSFX;

        /// <summary>
        /// Progress gained per second; at 0.5 the button reaches the end after two seconds.
        /// </summary>
        private float _moveSpeed;

        private int _hitID;
        
        
        private List<GameObject> _spawnedVFX = new List<GameObject>();
        
            
        public bool screenShakeOnHit = true;


        /// <summary>
        /// Always unblockable; assignments are ignored.
        /// </summary>
        public bool Unblockable { get => true; set { } }
        public int HitId { get => _hitID; set => _hitID = value; }

        public bool CheckZPosition => false;
        
        public void SetPath(NOIZE_GuitarStringManager _manage, NOIZE_GuitarStringPath _path, float _speed)
        {
            _scrubValue = 0;
            this._path = _path;
            _moveSpeed = _speed;
        }

        public DamageInfo GetDamageInfo(Transform _victim)
        {
            // Stamps this button as the attacker on the serialized DamageInfo before returning it.
            _damageInfo.Attacker = this;
            return _damageInfo;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
        {
        }

        public void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {
            if (_hitPlayerVFX)
            {
                var spawnedObj = VfxManager.Get.PlayInWorld(_hitPlayerVFX, VfxManager.Flags.FireAndForget, transform.position);
                VfxHelper.SetSortProxy(spawnedObj, int.MinValue);
            }

            if (!string.IsNullOrEmpty(_hitPlayerSFX))
            {
                RCGAudio.instance.PlayOneShot(_hitPlayerSFX, transform.position);
            }

            if (screenShakeOnHit)
            {
                if (GameplayCamera.instance)
                {
                    GameplayCamera.instance.Shake(.15f);
                }
            }

            print("CALLED THIS OOF");
            
            NOIZE_GuitarStringManager.Instance.PlayRiff(false);
            
            // The button is removed after its first hit, so it can strike only once.
            Destroy(gameObject);
        }

        public void KilledSomething(IDamageable victim, DamageInfo damageInfo)
        {
        }

        public GameObject HitVfx()
        {
            return null;
        }

        // Start is called before the first frame update
        void Start()
        {
            _hitID = UniqueHitId.GetId();

            // The idle effect is parented to this object and then zeroed locally, so it follows
            // the button along the string.
            _spawnedVFX.Add(Instantiate(_idleVFX, Vector3.zero, Quaternion.identity, transform));
            _spawnedVFX[_spawnedVFX.Count - 1].transform.localPosition = Vector3.zero;
            var sortingProxy = _spawnedVFX[_spawnedVFX.Count - 1].GetComponent<SortProxy>();
            if (sortingProxy)
            {
                sortingProxy.sortWithObj = _sprite.gameObject;
                sortingProxy.sortWithPriority = 5;
            }
        }

        // Update is called once per frame
        private void Update()
        {
            _scrubValue += _moveSpeed * Time.deltaTime;
            // Position is set before the end check. Vector3.Lerp clamps its factor, so a value
            // that overshoots to 1.02 still puts the button exactly at the end point for its last
            // frame.
            transform.position = _path.GetPosition(_scrubValue);

            if (_scrubValue >= 1)
            {
                for (int i = 0; i < _spawnedVFX.Count; i++)
                Destroy(_spawnedVFX[i].gameObject);
                Destroy(gameObject);
            }
        }
        
        void OnDrawGizmos()
        {
            // In the editor with DODEBUGSCRUB on, this moves the button to the current scrub value
            // so the slider previews its place on the path.
            if(DODEBUGSCRUB)
                transform.position = _path.GetPosition(_scrubValue);
        }
    }
}
