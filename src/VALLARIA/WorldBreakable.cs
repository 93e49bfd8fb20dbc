/*
 * A breakable world prop that takes hits through IDamageable, counts them down across optional
 * health states and breaks when the count runs out. Awake sums the hits of every health state into
 * HitsToDie and starts at the last state. Each hit accepted by ValidateHit goes to DamageEvent,
 * which steps the state down, swaps the sprite and idle effect, and calls DeathEvent when
 * HitsToDie reaches zero. DeathEvent plays death feedback and spawns drops, then either destroys
 * the object or leaves a persistent broken sprite. Update runs a short horizontal shake after each
 * hit.
 */
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;

namespace VALLARIA
{
    public class WorldBreakable : MonoBehaviour, IDamageable
    {
        /// <summary>
        /// One visual stage; states are used from the last index down to index 0, and each lasts
        /// its hits count.
        /// </summary>
        [System.Serializable]
        public class HealthState
        {
            public Sprite sprite;
            public GameObject idleVFX;
            public GameObject stateEndVFX;
            [FMODUnity.EventRef] public string stateEndSFX;
            public int hits = 1;
        }

        public UnityEvent OnDeathEvent;

        [SerializeField] private RalleLio.SpriteComponent _spriteComponent;
        [SerializeField] private MeshCollider _physicalCollider;
        [SerializeField] private Collider _triggerCollider;
        [SerializeField] private GameObject _hitVFX;
        [SerializeField] private GameObject _deathVFX;

        [SerializeField] private DropTable _onDeathDropTable;

        [SerializeField] private bool _setDropDirection;

        [SerializeField] private Transform _dropSpawnPosition;

        [SerializeField] private Vector3 _dropDirection;

        [SerializeField] private bool _onlyAllowPlayerHit;

        [SerializeField, BoxGroup("SFX")] private bool _playHitSFXOnDeath;
        [SerializeField, BoxGroup("SFX"), FMODUnity.EventRef] private string _hitSFX;
        [SerializeField, BoxGroup("SFX"), FMODUnity.EventRef] private string _deathSFX;

        [SerializeField, BoxGroup("Special")] private bool _isSpecial;
        [SerializeField, BoxGroup("Special"), ShowIf("_isSpecial")] private GameObject _sparkleVFX;
        [SerializeField, BoxGroup("Special"), ShowIf("_isSpecial")] private Vector3 _sparkleVFXSpawnOffset;

        [SerializeField, BoxGroup("Health")] private bool _hasHealthStates;
        [SerializeField, BoxGroup("Health"), ShowIf("_hasHealthStates")] private HealthState[] _healthStates;

        [SerializeField, BoxGroup("Persistance")] private bool _persistant;
        [SerializeField, BoxGroup("Persistance"), ShowIf("_persistant")] private Sprite _persistantSprite;
        [SerializeField, BoxGroup("Persistance"), ShowIf("_persistant")] private bool _persistCollider;

        [SerializeField, BoxGroup("Break on Touch")] private bool _breakOnTouch;

        [SerializeField, BoxGroup("Shake On Death")] private bool _cameraShakeOnDeath;
        [SerializeField, BoxGroup("Shake On Death")] private float _cameraShakeTime;
        [SerializeField, BoxGroup("Shake On Death")] private bool _rumbleOnDeath;

        [SerializeField] private bool _singleInstance;

        #region On Hit
        [SerializeField, BoxGroup("Hit Shake")] private float _onHitShakeTime;
        [SerializeField, BoxGroup("Hit Shake")] private AnimationCurve _onHitShakeXCurve;
        [SerializeField, BoxGroup("Hit Shake")] private bool _rumbleOnHit;
        [SerializeField, BoxGroup("Hit Shake")] private bool _rumbleOnHealthStateChange;

        /// <summary>
        /// The shake runs while _canShake is set; _startPosition from Awake is both the shake base
        /// and the rest position.
        /// </summary>
        private bool _canShake;
        private float _onHitShakeTimer;
        private Vector3 _startPosition;
        #endregion

        public int Stamina { get; set; }
        public int CurrentHealthState { get; set; }
        /// <summary>
        /// HitsToDie counts the hits left in total and HitsToNextState the hits left in the current
        /// health state.
        /// </summary>
        public int HitsToDie { get; set; }
        public int HitsToNextState { get; set; }

