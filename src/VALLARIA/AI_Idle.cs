/*
 * Idle enemy AI state: it keeps the enemy standing still by sending zero movement on entry and on
 * every update. It also has helpers that send an enemy attacking its target to AI_MoveToRange.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_Idle : EnemyAIState
    {
        float m_fWaitToRetest;
        bool mOnFirstUpdate;

        public override void OnEnter()
        {
            base.OnEnter();
            this.EnemyInput.Move(0, 0);
            mOnFirstUpdate = false;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            this.EnemyInput.Move(0, 0);
        }

        void CheckAndChangeStateToMoveToRange()
        {
            if (Enemy.IsAttackingTarget)
            {
                ChangeState<AI_MoveToRange>();
            }
            else
            {
                // When the enemy is not attacking, this helper stays idle and rolls a new wait
                // time between the AI setting's minimum and maximum.
                m_fWaitToRetest = Random.Range(Enemy._AISetting.IdleRetest_Min, Enemy._AISetting.IdleRetest_Max);
            }
        }

        void CheckAndChangeStateToMoveToRangeOrMoveToRandomLocation()
        {
            if (Enemy.IsAttackingTarget)
            {
                ChangeState<AI_MoveToRange>();
            }
            else
            {
                ChangeState<AI_MoveToRandomRange>();
            }
        }
    }
}
