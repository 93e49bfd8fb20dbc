/*
 * Contract for a hit dealer: it builds a DamageInfo for each victim, is told whether a hit landed,
 * killed or was blocked, and supplies a hit effect object.
 */
using UnityEngine;

public interface IAttacking
{
    bool Unblockable { get; set; }
    int HitId { get; set; }
    bool CheckZPosition { get; }

    DamageInfo GetDamageInfo(Transform _victim);
    GameObject GetGameObject();
    void HitSomething(IDamageable victim, DamageInfo damageInfo);
    void KilledSomething(IDamageable victim, DamageInfo damageInfo);
    void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo);
    GameObject HitVfx();
}
