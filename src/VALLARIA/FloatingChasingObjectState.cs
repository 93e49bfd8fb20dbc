/*
 * The states the chasing enemies' Fsm switches between. The abstract base caches the rigidbody and
 * plays an enter animation on each entry, and it supplies FindTarget and FaceTarget for choosing
 * and facing a player. Floating enemies run MoveToTarget and TurnAround, steering velocity
 * straight at the target and turning when it crosses sides. Ground-chasing enemies go from
 * Starting through GoToSpawnPoint to Moving, which accelerates toward the target until its chase
 * time runs out and then destroys the object. Explode freezes the body and destroys it once its
 * animation ends.
 */
using UnityEngine;

namespace VALLARIA
{
    public abstract class FloatingChasingObjectState : IState
    {
        public UnityEngine.MonoBehaviour Owner { get; set; }
        /// <summary>
        /// Null when the owner is not a FloatingChasingEntity; the members below assume the owner
        /// is one.
        /// </summary>
        protected FloatingChasingEntity Entity { get { return Owner as FloatingChasingEntity; } }
        public UnityEngine.Rigidbody EntityRigidbody { get; set; }
        protected virtual string EnterAnim { get { return string.Empty; } }

        public virtual void OnEnter()
        {
            // Looked up again on each entry, so states that read EntityRigidbody need this OnEnter
            // to have run first.
            EntityRigidbody = Entity.GetComponent<Rigidbody>();

            // An empty name skips both the animation and the gravity change. Each concrete state
            // here returns a non-empty name, so all of them turn gravity off.
            if (EnterAnim == string.Empty)
                return;

            Entity.PlayAnimation(EnterAnim);

            Entity.EntityPhysics.ApplyGravity = false;
        }

        protected void DebugLog(string szDebug)
        {
            Debug.LogFormat("<color=#0000ffff>FloatingChasingObjectState = </color>{0}", szDebug);
        }

        public virtual void OnUpdate()
        {
        }
        public virtual void OnFixedUpdate()
        {
        }

        public virtual void OnExit()
        {
        }

        /// <summary>
        /// Forwards to the owner's Fsm; the default priority of -1 is passed through unchanged.
        /// </summary>
        protected void ChangeState<T>(int priority = -1)
            where T : IState, new()
        {
            Entity.Fsm.ChangeState<T>(priority);
        }

        protected void JumpFallUpdate()
        {
        }

        protected void SetOnGroundNextState()
        {
        }

        /// <summary>
        /// Sets facing from the sign of the x offset to the target, and an offset of zero or less
        /// faces -1. Does nothing without a target.
        /// </summary>
        protected void FaceTarget()
        {
            if( Entity.mTarget != null)
            {
                int iSign = 0;
                if( (Entity.mTarget.transform.position - Entity.transform.position).x > 0.0f) 
                {
                    iSign = 1;
                }
                else
                {
                    iSign = -1;
                }

                Entity.Facing.SetFacingFromSign(iSign);
            }
        }

        protected void FindTarget()
        {
            Player[] lstPlayer = PlayerManager.Instance.Players;

            // With one slot empty, the other player is taken whatever mWhichToTarget says; with
            // both empty, the target becomes null.
            if(lstPlayer[0] == null)
            {
                Entity.mTarget = lstPlayer[1] != null ? lstPlayer[1].transform : null;
                return;
            }

            if(lstPlayer[1] == null)
            {
                Entity.mTarget = lstPlayer[0].transform;
                return;
            }

            switch(Entity.mWhichToTarget)
            {
                case FloatingChasingEntity.WhichToTarget.MostLeftOfScreen:
                {
                    // With equal x, this case picks the second player and the right-most case
                    // picks the first.
                    if(lstPlayer[0].transform.position.x < lstPlayer[1].transform.position.x)
                    {
                        Entity.mTarget = lstPlayer[0].transform;
                    }
                    else
                    {
                        Entity.mTarget = lstPlayer[1].transform;
                    }
                }
                break;

                case FloatingChasingEntity.WhichToTarget.MostRightOfScreen:
                {
                    if (lstPlayer[0].transform.position.x < lstPlayer[1].transform.position.x)
                    {
                        Entity.mTarget = lstPlayer[1].transform;
                    }
                    else
                    {
                        Entity.mTarget = lstPlayer[0].transform;
                    }
                }
                break;

                case FloatingChasingEntity.WhichToTarget.Player1:
                {
                    // Both player cases assign only when the first player's team is of type
                    // Player; otherwise mTarget keeps its previous value.
                    Team teamIndex = lstPlayer[0].Team;
                    if (teamIndex.TeamType == TeamType.Player)
                    {
                            Entity.mTarget = lstPlayer[0].transform;
                    }
                }
                break;

                case FloatingChasingEntity.WhichToTarget.Player2:
                {
                    Team teamIndex = lstPlayer[0].Team;
                    if (teamIndex.TeamType == TeamType.Player)
                    {
                            Entity.mTarget = lstPlayer[1].transform;
                    }
                }
                break;
            }
        }
    }

