/*
 * Shared run-up for running attacks. OnEnter reads the chosen detail as RunAttackDetails, fixes a
 * run direction toward the target, starts the run input and sets a 5-second budget. Each OnUpdate
 * steers along that direction. It stops the run when the budget runs out, a wall is ahead, or the
 * target falls behind. Within RangeWhenToAttack it calls the virtual DoAttack, which subclasses
 * extend with the real attack input, and then waits for the animation.
 */
using UnityEngine;
using UnityEngine.AI;


namespace VALLARIA
{
    public class AI_DoAttack_Running_Base : EnemyAIState
    {
        /// <summary>
        /// Set once in OnEnter: -1 when the target is left of the enemy, otherwise 1, including
        /// equal x. It is never reversed during the run.
        /// </summary>
        public int m_DirectionToRun = 0;
        /// <summary>
        /// Cast from AI_GetAttackDetailToUse, so a non-null detail chosen for a running attack must
        /// be a RunAttackDetails, or the cast throws.
        /// </summary>
        public AISetting.RunAttackDetails mRunAttackDetails;
        public bool bAttacking = false;
        protected bool mbLastPostionSet = false;
        protected Vector3 mLastPosition = Vector3.zero;
        /// <summary>
        /// Seconds of running allowed before giving up. It is reset to 5 on entry and reduced by
        /// Time.deltaTime on each run-phase update.
        /// </summary>
        protected float fRunTimeBeforeAttacking = 5f;

        public AI_DoAttack_Running_Base()
        {

        }

        public override void OnEnter()
        {
            base.OnEnter();
            bAttacking = false;
            mRunAttackDetails = (AISetting.RunAttackDetails)Enemy.AI_GetAttackDetailToUse();
            float fDistance = Enemy._target.transform.position.x - Enemy.transform.position.x;
            if (fDistance < 0)
            {
                m_DirectionToRun = -1;
            }
            else
            {
                m_DirectionToRun = 1;
            }

            EnemyInput.Move(m_DirectionToRun, 0);
            EnemyInput.DoInput(EnemyInput.typeOfInput.Run, 0f);
            fRunTimeBeforeAttacking = 5f;

            mbLastPostionSet = false;
        }

        

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (Enemy.Climb.IsClimbing)
            {
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
                return;
            }

            if (Enemy._target == null)
            {
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
                return;
            }

            if (bAttacking == false)
            {
                int nDirZ = 0;

                Vector3 diff = Enemy._target.transform.position - Enemy.transform.position;
                Vector3 predictedPositionOfTarget = CombatEnitityMainManager.GetInstance(true).PredictPosition(Enemy._target, mRunAttackDetails.RangeWhenToAttack_ChasingPredictAhead, 0.1f);
                // The range and overshoot tests below use the gap to the target's predicted
                // position, looked ahead by RangeWhenToAttack_ChasingPredictAhead.
                diff = predictedPositionOfTarget - Enemy.transform.position;
                // Depth steering applies only during a chasing attack and has a 0.2 dead zone on
                // z.
                if (Enemy.bDoingChasingAttack && Mathf.Abs(diff.z) >= 0.2f)
                {
                    if (diff.z < 0)
                    {
                        nDirZ = -1;
                    }
                    else
                    {
                        nDirZ = 1;
                    }
                }
                EnemyInput.Move(m_DirectionToRun, nDirZ);


                fRunTimeBeforeAttacking -= Time.deltaTime;

                //Check wall in front of enemy
                bool bWallInFrontOfEnemy = false;
                // The probe point lies one unit ahead along the run direction, at the enemy's
                // height.
                float fDistanceToDetectWall = 1f;
                Vector3 DetectionPos = Enemy.transform.position;
                DetectionPos.x += (fDistanceToDetectWall * m_DirectionToRun);
                NavMeshHit mNavMeshHit;
                if (NavMesh.Raycast(Enemy.transform.position, DetectionPos, out mNavMeshHit, NavMesh.AllAreas))
                {
                    // A NavMesh edge hit counts as a wall unless its normal is exactly +z or -z,
                    // that is, an edge running parallel to the run.
                    if (mNavMeshHit.normal.z != 1f)
                    {
                        if (mNavMeshHit.normal.z != -1f)
                        {
                            bWallInFrontOfEnemy = true;
                        }
                           
                    }
                }

                if (bWallInFrontOfEnemy == false)
                {
                    // If the NavMesh finds no blocker, a physics linecast on the Default layer,
                    // from half a unit above the enemy to the probe point, still checks for
                    // geometry.
                    Vector3 LinecastStartPosition = Enemy.transform.position;
                    LinecastStartPosition.y += 0.5f;
                    DetectionPos.y = LinecastStartPosition.y;
                    int layerMask = 1 << LayerMask.NameToLayer("Default");
                    RaycastHit mRaycastHit;
                    if (Physics.Linecast(LinecastStartPosition, DetectionPos, out mRaycastHit, layerMask))
                    {
                        bWallInFrontOfEnemy = true;
                    }
                }
                

                bool bStopRunning = false;
                if (fRunTimeBeforeAttacking <= 0 || bWallInFrontOfEnemy)
                {
                    bStopRunning = true;
                }
                else
                {
                    // Range is checked before side: with RangeWhenToAttack 1.5, a predicted x gap
                    // of -1.2 attacks now even while running right.
                    if (Mathf.Abs(diff.x) <= mRunAttackDetails.RangeWhenToAttack)
                    {
                        DoAttack();
                        return;
                    }
                    else if (diff.x > 0 && m_DirectionToRun < 0)
                    {
                        bStopRunning = true;
                    }
                    else if (diff.x < 0 && m_DirectionToRun > 0)
                    {
                        bStopRunning = true;
                    }
                }

                if (bStopRunning)
                {
                    EnemyInput.Move(0, 0);
                    EnemyInput.ToggleInput(EnemyInput.typeOfInput.Run, false);
                    Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
                }
            }
            else //Attacking
            {
                if (Enemy.IsAnimFinished())
                {
                    Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
                }
            }
        }

        public virtual void DoAttack()
        {
            bAttacking = true;
        }

        public override void OnExit()
        {
            base.OnExit();
            EnemyInput.Move(0, 0);
            Enemy.SetAIChangeState(true);
        }
    }

}
