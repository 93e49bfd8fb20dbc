/*
 * Drives a homing orb attack in two phases. Init, or DefaultInit which targets the object tagged
 * Player, picks a spawn animation and records the start point. Update then eases the orb along
 * that animation's offset. Once the animation time is used up, it enables the collider and moves
 * the orb toward the target until it gets close, runs out of time or HitSomething is called. Kill
 * defers destruction to the end of the frame and leaves an explode or dissolve effect behind,
 * while a downward raycast keeps a shadow object under the orb every frame.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class NOIZE_RiffOrb : MonoBehaviour, IAttacking
{
    [SerializeField]
    private DamageInfo _damageInfo;

    [SerializeField]
    private SpawnAnimation[] _spawnAnimations;

    [SerializeField]
    private float _timeAlive;

    [SerializeField]
    private Vector3 _targetOffset;

    [SerializeField]
    private float _moveSpeed;

    [SerializeField]
    private float _minDistanceToPlayer;

    [SerializeField]
    private Collider Collider;

    [SerializeField]
    private GameObject ShadowObject;

    [BoxGroup("VFX")]
    [SerializeField]
    private GameObject _spawnVFX;

    [BoxGroup("VFX")]
    [SerializeField]
    private GameObject _constantVFX;

    [BoxGroup("VFX")]
    [SerializeField]
    private GameObject _dissolveVFX;

    [BoxGroup("VFX")]
    [SerializeField]
    private GameObject _explodeVFX;

    /// <summary>
    /// Update does nothing until Init sets this, so an orb spawned without Init stays put apart
    /// from its shadow.
    /// </summary>
    private bool _initialized;
    private float _timeAliveTimer;
    private SpawnAnimation _currentAnimation;
    private Vector3 _startPosition;
    private Transform _targetPlayer;

    private int _hitID;
    /// <summary>
    /// Multiplies the x of the spawn animation's target offset; DefaultInit passes 1, and -1
    /// mirrors the arc.
    /// </summary>
    private int _direction = 1;



    public bool Unblockable { get => true; set => _ = value; }

    public int HitId { get => _hitID; set => _hitID = value; }
    public bool CheckZPosition { get => false; }

    public void DefaultInit()
    {
        var playerGO = GameObject.FindGameObjectWithTag("Player").transform;
        Init(false, 1, playerGO);        
    }

    public void Init(bool _superVersion, int _dir, Transform _targetPlayer)
    {
        // Index 1 for the super version, otherwise 0, so the array needs two entries whenever a
        // super orb is spawned.
        _currentAnimation = (_superVersion) ? _spawnAnimations[1] : _spawnAnimations[0];
        
        // The timer lives on the array element itself, so it is reset here or a reused animation
        // would start already finished.
        _currentAnimation.AnimationTimer = 0f;
        _startPosition = this.transform.position;
        _direction = _dir;
        this._targetPlayer = _targetPlayer;

        _initialized = true;

        _hitID = UniqueHitId.GetId();

        // Both effects are parented to the orb at its local origin, so they follow it and are
        // destroyed along with it.
        GameObject spawn = Instantiate(_spawnVFX, Vector3.zero, Quaternion.identity, this.transform);
		spawn.transform.localPosition = Vector3.zero;
        spawn = Instantiate(_constantVFX, Vector3.zero, Quaternion.identity, this.transform);
		spawn.transform.localPosition = Vector3.zero;
    }

    public DamageInfo GetDamageInfo(Transform _victim)
    {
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
        Kill(true);
    }

    public void KilledSomething(IDamageable victim, DamageInfo damageInfo)
    {
    }

    public GameObject HitVfx()
    {
        return null;
    }

    protected IEnumerator CoDestroySelf()
    {
        yield return new WaitForEndOfFrame();
        Destroy(this.gameObject);
    }

    protected void Kill(bool _hitPlayer)
    {
        StartCoroutine(CoDestroySelf());

        if(_hitPlayer)
        {
            // Spawned as a child to take the orb's position, then unparented so it outlives the
            // orb's destruction.
            var spawn = Instantiate(_explodeVFX, Vector3.zero, Quaternion.identity, this.transform);
            spawn.transform.localPosition = Vector3.zero;
            spawn.transform.SetParent(null);
        }
        else
        {
            var spawn = Instantiate(_dissolveVFX, Vector3.zero, Quaternion.identity, this.transform);
            spawn.transform.localPosition = Vector3.zero;
            spawn.transform.SetParent(null);
        }
    }

    private void Update()
    {
        TempShadow();

        if(_initialized)
        {
            // Fallback: if no animation was chosen, use the first one and start from wherever the
            // orb is now.
            if(_currentAnimation == null)
            {
                _currentAnimation = _spawnAnimations[0];
                _startPosition = this.transform.position;
            }


            if(_currentAnimation.AnimationTimer < _currentAnimation.AnimationTime)
            {
                _currentAnimation.AnimationTimer += Time.deltaTime;
                // Example: AnimationTime 0.5 with 0.25 s elapsed gives animDelta 0.5; with
                // TargetPosition (2,1,0), direction -1 and start (10,0,0) the target is (8,1,0),
                // and the curve value at 0.5 sets how far along the orb sits.
                float animDelta = _currentAnimation.AnimationTimer / _currentAnimation.AnimationTime;

                Vector3 targetPosition = _currentAnimation.TargetPosition;
                targetPosition.x *= _direction;
                targetPosition += _startPosition;

                transform.position = Vector3.Lerp(_startPosition, targetPosition, _currentAnimation.TargetPositionCurve.Evaluate(animDelta));
            }
            else
            {
                // The collider is switched on only here, after the spawn animation, because
                // OnEnable turns it off.
                if(Collider) Collider.enabled = true;

                Vector3 targetPosition = _targetPlayer.position + _targetOffset;

                transform.position = Vector3.MoveTowards(this.transform.position, targetPosition, _moveSpeed * Time.deltaTime);

                // Reaching the target or outliving _timeAlive both end with the dissolve effect;
                // _timeAliveTimer counts only homing time, not the spawn animation.
                if(Vector3.Distance(transform.position, targetPosition) < _minDistanceToPlayer)
                {
                    Kill(false);
                }

                _timeAliveTimer += Time.deltaTime;
                if(_timeAliveTimer >= _timeAlive)
                {
                    Kill(false);
                }
            }

        }
    }

    private void OnEnable() 
    {
        if(Collider) Collider.enabled = false;
    }

    private void TempShadow()
    {
        float raycastLegth = 50;

        RaycastHit hit = new RaycastHit();
        // Casts 50 units straight down from the collider's centre, against the Default layer only.
        Physics.Raycast(Collider.bounds.center, Vector3.down, out hit, raycastLegth, 1 << LayerMask.NameToLayer("Default"));

        if(hit.collider == null)
        {
            ShadowObject.SetActive(false);
            return;
        }
        ShadowObject.SetActive(true);

        ShadowObject.transform.position = this.transform.position;
        ShadowObject.transform.SetY(hit.point.y);
    }

    private void OnDrawGizmos() 
    {
        int count = _spawnAnimations.Length;
        for (int i = 0; i < count; i++)
        {
            Gizmos.DrawWireSphere(transform.position + _spawnAnimations[i].TargetPosition, .25f);
        }
    }

    [System.Serializable]
    public class SpawnAnimation
    {
        public float AnimationTime;
        public Vector3 TargetPosition;
        public AnimationCurve TargetPositionCurve;

        public float AnimationTimer;
    }
}