        private bool _canGetHit = true;
        /// <summary>
        /// Holds the HitId of the last accepted attack; a hit with the same ID is rejected, so one
        /// attack that touches several colliders or frames counts once.
        /// </summary>
        private int _lastHitID;
        private GameObject _currentIdleVFX;

        public LastHitPosition LastHitPosition = new LastHitPosition();

        public bool CanGetHit()
        {
            return _canGetHit;
        }

        public bool CanDie()
        {
            return true;
        }

        public bool ValidateHit(Collider _attackCollider, Collider _defenseCollider, IAttacking _attacker, IDamageable damagerable)
        {
            // With _onlyAllowPlayerHit set, non-Player attackers are refused before any state
            // changes.
            if (_onlyAllowPlayerHit == true)
            {
                if (!(_attacker is Player))
                {
                    return false;
                }
            }

            if (_canGetHit && _lastHitID != _attacker.HitId)
            {
                // Stored before DamageEvent so the hit VFX there spawns at this contact point.
                LastHitPosition.SetPositionFromColliderBounds(_attackCollider, _defenseCollider);

                _lastHitID = _attacker.HitId;
                DamageEvent(_attacker.GetDamageInfo(transform));

                return true;
            }

            return false;
        }

        public void DeathEvent(DamageInfo damageInfo)
        {
            // killer is null for non-Player attackers and for touch breaks, which pass null; it
            // gates the rumble and picks the drop rule below.
            Player killer = damageInfo != null ? damageInfo.Attacker as Player : null;
            // Cleared first so no further hits or touch breaks are taken while dying.
            _canGetHit = false;

            if (_triggerCollider != null)
            {
                _triggerCollider.enabled = false;
            }

            if (_cameraShakeOnDeath)
            {
                GameplayCamera.instance.Shake(_cameraShakeTime);
            }

            if (_rumbleOnDeath && killer)
            {
                Rumble.RumbleController(killer.PlayerID, RumbleDefs.instance.BreakableBreak);
            }

            if (_singleInstance)
            {
                RCG_Moments.RecordMoment(gameObject);
            }

            if (_playHitSFXOnDeath && !string.IsNullOrEmpty(_hitSFX)){
                RCGAudio.instance.PlayOneShot(_hitSFX, Vector3.zero);
            }

            if (!string.IsNullOrEmpty(_deathSFX))
            {
                RCGAudio.instance.PlayOneShot(_deathSFX, Vector3.zero);
            }

            if (_onDeathDropTable != null)
            {
                // Only a Player killer the table provides for gets loot; with RibbonBraEffect
                // active, two drops are made with x shifted by 1 each way, e.g. (0, 3, 0) becomes
                // (-1, 3, 0) and (1, 3, 0).
                if (killer != null && _onDeathDropTable.IsDropProvided(killer))
                {
                    bool isRibbonOn = PlayerEquipEffectManager.Instance.RibbonBraEffect( PlayerManager.Instance.Players[killer.PlayerID].ClassNameToPlayerCharacter );

                    if(isRibbonOn == false)
                    {
                        //normal drop
                        CreateDropItem(killer, _dropDirection);
                    }
                    else
                    {
                        //ribbon bra two gold
                        float xDirectionOffset = 1.0f;
                        var newDirection = _dropDirection;
                        newDirection.x -= xDirectionOffset;

                        CreateDropItem(killer, newDirection);

                        //Additional drop
                        newDirection = _dropDirection;
                        newDirection.x += xDirectionOffset;
                        CreateDropItem(killer, newDirection);

                    }
                }
                else if (killer == null)
                {
                    // With no Player killer, a drop is made only when the table asset's
                    // lower-cased name contains either substring; other tables drop nothing.
                    if(_onDeathDropTable.name.ToLower().Contains("woodcrate") ||
                       _onDeathDropTable.name.ToLower().Contains("breakables"))
                    {
                        CreateDropItem(killer, _dropDirection);
                    }

                }
            }

            // A persistent prop keeps a broken sprite: the state 0 sprite when health states
            // exist, otherwise _persistantSprite, and loses its physical collider unless
            // _persistCollider is set.
            if (_persistant)
            {
                _spriteComponent.sprite = _persistantSprite;
                if (_hasHealthStates && _healthStates.Length > 0)
                {
                    _spriteComponent.sprite = _healthStates[0].sprite;
                }

                if (!_persistCollider)
                {
                    _physicalCollider.enabled = false;
                }
            }
            else
            {
                // Destroy is deferred to the end of the frame, so the event and VFX below still
                // run and can read transform.
                Destroy(gameObject);
            }

            if (OnDeathEvent != null)
            {
                OnDeathEvent.Invoke();
            }

            if (_deathVFX != null)
            {
                GameObject vfxInstance = null;
                vfxInstance = Instantiate(_deathVFX);

                vfxInstance.transform.position = transform.position;
                vfxInstance.AddComponent<ParticleTimeout>();

                // The death VFX prefab must have a SortProxy; it is sorted with the prop's sprite
                // and scaled to the prop's local scale.
                vfxInstance.GetComponent<RalleLio.SortProxy>().sortWithObj = _spriteComponent.gameObject;
                vfxInstance.transform.SetScaleOfChildrenAndParent(transform.localScale);
            }
        }

