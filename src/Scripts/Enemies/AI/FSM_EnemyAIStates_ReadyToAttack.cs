/*
 * Keeps an enemy lingering beside its target while the enemy's attack countdown runs down, then
 * sends it to AI_MoveToAttackRange. Entry picks a target-relative x band from the AI settings,
 * arms the countdown and resets the navmesh path. Every InRangeVar_Outside_MoveTime seconds, the
 * update switches between holding that band through the navmesh and drifting to a random nearby
 * point. How fast the countdown falls depends on fAgressiveness, on whether the enemy is
 * aggressive or attacking, and on whether the target is down.
 */
using UnityEngine;

namespace VALLARIA
{
    //Stand back then try to attack
    public class AI_ReadyToAttack : EnemyAIState
    {
        public Transform m_TransformOfTarget;
        public Transform m_MyTransfrom;
        public EnemyInput EnemyInput;

        float fRangeX_Min;
        float fRangeX_Max;

        Vector3 vec3Position_MoveTo;

        float fTimeWaitBeforeMoveToNewLocation;

        bool bOnLeftOfTarget = true;

        float fOffset_Z = 0.05f;

        /// <summary>
        /// Scales Time.deltaTime when draining Enemy.Countdown_AttackTime, so a value of 2.0 halves
        /// the wait.
        /// </summary>
        public float fAgressiveness = 1.0f;

        /// <summary>
        /// True while the enemy follows the x band around the target, false while it drifts to
        /// vec3Position_MoveTo. It flips each time the move timer runs out.
        /// </summary>
        bool bStayInRange = true;
        #region Enter/Exit/Update/Render

        public override void OnEnter()
        {
            base.OnEnter();
            if (Enemy._target == null)
                return;

            m_TransformOfTarget = Enemy._target.transform;
            m_MyTransfrom = Enemy.transform;
            EnemyInput = Enemy.GetComponent<EnemyInput>();

            bOnLeftOfTarget = Enemy.IsLeftOfTarget;

            float fRangeMin = Enemy._AISetting.InRangeVar_Min;
            float fRangeMax = Enemy._AISetting.InRangeVar_Max;

            // Carrying a pickup swaps in the weapon range settings before the band is mirrored.
            if (Enemy.IsCarryingPickupObject())
            {
                fRangeMin = Enemy._AISetting.Weapon_InRangeVarX_Min;
                fRangeMax = Enemy._AISetting.Weapon_InRangeVarX_Max;
            }

            // On the left of the target the band becomes negative offsets. For example,
            // InRangeVar_Min 1 and InRangeVar_Max 2 give -2 to -1.
            if (bOnLeftOfTarget)
            {
                fRangeX_Min = -fRangeMax;
                fRangeX_Max = -fRangeMin;
            }
            else
            {
                fRangeX_Min = fRangeMin;
                fRangeX_Max = fRangeMax;
            }


            Enemy.SetIsAggressive();

            // A countdown left over from an earlier visit is kept; only a spent one is rolled
            // again.
            if (Enemy.Countdown_AttackTime <= 0)
            {
                ResetTimeToAttack();
            }

            // With Percent_AttackButNoWait at 0.3, a roll of 0.2 sets the countdown to a tiny
            // positive value. The first update that drains anything then ends the wait.
            if (Enemy._AISetting.Percent_AttackButNoWait > 0)
            {
                float fRand = Random.Range(0.0f, 1.0f);
                if (fRand < Enemy._AISetting.Percent_AttackButNoWait)
                    Enemy.Countdown_AttackTime = .00001f;
            }

            Enemy.mNavMeshAgent.ResetPath(GetDestinationOfNavmeshFromTarget(fRangeX_Min, fRangeX_Max));

            fTimeWaitBeforeMoveToNewLocation = Enemy._AISetting.InRangeVar_Outside_MoveTime;
        }

