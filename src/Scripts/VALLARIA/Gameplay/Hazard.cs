/*
 * Acts as an unblockable damage source. It hands out one serialized DamageInfo whose attacker is
 * set to itself. It can shake the gameplay camera when the victim is a Player-tagged object, and
 * it draws a fresh HitId two seconds after each hit.
 */
using UnityEngine;

public class Hazard : MonoBehaviour, IAttacking
{
    [SerializeField] bool _screenShakeOnHitPlayer;
    [SerializeField] private bool _checkZ;
    [SerializeField] private DamageInfo _damageInfo;

    public bool Unblockable { get; set; }

    public DamageInfo GetDamageInfo(Transform _victim)
    {
        return _damageInfo;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public void HitSomething(IDamageable victim, DamageInfo damageInfo)
    {
        if (_screenShakeOnHitPlayer && Singleton<GameplayCamera>.instance != null)
        {
            MonoBehaviour mb = victim as MonoBehaviour;
            GameObject go = mb ? mb.gameObject : null;

            if (go != null && go.tag == "Player")
            {
                Singleton<GameplayCamera>.instance.Shake(0.15f);
            }
        }

        // Unity's name-based Invoke queues one call per hit, so several hits within two seconds
        // schedule several id refreshes.
        Invoke("ResetHitId", 2.0f);
    }

    public void KilledSomething(IDamageable victim, DamageInfo damageInfo)
    {
    }

    public void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
    {
    }

    public bool CheckZPosition
    {
        get { return _checkZ; }
        private set { _checkZ = value; }
    }

    public int HitId { get; set; }
    public GameObject HitVfx()
    {
        return null;
    }

    private void Awake()
    {
        // Set once here so the DamageInfo returned by GetDamageInfo names this hazard as its
        // attacker.
        _damageInfo.Attacker = this;
        Unblockable = true;
        ResetHitId();
    }

    private void ResetHitId()
    {
        HitId = UniqueHitId.GetId();
    }
}
