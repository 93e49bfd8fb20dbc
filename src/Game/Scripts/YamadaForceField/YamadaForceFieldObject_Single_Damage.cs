using UnityEngine;

namespace VALLARIA
{
    /// <summary>
    /// Each object is the one that spin around the RC
    /// </summary>
    public class YamadaForceFieldObject_Single_Damage : CombatEntity
    {
        [NaughtyAttributes.BoxGroup("YamadaForceFieldObjecty")]
        [SerializeField]
        private GameObject _prefab_VFX_HitSomething = null;

        [NaughtyAttributes.BoxGroup("YamadaForceFieldObjecty")]
        [SerializeField]
        private Collider _AttackCollider = null;

        [NaughtyAttributes.BoxGroup("YamadaForceFieldObjecty")]
        [SerializeField]
        private Collider _DefendCollider = null;

        private Rigidbody _rigidBody = null;

        [NaughtyAttributes.BoxGroup("YamadaForceFieldObjecty")]
        [SerializeField]
        [FMODUnity.EventRef]
        private string _SFX_HitSomething = string.Empty;

        protected override void Awake()
        {
            base.Awake();

            _rigidBody = GetComponent<Rigidbody>();

            CurrentMove = CharacterDescription.MovesList[0];

            Unblockable = true;
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            HitId = UniqueHitId.GetId();

            EnableCollision(false);

            StartingStamina = 99999;
            Stamina = 99999;
        }

        protected override void OnDisable()
        {
            EnableCollision(false);

            base.OnDisable();
        }

        public void Move(Vector3 moveTo, bool bUseRidgidBody = true)
        {
            /// need to have this, because getComponet will fail if basic enemies has been destroyed. 
            if (_rigidBody == null)
            {
                _rigidBody = GetComponent<Rigidbody>();
            }

            if (bUseRidgidBody)
            {
                _rigidBody.MovePosition(moveTo); /// this is needed to wor with the projectile collider movement
            }
            else
            {
                // If we don`t use the _rigidBody.move, then we just re-position it to the new position.
                transform.position = moveTo;
            }
        }

        protected override void ChangeToAttackState()
        {
            /// don't change the current move at all.
        }

        public override void ReactGetHit()
        {
            GetHit();
        }

        public override void ReactKnockdown()
        {
            GetHit();
        }

        public override void ReactBlownback()
        {
            GetHit();
        }

        public override void ReactGroundhit()
        {
            GetHit();
        }

        public override void ReactHeldhit()
        {
            GetHit();
        }

        public override void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {
            base.HitSomething(victim, damageInfo);

            if (_prefab_VFX_HitSomething != null)
            {
                Vector3 vec = transform.position;

                if (!string.IsNullOrEmpty(_SFX_HitSomething))
                {
                    RCGAudio.instance.PlayOneShot(_SFX_HitSomething, default);
                }

                quaveLia.VfxManager.Get.PlayInWorld(
                    _prefab_VFX_HitSomething, quaveLia.VfxManager.Flags.None,
                    vec, true);
            }

            HitId = UniqueHitId.GetId();
            gameObject.SetActive(false);
        }

        private void GetHit()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// When we are summoning, we need to make sure we are enabling all collider to hit something. 
        /// </summary>
        public void EnableCollision(bool bEnable)
        {
            _AttackCollider.enabled = bEnable;
            _DefendCollider.enabled = bEnable;
        }
    }
}
