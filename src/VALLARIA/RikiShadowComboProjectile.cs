/*
 * A projectile that, on a blocked hit, a kill or an ordinary hit, first runs its base handling and
 * then swaps its sprite, stops its rigidbody and removes itself one second later. All three hit
 * overrides call the same private helper.
 */
using UnityEngine;
using NaughtyAttributes;
using RalleLio;

namespace VALLARIA
{
    public class RikiShadowComboProjectile : BulletProjectile_OtherCollisionAndTimer
    {
        [SerializeField, BoxGroup("RikiShadowComboProjectile")]
        private SpriteComponent _spriteComponent;

        [SerializeField, BoxGroup("RikiShadowComboProjectile")]
        private Sprite spriteToSwitchOnHit;

        public override void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
        {
            base.HitBlockingVictim(victim, damageInfo);

            SetOnHit();

        }

        public override void KilledSomething(IDamageable victim, DamageInfo damageInfo)
        {
            base.KilledSomething(victim, damageInfo);

            SetOnHit();
        }

        public override void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {
            base.HitSomething(victim, damageInfo);
            SetOnHit();
        }

        private void SetOnHit()
        {
            _spriteComponent.sprite = spriteToSwitchOnHit;

            myRigidbody.velocity = Vector3.zero;

            // The one-second delay keeps the stopped projectile visible with its hit sprite before
            // the GameObject is destroyed.
            Destroy(base.gameObject, 1f);
        }
    }
}
