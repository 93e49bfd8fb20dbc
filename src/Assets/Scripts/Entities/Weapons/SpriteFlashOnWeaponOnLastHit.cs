/*
 * Flashes this object's sprite red at intervals while the weapon it was given is at or below a
 * low-uses threshold. SetWeapon stores the weapon and owner, caches the sprite component and
 * enables the script. Update then alternates between a white wait phase and a short red phase.
 * Disabling for any reason resets the color to white.
 */
using UnityEngine;

namespace VALLARIA
{
    public class SpriteFlashOnWeaponOnLastHit : MonoBehaviour
    {
        [SerializeField] float _FlashInterval = .5f;
        [SerializeField] float _FlashDuration = 0.1f;
        Weapon _CurrentWeapon;
        CombatEntity _MyCombatEntity;
        RalleLio.SpriteComponent _SpriteComponent;
        float _TimePassed;

        public void SetWeapon(Weapon inWeapon, CombatEntity myCombatEntity)
        {
            _CurrentWeapon = inWeapon;
            _MyCombatEntity = myCombatEntity;
            if (_SpriteComponent == null) _SpriteComponent = GetComponent<RalleLio.SpriteComponent>();
            enabled = true;
        }

        public void Update()
        {
            if (_SpriteComponent == null) return;
            // Without a weapon the script switches itself off until SetWeapon enables it again.
            if (_CurrentWeapon == null) { enabled = false; return; }

            // A hot fix for weird flash on status effect UI. the SetWeapon function is still gets called.
            Player castOwnerToPlayer = _MyCombatEntity as Player;
            // Only a Player owner not carrying a pickup object stops the flash; non-Player owners
            // go on.
            if (castOwnerToPlayer != null && castOwnerToPlayer.IsCarryingPickupObject() == false)
            {
                enabled = false; return;
            }

            // If MultiToolEffect returns 1, flashing runs while uses left is 1 or 0.
            if (_CurrentWeapon.GetWeaponUsesLeft() <= PlayerEquipEffectManager.Instance.MultiToolEffect(_CurrentWeapon))
            {
                _TimePassed += Time.deltaTime;
                if (_SpriteComponent.color.IsEqualToNonAlpha(Color.white))
                {
                    if (_TimePassed >= _FlashInterval)
                    {
                        // Subtracting keeps the overshoot, e.g. 0.52 against 0.5 carries 0.02 into
                        // the red phase.
                        _TimePassed -= _FlashInterval;
                        _SpriteComponent.color = _SpriteComponent.color.SetColorNonAlpha(Color.red);
                    }
                }
                else
                {
                    if (_TimePassed >= _FlashDuration)
                    {
                        _TimePassed -= _FlashDuration;
                        _SpriteComponent.color = _SpriteComponent.color.SetColorNonAlpha(Color.white);
                    }
                }
            }
        }

        private void OnEnable()
        {
            // The sprite is cached only by SetWeapon, so enabling before that call resets nothing.
            if (_SpriteComponent != null)
            {
                _SpriteComponent.color = Color.white;
                _TimePassed = 0;
            }
        }

        private void OnDisable()
        {
            if (_SpriteComponent != null)
            {
                _SpriteComponent.color = Color.white;
            }
        }
    }
}
