/*
 * Test attack source that returns a fixed DamageInfo set in the inspector. Awake names this
 * component as the attacker and draws a hit id from UniqueHitId.
 */
using UnityEngine;

public class TestAttackVolume : MonoBehaviour, IAttacking
{
	[SerializeField] DamageInfo _damageInfo;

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
		// Invoke calls ResetHitId by name after 2 seconds, so hits after that carry a fresh id.
		Invoke("ResetHitId", 2);
    }

    public void KilledSomething(IDamageable victim, DamageInfo damageInfo) { }

	public void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo) {}

    public bool CheckZPosition { get; private set; }

    public int HitId { get; set; }

    public GameObject HitVfx()
    {
        return null;
    }

    void Awake()
	{
		_damageInfo.Attacker = this;

        ResetHitId();
	}

	void ResetHitId()
	{
		HitId = UniqueHitId.GetId();
	}
}