        /// <summary>
        /// Picks a point within 1.5 units of the enemy on z. On x, the offset is drawn from -1.5 to
        /// 0 when the enemy is left of the target and from 0 to 1.5 when it is right of it. It also
        /// restarts the move timer.
        /// </summary>
        void GetRandomLocation()
        {
            Vector3 vec3Loc = Enemy.transform.position;

            float fRand_Range = 1.5f;
            float fRand_Range_Left = 0.0f;

            float fRand_X = Random.Range(-fRand_Range, fRand_Range);
            if (bOnLeftOfTarget)
            {
                fRand_X = Random.Range(-fRand_Range, fRand_Range_Left);
            }
            else
            {

                fRand_X = Random.Range(fRand_Range_Left, fRand_Range);
            }
            

            float fRand_Z = Random.Range(-fRand_Range, fRand_Range);

            vec3Position_MoveTo = vec3Loc;
            vec3Position_MoveTo.x += fRand_X;
            vec3Position_MoveTo.z += fRand_Z;

            fTimeWaitBeforeMoveToNewLocation = Enemy._AISetting.InRangeVar_Outside_MoveTime;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // m_MyTransfrom is not assigned when OnEnter returned early for lack of a target, and
            // in that case the update skips everything.
            if (m_MyTransfrom == null)
                return;
            if (Enemy._target == null)
                ChangeState<AI_Idle>();

            fTimeWaitBeforeMoveToNewLocation -= Time.deltaTime;
            if (fTimeWaitBeforeMoveToNewLocation <= 0.0f)
            {
                bStayInRange = !bStayInRange;

                GetRandomLocation();
            }

            if (bStayInRange)
            {
                NavMesh_NavMeshAgentMove(fRangeX_Min, fRangeX_Max, DoInputToMoveInRange, true);
            }
            else
            {
                DoInputToMoveInRange(m_MyTransfrom.position, vec3Position_MoveTo, -0.5f, 0.5f, 0.5f, true);
            }

            

            // Drain rate example: a 0.02 s frame at fAgressiveness 1 removes 0.02, or 0.005 when
            // the enemy is not aggressive. While the enemy is in EnemyAttack the rate is zero.
            float fTimeToSubtract = Time.deltaTime * fAgressiveness;

            if (!Enemy.IsAggressive ||
                Enemy.Fsm.IsCurrentState<EnemyAttack>())
                fTimeToSubtract *= 0.25f;

            if (Enemy.Fsm.IsCurrentState<EnemyAttack>())
                fTimeToSubtract = 0.0f;

            bool bTargetIsDown = false;
            if (Enemy._target == null)
            {
                Debug.Log("No longer has target");
                ChangeState<AI_Idle>();
                return;
            }
            else
            {
                // A target that is lying, getting up or dead pauses the countdown. A false
                // Debug_AttackTarget setting, checked below, pauses it as well.
                if (Enemy._target.IsLying ||
                Enemy._target.Fsm.IsCurrentState<PlayerGetup>() ||
                Enemy._target.Fsm.IsCurrentState<EnemyGetup>() ||
                Enemy._target.IsDead)
                {
                    bool bBoool = false;
                    if (Enemy._target is EnemyEnitity)
                    {
                        bBoool = ((EnemyEnitity)Enemy._target).IsCurrentlyLieState();
                    }

                    if (
                        Enemy._target.Fsm.IsCurrentState<PlayerLie>() ||
                        Enemy._target.Fsm.IsCurrentState<PlayerBlownback>() ||
                        Enemy._target.Fsm.IsCurrentState<PlayerKnockdownBounce>() ||
                        Enemy._target.Fsm.IsCurrentState<PlayerGetup>() ||
                        bBoool ||
                        Enemy._target.Fsm.IsCurrentState<EnemyBlownback>() ||
                        Enemy._target.Fsm.IsCurrentState<EnemyKnockdownBounce>() ||
                        Enemy._target.Fsm.IsCurrentState<EnemyGetup>())
                        bTargetIsDown = true;
                    else
                        bTargetIsDown = true;
                }
            }

            if (!Enemy._AISetting.Debug_AttackTarget)
                bTargetIsDown = true;

            if (bTargetIsDown)
                fTimeToSubtract = 0.0f;

            Enemy.Countdown_AttackTime -= fTimeToSubtract;

            if (Enemy.Countdown_AttackTime <= 0.0f)
            {
                EnemyInput.Move(0, 0);
                ChangeState<AI_MoveToAttackRange>();
            }
        }

        /// <summary>
        /// Rolls a new countdown between AttackTime_Min and AttackTime_Max. For example, settings
        /// of 2 and 4 give any value in that span.
        /// </summary>
        public void ResetTimeToAttack()
        {
            Enemy.Countdown_AttackTime = Random.Range(Enemy._AISetting.AttackTime_Min, Enemy._AISetting.AttackTime_Max);
        }

        #endregion

    }

}