    public class FCO_Idle : FloatingChasingObjectState
    {
        /// <summary>
        /// Plays the move animation without touching velocity.
        /// </summary>
        protected override string EnterAnim { get { return Entity.ClassName + "Move"; } }

        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class FCO_MoveToTarget : FloatingChasingObjectState
    {
        protected override string EnterAnim { get { return Entity.ClassName + "Move"; } }

        public override void OnEnter()
        {
            base.OnEnter();
            // Facing is set on entry, which lets TurnAround hand control back here with the facing
            // updated.
            FindTarget();
            FaceTarget();
        }
        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // Retargeted every physics step, so the chase switches players as they move or join.
            FindTarget();
            if (Entity.mTarget == null)
            {
                // Without any player, the body is stopped and stays in this state.
                EntityRigidbody.velocity = Vector3.zero;
                return;
            }

            Vector3 vecTargetDirection = Entity.mTarget.transform.position - Entity.transform.position;

            // Only a target strictly on the other side triggers a turn; a target at equal x keeps
            // the chase going.
            if ((Entity.Facing.FacingSign == -1 && vecTargetDirection.x > 0.0f) ||
                (Entity.Facing.FacingSign == 1 && vecTargetDirection.x < 0.0f))
            {
                ChangeState<FCO_TurnAround>();
                return;
            }
            // Straight-line velocity of magnitude mSpeed.x that includes the y offset, so the
            // entity flies toward the target at any height.
            Vector3 vecMove = vecTargetDirection.normalized;
            vecMove *= Entity.mSpeed.x;
            EntityRigidbody.velocity = vecMove;
        }
        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class FCO_TurnAround : FloatingChasingObjectState
    {
        protected override string EnterAnim { get { return Entity.ClassName + "Turn"; } }

        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Keeps chasing during the turn and relies on mTarget already set by MoveToTarget; the
            // new facing comes from FaceTarget when MoveToTarget is entered again.
            Vector3 vecTargetDirection = Entity.mTarget.transform.position - Entity.transform.position;
            Vector3 vecMove = vecTargetDirection.normalized;
            vecMove *= Entity.mSpeed.x;
            EntityRigidbody.velocity = vecMove;

            if (!Entity.IsAnimFinished())
                return;

            ChangeState<FCO_MoveToTarget>();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class FCO_Explode : FloatingChasingObjectState
    {

        protected override string EnterAnim { get { return Entity.ClassName + "Explode"; } }

        public override void OnEnter()
        {
            base.OnEnter();
            // Stops motion so the explode animation plays in place.
            EntityRigidbody.velocity = Vector3.zero;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Polled each frame; FinishExploding destroys the object, which also removes it from
            // its manager.
            if (!Entity.IsAnimFinished())
                return;

            //Finish Animation and Explode.
            Entity.FinishExploding();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class FCO_GroundChasingAndSteering_Starting : FloatingChasingObjectState
    {
        protected override string EnterAnim { get { return Entity.ClassName + "StartUp"; } }

        private float fStartTime;
        public override void OnEnter()
        {
            base.OnEnter();
            FindTarget();
            EntityRigidbody.velocity = Vector3.zero;
            if(Entity is GroundChasingSteeringEntity)
            {
                fStartTime = (Entity as GroundChasingSteeringEntity)._Duration_Starting;
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            fStartTime -= Time.deltaTime;

            // Strict comparison: with 1.0 s, the switch happens on the first frame where the total
            // elapsed time exceeds 1.0.
            if(fStartTime < 0.0f)
            {
                ChangeState<FCO_GroundChasingAndSteering_GoToSpawnPoint>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
    public class FCO_GroundChasingAndSteering_GoToSpawnPoint : FloatingChasingObjectState
    {
        protected override string EnterAnim { get { return Entity.ClassName + "Move"; } }

        private float fSpeed;
        private AnimationCurve _AnimationCurve;
        private Vector3 _vecStart;
        private Vector3 _vecEnd;
        private float fCurrentTime;

        public override void OnEnter()
        {
            base.OnEnter();
            if (Entity is GroundChasingSteeringEntity)
            {
                // Progress per second: a duration of 0.5 gives 2, so fCurrentTime reaches 1 after
                // 0.5 s.
                fSpeed = 1.0f / (Entity as GroundChasingSteeringEntity)._Duration_MoveToSpawnPoint;
                _AnimationCurve = (Entity as GroundChasingSteeringEntity)._CurveToSpawnPoint;
                fCurrentTime = 0.0f;
                _vecStart = Entity.transform.position;
                _vecEnd = (Entity as GroundChasingSteeringEntity)._vec3SpawnPoint;
                SetPosition(0.0f);
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // fCurrentTime can pass 1 on the last frame; Vector3.Lerp clamps its factor, so with
            // no curve the body lands exactly on the end point.
            fCurrentTime += Time.deltaTime * fSpeed;
            SetPosition(fCurrentTime);

            if(fCurrentTime >= 1.0f)
            {
                ChangeState<FCO_GroundChasingAndSteering_Moving>();
            }
        }

        void SetPosition(float fpercent)
        {
            // The curve remaps linear progress; with no curve, the motion is linear.
            if (_AnimationCurve != null)
            {
                fpercent = _AnimationCurve.Evaluate(fpercent);
            }

            Vector3 pos = Vector3.Lerp(_vecStart, _vecEnd, fpercent);
            if (Entity is GroundChasingSteeringEntity)
            {
                var groundChasingEntity = Entity as GroundChasingSteeringEntity;
                if (groundChasingEntity._IsFireTornado)
                {
                    // Fire-tornado entities are held inside the area below for the whole move.
                    pos = KeepInArea(pos);
                }
            }
            // Moves the body through the rigidbody rather than the transform.
            EntityRigidbody.MovePosition(pos);
        }
        
        /// <summary>
        /// Clamps z to [-4.2, -1.8], then clamps x symmetrically to a limit that shrinks from 6.5
        /// at the lowest z to 4.5 at the highest. For z = -3.0, InverseLerp gives 0.5 and the limit
        /// is 5.5, so x = 7 becomes 5.5.
        /// </summary>
        public Vector3 KeepInArea(Vector3 vec3Position)
        {
            float maxX = 6.5f;
            float minX = 4.5f;
            float minZ = -4.2f;
            float maxZ = -1.8f;
            if(vec3Position.z < minZ)
            {
                vec3Position.z = minZ;
            }
            if (vec3Position.z > maxZ)
            {
                vec3Position.z = maxZ;
            }
            float f0To1 = Mathf.InverseLerp(minZ, maxZ, vec3Position.z);
            float AreaMaxX = Mathf.Lerp(maxX, minX, f0To1);
            if (vec3Position.x < -AreaMaxX)
            {
                vec3Position.x = -AreaMaxX;
            }
            if (vec3Position.x > AreaMaxX)
            {
                vec3Position.x = AreaMaxX;
            }

            return vec3Position;
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class FCO_GroundChasingAndSteering_WaitAtSpawnPoint : FloatingChasingObjectState
    {
        /// <summary>
        /// Holds still with the start-up animation for _Duration_WaitAtSpawnPoint, then starts
        /// chasing, using the same countdown rule as the starting state.
        /// </summary>
        protected override string EnterAnim { get { return Entity.ClassName + "StartUp"; } }

        private float fStartTime;

        public override void OnEnter()
        {
            base.OnEnter();
            FindTarget();
            EntityRigidbody.velocity = Vector3.zero;
            if (Entity is GroundChasingSteeringEntity)
            {
                fStartTime = (Entity as GroundChasingSteeringEntity)._Duration_WaitAtSpawnPoint;
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            fStartTime -= Time.deltaTime;

            if (fStartTime < 0.0f)
            {
                ChangeState<FCO_GroundChasingAndSteering_Moving>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class FCO_GroundChasingAndSteering_Moving : FloatingChasingObjectState
    {
        protected override string EnterAnim { get { return Entity.ClassName + "Move"; } }

        private GroundChasingSteeringEntity groundChasingEntity;

        /// <summary>
        /// Overwritten in OnEnter with the entity's chase duration.
        /// </summary>
        float fTimeCount = 15.0f;
        float fMaxSpeedX = 10.0f;
        private Vector3 currentVelocity = Vector3.zero;
        private Vector3 maxVelocity = Vector3.zero;
        private Vector3 acceleration = Vector3.zero;

        public override void OnEnter()
        {
            base.OnEnter();
            groundChasingEntity = (GroundChasingSteeringEntity)Entity;
            currentVelocity = Vector3.zero;
            fTimeCount = groundChasingEntity._Duration_Chasing;

            // Drawn on each entry and per axis, so each entity chases with its own limits; y is
            // never set and stays 0.
            maxVelocity.x = Random.Range(groundChasingEntity._MaxSpeed_Min.x, groundChasingEntity._MaxSpeed_Max.x);
            maxVelocity.z = Random.Range(groundChasingEntity._MaxSpeed_Min.z, groundChasingEntity._MaxSpeed_Max.z);

            acceleration.x = Random.Range(groundChasingEntity._Acceleration_Min.x, groundChasingEntity._Acceleration_Max.x);
            acceleration.z = Random.Range(groundChasingEntity._Acceleration_Min.z, groundChasingEntity._Acceleration_Max.z);

            EntityRigidbody.velocity = Vector3.zero;
        }
        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if(Entity.mTarget == null)
            {
                FindTarget();
            }
            // With no player found, velocity is not updated and the chase timer does not run.
            if (Entity.mTarget == null) { return; }

            Vector3 vecDirection = Entity.mTarget.transform.position - Entity.transform.position;
            vecDirection.y = 0.0f;
            vecDirection.Normalize();

            Vector3 vecMove = vecDirection;
            // Each step adds acceleration times the step length along the flat direction. With
            // acceleration.x of 20 and a 0.02 s step, x velocity grows by up to 0.4 per step and
            // reaches a limit of 10 after 25 steps.
            vecMove.x = vecMove.x * (acceleration.x * Time.fixedDeltaTime);
            vecMove.z = vecMove.z * (acceleration.z * Time.fixedDeltaTime);

            currentVelocity += vecMove;

            // Each axis is clamped to its own ± limit, so the combined speed can exceed either
            // limit on its own.
            if(currentVelocity.x < -maxVelocity.x) { currentVelocity.x = -maxVelocity.x; }
            else if(currentVelocity.x >  maxVelocity.x) { currentVelocity.x = maxVelocity.x; }

            if (currentVelocity.z < -maxVelocity.z) { currentVelocity.z = -maxVelocity.z; }
            else if (currentVelocity.z > maxVelocity.z) { currentVelocity.z = maxVelocity.z; }

            // y is always zero here, so vertical velocity is cancelled every step.
            EntityRigidbody.velocity = currentVelocity;

            // Counts the chase time down; once it goes below zero, the object is destroyed without
            // the death effect.
            fTimeCount -= Time.deltaTime;

            if(fTimeCount < 0.0f)
            {
                groundChasingEntity.GoDestroyObject();
            }
        }
        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class FCO_GroundChasingAndSteering_Ending : FloatingChasingObjectState
    {
        protected override string EnterAnim { get { return Entity.ClassName + "Ending"; } }

        public override void OnEnter()
        {
            base.OnEnter();
            // Stops motion and plays the ending animation; this state neither moves on nor
            // destroys the object.
            EntityRigidbody.velocity = Vector3.zero;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
