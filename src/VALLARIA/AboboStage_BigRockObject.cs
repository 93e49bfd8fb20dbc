/*
 * Implements the big rock as a carried, throwable weapon. Pickup sorts it with the carrier's
 * sprite and halves a player carrier's speed. Throwing restores that speed and copies the
 * thrower's team. An Abobo throw aims at the chosen target's predicted position. Any other thrower
 * sends it along their facing, with heavier gravity and a locked depth. Gravity is applied by hand
 * every physics step, and the first collision with anything but the thrower breaks the rock. While
 * enabled, the rock is registered with BigRockWatcher.
 */
using UnityEngine;
using NaughtyAttributes;
using System.Collections;
using quaveLia;

namespace VALLARIA
{
    

    public class AboboStage_BigRockObject : Weapon, IAttacking
    {
        GameObject _VFX_OnBreak;

        /// <summary>
        /// Set by the pickup before an Abobo throw. When null, the throw falls back to the owner's
        /// facing.
        /// </summary>
        CombatEntity _combatEntity_Target;

        [Header("Settings")]
        [SerializeField]
        float _AimAhead_X = 1.5f;

        [SerializeField]
        float _AimAhead_Z = 10f;

        [SerializeField]
        bool _OnlyAimAheadWhenRunningAway = true;

        public bool CheckZPosition => true;

        public void SetTargetBeforeThrow( CombatEntity inTarget )
        {
            _combatEntity_Target = inTarget;
        }

        /// <summary>
        /// This is for when the rock is thrown by abobo
        /// </summary>
        public Vector3 GetDirectionOfWhereItShouldFlyTowards()
        {
            //! Some checks
            if (_combatEntity_Target == null )
            {
                // With no target, the direction is a unit X vector along the owner's facing sign.
                return new Vector3(Owner.Facing.FacingSign, 0, 0);
            }

            Vector3 result = _combatEntity_Target.transform.position;

            //! Aim ahead at the predicted player position
            result = CombatEnitityMainManager.GetInstance().PredictPosition(_combatEntity_Target, _AimAhead_X, _AimAhead_Z);
            // Only the target's height is flattened, not the rock's, so a raised rock aims
            // downward. From (0,3,0) to a predicted (4,0,0), the direction is (0.8,-0.6,0).
            result.y = 0;
            
            return (result - transform.position).normalized;
        }


        protected override IEnumerator _Throw()
        {
            if( false == string.IsNullOrEmpty( _onThrowSound ) )
            {
                RCGAudio.instance.PlayOneShot( _onThrowSound );
            }

            TurnOnAlert();
            SetPlayerSpeedModifier(false);

            Team myTeam = GetComponentInChildren<Team>();
            // The rock takes the thrower's team for its hits.
            myTeam.TeamType = _LastOwner.Team.TeamType;

            //if thrown by abobo, fly towards the target
            if (_LastOwner is AboboEntity)
            {
				// An Abobo throw leaves the constraints and throw gravity scale unchanged and
				// follows the aimed direction at ThrowSpeed.
				Rigidbody.isKinematic = false;

                Vector3 vec3Velocity = GetDirectionOfWhereItShouldFlyTowards() * ThrowSpeed;
                Rigidbody.velocity = vec3Velocity;

                Attached = false;
                _thrown = true;
                HitId = UniqueHitId.GetId();
                // For the first 0.1 s after release the rock keeps its previous layer, and only
                // then joins the Attack layer.
                yield return new WaitForSeconds(0.1f);
                gameObject.layer = LayerMask.NameToLayer("Attack");
            }
            else
            {
                Rigidbody.isKinematic = false;
                // Other throwers use gravity scale 5 and a purely horizontal velocity along their
                // facing. Z spin is freed and Z position is locked, so the rock stays in its depth
                // lane.
                ThrowGravityScale = 5f;
                Rigidbody.velocity = new Vector3(ThrowSpeed * _LastOwner.Facing.FacingSign, 0, 0);
                Rigidbody.constraints &= ~RigidbodyConstraints.FreezeRotationZ;
                Rigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;
                Attached = false;
                _thrown = true;
                HitId = UniqueHitId.GetId();
                yield return new WaitForSeconds(0.1f);
                gameObject.layer = LayerMask.NameToLayer("Attack");
            }

            // Sorting is detached from the carrier only after the layer change.
            if (_avatarSprite != null)
            {
                _avatarSprite.sortWithObj = null;
                _avatarSprite.sortWithPriority = 0;
            }
        

        }

