/*
 * Contract for a hit target: it checks a hit's colliders, says whether it can be hurt or die, and
 * takes damage, death and block events.
 */
using UnityEngine;

public interface IDamageable
{
    int Stamina { get; set; }

    bool ValidateHit(Collider attackCollider, Collider defenseCollider, IAttacking attacker, IDamageable damagerable);
    bool CanGetHit();
    bool CanDie();
    void DamageEvent(DamageInfo damageInfo);
    void DeathEvent(DamageInfo damageInfo);
    void BlockEvent(DamageInfo damageInfo);
}
