/*
 * A combat enemy that floats toward a player and dies on any hit. The manager spawns it, links
 * itself through SetSpawnBy and picks its first state, and the states drive its rigidbody, since
 * FixedUpdate does nothing here. Every hit reaction and death goes to DoHit, which turns the body
 * away from the hit, plays the death effect and destroys the object. OnDestroy then tells the
 * spawning manager to drop it from its list. An enemy of another team entering the explode area
 * switches it to the explode state a frame later, and that state ends in FinishExploding.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using NaughtyAttributes;
using quaveLia;
using RalleLio;

namespace VALLARIA
{
    public class FloatingChasingEntity : CombatEntity
    {
        /// <summary>
        /// Manager that spawned this entity; it stays null when the entity was not created by a
        /// manager, and OnDestroy then skips deregistration.
        /// </summary>
        private FloatingChasingObjectManager _spawnBy;

        #region Public Fields

        /// <summary>
        /// Transform the chase states steer toward; FindTarget fills it from the player list and
        /// sets it to null when neither player slot holds a player.
        /// </summary>
        [HideInInspector]
        public Transform mTarget;

        #endregion Public Fields

        #region Inspector Fields

        /// <summary>
        /// Only the x component is read by the move states, as the speed along the normalized
        /// direction to the target.
        /// </summary>
        [BoxGroup("FloatingChasingEntity values")]
        public Vector3 mSpeed;

        [BoxGroup("FloatingChasingEntity values")] [SerializeField]
        private GameObject mVFX_Death;

        [BoxGroup("FloatingChasingEntity values")]
        [SerializeField]
        private GameObject mVFX_Explode;

        [BoxGroup("FloatingChasingEntity values")]
        [SerializeField]
        protected Collider mCollider_Hurtbox = null;

        [BoxGroup("FloatingChasingEntity values")]
        [SerializeField]
        protected Collider mCollider_Hitbox = null;

        public enum WhichToTarget
        {
            MostLeftOfScreen,
            MostRightOfScreen,
            Player1,
            Player2
        }

        /// <summary>
        /// Chooses which player FindTarget picks; the manager overwrites it with the spawn point's
        /// setting at spawn.
        /// </summary>
        public WhichToTarget mWhichToTarget = WhichToTarget.MostLeftOfScreen;

        #endregion Inspector Fields

        #region Unity Event Functions

        private void Awake()
        {
            base.Awake();

            Unblockable = true;
        }

        protected override void FixedUpdate()
        {
            //You don't need to call Movement.FixedUpdate because it is done in
            //each of the state.
        }

        public void SetSpawnBy(FloatingChasingObjectManager inSpawner)
        {
            _spawnBy = inSpawner;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Only manager-spawned entities report their removal, which keeps the manager's count
            // and OnRemove event in step with destruction.
            if (_spawnBy != null)
            {
                _spawnBy.RemoveFromList(this);
            }
        }

        #endregion Unity Event Functions

        #region Public Methods

        /// <summary>
        /// Picks the attack state in priority order: a master puppet throws when the current move
        /// is a throw and otherwise uses the master attack; a non-master jumps to attack when it
        /// can air attack or is climbing; anything else uses the ground attack.
        /// </summary>
        protected override void ChangeToAttackState()
        {
            if (Puppet.IsMaster)
            {
                if (CurrentMove is ThrowMoveDescription)
                {
                    ChangeState<EnemyMasterThrow>();

                    //Notify the Slave of the throw.
                    Puppet.Slave.Thrown();
                }
                else
                {
                    ChangeState<EnemyMasterAttack>();
                }
            }
            else if (CanAirAttack || Climb.IsClimbing)
            {
                ChangeState<EnemyJumpAttack>();
            }
            else
            {
                ChangeState<EnemyAttack>();
            }
        }

        /// <summary>
        /// Each hit reaction below, and death, ends in DoHit, so any hit destroys this entity
        /// instead of playing a reaction.
        /// </summary>
        public override void ReactGetHit()
        {
            DoHit();
        }

        public override void ReactKnockdown()
        {
            DoHit();
        }

        public override void ReactBlownback()
        {
            DoHit();
        }

        public override void ReactGroundhit()
        {
            DoHit();
        }

        public override void ReactHeldhit()
        {
            DoHit();
        }

        public override void DeathEvent(DamageInfo damageInfo)
        {
            DoHit();
        }

        #endregion Public Methods

        #region Private Methods

        private void DoHit()
        {
            // The direction runs from the hitbox centre to the last hit point, with y mirrored. A
            // hit to the right gives (1,0,0), angle 90 and z rotation 90; a hit to the left gives
            // z rotation -90; a hit directly above gives (0,-1,0) after the flip, so angle 180.
            Vector3 vecHitDirection = LastHitPosition.Get() - mCollider_Hitbox.bounds.center;
            vecHitDirection.Normalize();
            vecHitDirection.y = -vecHitDirection.y;
            var angle = Vector3.Angle(vecHitDirection, Vector3.up);

            // Vector3.Angle is unsigned, so the sign of x decides which way around z the body
            // turns.
            if (vecHitDirection.x < 0f)
                transform.eulerAngles = new Vector3(0f, 0f, -angle);
            else
                transform.eulerAngles = new Vector3(0f, 0f, angle);

            //Spawn the vfx at death location
            var obj = VfxManager.Get.Play(mVFX_Death, transform, VfxManager.Flags.FireAndForget | VfxManager.Flags.InheritParentPosition);
            // The death effect is attached to this transform; its SortProxy, if any, is refreshed
            // before the object is destroyed below.
            var proxy = obj.Vfx.GetComponentInChildren<SortProxy>();
            if (proxy != null)
                proxy.updateTarget();

            Destroy(gameObject);
        }


        //Public for animation event.
        public void _Animation_PlayExplodeVFX()
        {
            // Placed in the world at the current position rather than under this transform.
            var obj = VfxManager.Get.PlayInWorld(mVFX_Explode, VfxManager.Flags.FireAndForget, transform.position);
            var proxy = obj.Vfx.GetComponentInChildren<SortProxy>();
            
            if (proxy != null)
                proxy.updateTarget();
        }
        //Public for animation event.
        public void FinishExploding()
        {
           Destroy(gameObject);
        }

        /// <summary>
        /// Any collider whose parents carry a Team of a different type starts the explosion;
        /// colliders without a Team, and teammates, are ignored. Each matching trigger starts its
        /// own coroutine.
        /// </summary>
        public void ExplodeArea_OnTrigger(CollisionResponse collisionResponse, Collider collider)
        {
            var team = collider.GetComponentInParent<Team>();

            if (team == null)
                return;

            if (team.TeamType != Team.TeamType)
                StartCoroutine(waitThenExplode());
        }

        private IEnumerator waitThenExplode()
        {
            // Waits one frame, so the state change happens after the trigger callback rather than
            // inside it.
            yield return null;
            ChangeState<FCO_Explode>();
        }


        #endregion Private Methods
    }
}
