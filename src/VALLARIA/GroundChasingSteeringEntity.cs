/*
 * The ground-chasing variant of the floating enemy, holding the tuning values that the
 * ground-chasing states read. These cover the start-up, travel and chase durations, the curve and
 * spawn point for the move to its point, and the random ranges for speed and acceleration. At
 * Start it stops its own hitbox from colliding with other ground-chasing enemies' hurtboxes. Each
 * frame it can face its target, and it can die on the first hit it lands.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using NaughtyAttributes;
using quaveLia;

namespace VALLARIA
{
    public class GroundChasingSteeringEntity : FloatingChasingEntity
    {
        public SoundEnableOnAndOffWhenGroundChasingExist _groundChasingSound;
        public bool _IsFireTornado = false;

        [BoxGroup("GroundChasingSteeringEntity values")]
        public AnimationCurve _CurveToSpawnPoint;
        [BoxGroup("GroundChasingSteeringEntity values")]
        public Vector3 _MaxSpeed_Min;
        [BoxGroup("GroundChasingSteeringEntity values")]
        public Vector3 _MaxSpeed_Max;
        [BoxGroup("GroundChasingSteeringEntity values")]
        public Vector3 _Acceleration_Min;
        [BoxGroup("GroundChasingSteeringEntity values")]
        public Vector3 _Acceleration_Max;

        [BoxGroup("GroundChasingSteeringEntity values")]
        public bool _AlwaysFacingTarget;
        
        [BoxGroup("GroundChasingSteeringEntity values")]
        public bool _DieOnHitSomething;

        [BoxGroup("GroundChasingSteeringEntity values")]
        public float _Duration_Starting = 1.0f;

        [BoxGroup("GroundChasingSteeringEntity values")]
        public float _Duration_MoveToSpawnPoint = 1.0f;

        [BoxGroup("GroundChasingSteeringEntity values")]
        public float _Duration_WaitAtSpawnPoint = 1.0f;

        [BoxGroup("GroundChasingSteeringEntity values")]
        public float _Duration_Chasing = 10.0f;

        protected override void Start()
        {
            base.Start();
            // Only enemies in the list when this Start runs are covered; an enemy that starts
            // later runs the same loop for its own hitbox against the hurtboxes already present.
            if (mCollider_Hitbox != null) // if exist hit box , ignore other GroundChasingEnemyHurtBox
            {
                List<CombatEntity> _AllEntities = CombatEnitityMainManager.GetInstance(true).GetListOfCombatEntity(TeamType.Enemy);
                for (int i = 0; i < _AllEntities.Count; i++)
                {
                    GroundChasingSteeringEntity _iceEntity = _AllEntities[i] as GroundChasingSteeringEntity;
                    if (_iceEntity != null)
                    {
                        if (_iceEntity == this) { continue; }
                        if (_iceEntity.mCollider_Hurtbox != null)
                        {
                            Physics.IgnoreCollision(mCollider_Hitbox, _iceEntity.mCollider_Hurtbox);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Set by the manager to the spawn point's position and read as the end of the move to the
        /// spawn point.
        /// </summary>
        public Vector3 _vec3SpawnPoint { get; set; }

        protected override void Update()
        {
            base.Update();

            if (_AlwaysFacingTarget && mTarget != null)
            {
                // A target at equal x makes the entity face left.
                float fDirection = mTarget.transform.position.x - transform.position.x;
                if(fDirection > 0.0f)
                {
                    Facing.FaceRight();
                }
                else
                {
                    Facing.FaceLeft();
                }
            }
        }

        public override void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {
            base.HitSomething(victim, damageInfo);

            if (_DieOnHitSomething)
            {
                // DeathEvent ignores its argument and goes to DoHit, so passing null runs the
                // death effect and destroys the entity.
                DeathEvent(null);
            }
        }

        /// <summary>
        /// Destroys the object without DoHit's rotation and effect; the chasing state calls it when
        /// the chase time ends.
        /// </summary>
        public void GoDestroyObject()
        {
            Destroy(gameObject);
        }
    }
}