        /// <summary>
        /// The drop spawns at the prop's position, or at _dropSpawnPosition with a launch velocity
        /// when _setDropDirection is on; the prefab must have InteractEntity_Drop.
        /// </summary>
        private void CreateDropItem(Player killer, Vector3 dropDirection)
        {
            GameObject dropInstance = _onDeathDropTable.GetDrop(killer);

            if (dropInstance == null)
            {
                return;
            }

            GameObject obj = Instantiate(dropInstance);
            obj.transform.position = transform.position;

            if (_setDropDirection)
            {
                obj.transform.position = _dropSpawnPosition.position;
                obj.GetComponent<InteractEntity_Drop>().SetTargetVelocity(dropDirection);
                obj.GetComponent<InteractEntity_Drop>().ScaleOnSpawn();
            }

            obj.GetComponent<InteractEntity_Drop>().AutoInteractTime = 0.75f;
        }

        public void DamageEvent(DamageInfo damageInfo)
        {
            Player Attacker = damageInfo.Attacker as Player;

            // Example with state hits [1, 2, 3]: three hits move state 2 to 1 with HitsToDie 3,
            // two more move to state 0 with HitsToDie 1, and the next hit brings HitsToDie to 0
            // and calls DeathEvent.
            HitsToDie--;
            HitsToNextState--;
            // State 0 never ends through this branch because CurrentHealthState must be above 0;
            // its last hits are counted only by HitsToDie.
            if (_hasHealthStates && _healthStates.Length > 0 && HitsToNextState <= 0 && (CurrentHealthState > 0))
            {
                if (HitsToDie > 0 && _rumbleOnHealthStateChange && Attacker)
                {
                    Rumble.RumbleController(Attacker.PlayerID, RumbleDefs.instance.BreakableBreak);
                }

                // The end VFX and SFX belong to the state being left, so they are read before the
                // index is decremented.
                if (_healthStates[CurrentHealthState].stateEndVFX != null)
                {
                    Transform spawnPosition = _spriteComponent ? _spriteComponent.transform : transform;
                    GameObject stateVFX = Instantiate(_healthStates[CurrentHealthState].stateEndVFX, spawnPosition.position, spawnPosition.rotation, spawnPosition);
                    stateVFX.AddComponent<ParticleTimeout>();
                }

                if (!string.IsNullOrEmpty(_healthStates[CurrentHealthState].stateEndSFX))
                {
                    RCGAudio.instance.PlayOneShot(_healthStates[CurrentHealthState].stateEndSFX, Vector3.zero);
                }

                CurrentHealthState--;
                HitsToNextState = _healthStates[CurrentHealthState].hits;

                Sprite sprite = _healthStates[CurrentHealthState].sprite;
                _spriteComponent.sprite = sprite;

                // Only one idle VFX exists at a time; the old state's effect is removed before the
                // new state's is spawned.
                if (_currentIdleVFX)
                {
                    Destroy(_currentIdleVFX);
                    _currentIdleVFX = null;
                }

                if (_healthStates[CurrentHealthState].idleVFX != null)
                {
                    Transform spawnPosition = _spriteComponent ? _spriteComponent.transform : transform;
                    _currentIdleVFX = Instantiate(_healthStates[CurrentHealthState].idleVFX, spawnPosition.position, spawnPosition.rotation, spawnPosition);
                }
            }
            else if (HitsToDie > 0 && _rumbleOnHit && Attacker)
            {
                // Plain hit rumble, used only for hits that neither change state nor kill.
                Rumble.RumbleController(Attacker.PlayerID, RumbleDefs.instance.EnemyGethit);
            }

            if (_hitVFX != null)
            {
                var attacker = (damageInfo.Attacker as CombatEntity);
                // Hit VFX plays only when the attacker is a CombatEntity, at the contact point
                // stored by ValidateHit.
                if (attacker != null)
                {
                    quaveLia.VfxManager.Get.PlayInWorld(_hitVFX, quaveLia.VfxManager.Flags.FireAndForget, LastHitPosition.Get(), true);
                }
            }

            if (!string.IsNullOrEmpty(_hitSFX))
            {
                RCGAudio.instance.PlayOneShot(_hitSFX, Vector3.zero);
            }

            // The death check comes after the hit feedback, so the killing blow also plays its hit
            // VFX and SFX.
            if (HitsToDie <= 0)
            {
                DeathEvent(damageInfo);
            }

            // Each hit restarts the shake from time 0, even mid-shake.
            _canShake = true;
            _onHitShakeTimer = 0;
        }

