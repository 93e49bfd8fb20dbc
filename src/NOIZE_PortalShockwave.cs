using UnityEngine;

public class NOIZE_PortalShockwave : MonoBehaviour, IAttacking
{    
    public float ParticleRadius;
    public float ParticleEmission;
    public GameObject ShockwaveParticle;
    public int ShockwaveChildIndex;

    [SerializeField]
    private DamageInfo _damageInfo;

    [SerializeField]
    private SphereCollider _sphereCollider;
    
    [SerializeField]
    private float _maxYTolerance = .25f;

    [SerializeField]
    private float _radiusInwardOffset = 1.0f;
    
    private ParticleSystem _shockwaveChildSystem;
    private ParticleSystem.EmissionModule _particleEmissionModule;
    private ParticleSystem.ShapeModule _particleShapeModule;
    private int _hitID;
    
    public bool Unblockable { get => true; set => _ = value; }
    public int HitId { get => _hitID; set => _hitID = value; }
    public bool CheckZPosition { get => false; }

    public void DestroySelf()
    {
        Destroy(this.gameObject);
    }

    public void SetShockwaveParticleValues()
    {
        // Assumes the particle instantiated in Awake is this object's first child, matching the
        // path Awake walks from the instance.
        _shockwaveChildSystem = transform.GetChild(0).GetChild(0).GetChild(ShockwaveChildIndex).GetComponent<ParticleSystem>();
        _particleEmissionModule = _shockwaveChildSystem.emission;
        _particleShapeModule = _shockwaveChildSystem.shape;
        
        _particleEmissionModule.rateOverTime = ParticleEmission;
        _particleShapeModule.radius = ParticleRadius;
    }

    public DamageInfo GetDamageInfo(Transform _victim)
    {
        // Every query takes a fresh id, including queries that return null below.
        HitId = UniqueHitId.GetId();

        // First do the height check, so victims on a different plane are not hit
        if (Mathf.Abs((transform.position.y - _victim.position.y)) >= _maxYTolerance) return null;

        // Flatten the victim position to match the same plane as the shockwave particle
        Vector3 flatVictimPos = _victim.position;
        flatVictimPos.y = transform.position.y;
        
        // Make sure our shockwave is large enough to allow for this distance calculation.
        // Don't bother if not so we don't accidentally break gameplay
        if(_sphereCollider.radius > _radiusInwardOffset)
        {
            // Check the player's distance by the inverse sphere
            float inverseRadiusCheckDist = _sphereCollider.radius - _radiusInwardOffset;
            float victimDistFromCenter = Vector3.Distance(flatVictimPos, transform.position);

            // If the player is close enough to the center to be within the "inverse"
            // radius, early-out
            if (victimDistFromCenter < inverseRadiusCheckDist) return null;
        }

        // We got past all the checks, return the damage info
        _damageInfo.Attacker = this;
        // The same serialized DamageInfo object is returned on every hit, with Attacker
        // overwritten.
        return _damageInfo;
    }

    public DamageInfo GetDamageInfo()
    {
        // Zero-valued info that names this object as the attacker.
        DamageInfo idk = new DamageInfo(this, 0, 0f);
        return idk;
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
    }

    public void KilledSomething(IDamageable victim, DamageInfo damageInfo)
    {
    }

    public GameObject HitVfx()
    {
        return null;
    }

    private void Update() 
    {
        // Reapplied every frame so changes to ParticleRadius and ParticleEmission show on the next
        // frame.
        SetShockwaveParticleValues();
    }

    private void Awake() 
    {
        GameObject shockwaveParticleInstance = Instantiate(ShockwaveParticle, transform.position, Quaternion.identity, transform);
        _shockwaveChildSystem = shockwaveParticleInstance.transform.GetChild(0).GetChild(ShockwaveChildIndex).GetComponent<ParticleSystem>();
        _particleEmissionModule = _shockwaveChildSystem.emission;
        _particleShapeModule = _shockwaveChildSystem.shape;

        _sphereCollider = GetComponent<SphereCollider>();
    }
}