        public void TurnOnAlert()
        {
            IncomingAlertObject incomingAlert = GetComponent<IncomingAlertObject>();
            if ( incomingAlert != null )
            {
                incomingAlert.enabled = true;
            }
        }

        protected override void FixedUpdate()
        {
            float currentGravity = _thrown ? ThrowGravityScale : GravityScale;
            // Gravity is added by hand as an acceleration. With a gravity Y of -9.81 and a scale
            // of 5, that is -49.05 per second squared.
            Vector3 gravity = Physics.gravity.y * currentGravity * Vector3.up;
            Rigidbody.AddForce(gravity, ForceMode.Acceleration);

            if (currentGravity == 0f)
                Rigidbody.velocity = new Vector3(Rigidbody.velocity.x, Rigidbody.velocity.y, Rigidbody.velocity.z);
        }

        protected override void OnCollisionEnter(UnityEngine.Collision other)
        {
            // Contacts made before the throw, or with the thrower, are ignored. Clearing the flag
            // keeps later contacts in the same step from being handled again before the deferred
            // Destroy.
            if (_thrown && other.gameObject != _LastOwner.gameObject)
            {
                _thrown = false;
                if (_VFX_OnBreak != null)
                {
                   VfxManager.Get.PlayInWorld(_VFX_OnBreak, VfxManager.Flags.None, transform.position);
                }
                Destroy(gameObject);
            }
        }

        public override void Drop()
        {
            SetPlayerSpeedModifier( false );
            if( _VFX_OnBreak != null )
            {
                VfxManager.Get.PlayInWorld( _VFX_OnBreak, VfxManager.Flags.None, transform.position );
            }
            if (_avatarSprite != null)
            {
                _avatarSprite.sortWithObj = null;
                _avatarSprite.sortWithPriority = 0;
            }
            Destroy( gameObject );
        }

        /// <summary>
        /// Like Drop, but it also returns a living Player owner to its weapon-check idle state.
        /// </summary>
        public void ForceDrop()
        {
            SetPlayerSpeedModifier( false );
            if (_avatarSprite != null)
            {
                _avatarSprite.sortWithObj = null;
                _avatarSprite.sortWithPriority = 0;
            }
            if ( _VFX_OnBreak != null )
            {
                VfxManager.Get.PlayInWorld( _VFX_OnBreak, VfxManager.Flags.None, transform.position );
            }

            if ( Owner is Player && !Owner.IsDead)
            {
                ( ( Player ) ( Owner ) ).ChangeStateWeaponCheckWeapon_Idle();
            }
            Destroy( gameObject );
        }

        public override void Pickup(CombatEntity combatEntity)
        {
            base.Pickup(combatEntity);

            if (_avatarSprite != null)
            {
                // While carried, the rock is sorted against the carrier's sprite at priority 1.
                _avatarSprite.sortWithObj = combatEntity.CharacterSprite.gameObject;
                _avatarSprite.sortWithPriority = 1;
            }

            SetPlayerSpeedModifier( true );
        }

        /// <summary>
        /// Only players are affected. Picking up sets their speed to 0.5. Releasing sets it back to
        /// 1, preferring the last owner (the thrower) and otherwise the current owner.
        /// </summary>
        public void SetPlayerSpeedModifier( bool bSlowdown )
        {
            if ( bSlowdown )
            {
                Player playerWithWeapon = Owner as Player;
                if ( playerWithWeapon != null )
                {
                    playerWithWeapon.MovementSpeedModifier = 0.5f;
                }
            }
            else
            {
                Player playerWithWeapon = _LastOwner as Player;
                if ( playerWithWeapon != null ) // Last owner is a player, he was thrown
                {
                    playerWithWeapon.MovementSpeedModifier = 1.0f;
                }
                else // Maybe the last player dropped it by purpose
                {
                    playerWithWeapon = Owner as Player;
                    if ( playerWithWeapon != null )
                    {
                        playerWithWeapon.MovementSpeedModifier = 1.0f;
                    }
                }
            }
        }

        void OnEnable()
        {
            // Paired with OnDisable, which Unity also calls on destroy, so every registration is
            // matched by a removal.
            Singleton<BigRockWatcher>.instance.AddObject(this);
        }

        void OnDisable()
        {
            Singleton<BigRockWatcher>.instance.RemoveObject(this);
        }
    }

}