        public void BlockEvent(DamageInfo _damageInfo)
        {

        }

        /// <summary>
        /// Applies the broken end state at once, with the same persistence branch as DeathEvent but
        /// without death effects, drops or OnDeathEvent.
        /// </summary>
        public void SetDestroyed()
        {
            _canGetHit = false;

            if (_triggerCollider != null)
            {
                _triggerCollider = null;
            }

            if (_persistant)
            {
                _spriteComponent.sprite = _persistantSprite;
                if (_hasHealthStates && _healthStates.Length > 0)
                {
                    _spriteComponent.sprite = _healthStates[0].sprite;
                }

                if (!_persistCollider)
                {
                    _physicalCollider.enabled = false;
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // Any CombatEntity entering the trigger breaks the prop at once with null damage info,
            // so there is no killer and drops follow the table-name rule.
            if (_breakOnTouch && _canGetHit && other.GetComponent<CombatEntity>() != null)
            {
                HitsToDie = 0;
                DeathEvent(null);
            }
        }

        /// <summary>
        /// Example: state hits [1, 2, 3] give CurrentHealthState 2, HitsToNextState 3 and HitsToDie
        /// 6; an empty array gives -1 and HitsToDie 0, so the first hit makes HitsToDie -1 and
        /// kills.
        /// </summary>
        private void Awake()
        {
            HitsToDie = 0;
            CurrentHealthState = _healthStates.Length - 1;
            if (CurrentHealthState >= 0)
            {
                HitsToNextState = _healthStates[CurrentHealthState].hits;

                foreach (HealthState healthState in _healthStates)
                {
                    HitsToDie += healthState.hits;
                }

                if (_healthStates[CurrentHealthState].idleVFX != null)
                {
                    Transform spawnPosition = _spriteComponent ? _spriteComponent.transform : transform;
                    _currentIdleVFX = Instantiate(_healthStates[CurrentHealthState].idleVFX, spawnPosition.position, spawnPosition.rotation, spawnPosition);
                }
            }

            _startPosition = transform.position;

            if (_isSpecial)
            {
                GameObject sparkleVFXInstance = Instantiate(_sparkleVFX, transform);
                sparkleVFXInstance.transform.localPosition = _sparkleVFXSpawnOffset;
            }
        }

        // Update is called once per frame
        private void Update()
        {
            if (_canShake)
            {
                _onHitShakeTimer += Time.deltaTime;

                float offset = _onHitShakeXCurve.Evaluate(_onHitShakeTimer / _onHitShakeTime) * transform.localScale.x;

                // X is set to the start X plus the curve sampled at timer over duration; with
                // duration 0.2 and timer 0.1 the curve is read at 0.5, while Y and Z keep their
                // current values.
                transform.position = new Vector3(_startPosition.x + _onHitShakeXCurve.Evaluate(_onHitShakeTimer / _onHitShakeTime), transform.position.y, transform.position.z);

                if (_onHitShakeTimer >= _onHitShakeTime)
                {
                    _canShake = false;
                }
            }
            else
            {
                // Outside a shake, the position snaps back to the Awake position every frame.
                transform.position = _startPosition;
            }
        }
    }
}
