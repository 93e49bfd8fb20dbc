/*
 * Uses the same outside-range approach as AI_MoveToOutsideRange, but picks the side the opposite
 * way from the target's facing: a facing sign of 1 places the enemy on the left. Entry takes the
 * side from Enemy.IsLeftOfTarget, builds the mirrored x band and resets the navmesh path. Each
 * update rebuilds the band. When the move call returns false, it switches to AI_WaitOutsideRange
 * and reports the engagement to CombatEnitityMainManager.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_MoveToOutsideRange_Otherside : EnemyAIState
    {
        public CombatEntity m_TargetEntity;
        public Transform m_TransformOfTarget;
        public Transform m_MyTransfrom;
        public EnemyInput EnemyInput;

        float fRangeX_Min;
        float fRangeX_Max;

        bool bOnLeftOfTarget = true;

        float fOffset_Z = 0.05f;

        float fOutsideRangeX = 1.0f;

        #region Enter/Exit/Update/Render

        public override void OnEnter()
        {
            base.OnEnter();
            m_TargetEntity = Enemy._target;
            m_TransformOfTarget = Enemy._target.transform;
            m_MyTransfrom = Enemy.transform;
            EnemyInput = Enemy.GetComponent<EnemyInput>();

            bOnLeftOfTarget = Enemy.IsLeftOfTarget;

            // On the left the band is mirrored: Outside_Min 2 and Outside_Max 3 become -3 to -2.
            if (bOnLeftOfTarget)
            {
                fRangeX_Min = -Enemy._AISetting.InRangeVar_Outside_Max;
                fRangeX_Max = -Enemy._AISetting.InRangeVar_Outside_Min;
                fOutsideRangeX = fRangeX_Max + 1.0f;
            }
            else
            {
                fRangeX_Min = Enemy._AISetting.InRangeVar_Outside_Min;
                fRangeX_Max = Enemy._AISetting.InRangeVar_Outside_Max;
                fOutsideRangeX = fRangeX_Min - 1.0f;
            }

            NavMeshAgent.ResetPath(GetDestinationOfNavmeshFromTarget(fRangeX_Min, fRangeX_Max));
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // With no target the update does nothing, so the side and band stay as they were.
            if (m_TargetEntity == null)
                return;

            // Unlike AI_MoveToOutsideRange, the chosen side is kept in this state only and is not
            // written back to Enemy.IsLeftOfTarget.
            if (m_TargetEntity.Facing.FacingSign == 1)
                bOnLeftOfTarget = true;
            else
                bOnLeftOfTarget = false;

            if (bOnLeftOfTarget)
            {
                fRangeX_Min = -Enemy._AISetting.InRangeVar_Outside_Max;
                fRangeX_Max = -Enemy._AISetting.InRangeVar_Outside_Min;
                fOutsideRangeX = fRangeX_Max + 1.0f;
            }
            else
            {
                fRangeX_Min = Enemy._AISetting.InRangeVar_Outside_Min;
                fRangeX_Max = Enemy._AISetting.InRangeVar_Outside_Max;
                fOutsideRangeX = fRangeX_Min - 1.0f;
            }

            bool bMovedInRange = NavMesh_NavMeshAgentMove(fRangeX_Min, fRangeX_Max, DoInputToMoveInRange_Outside, false);

            if (!bMovedInRange)
            {
                ChangeState<AI_WaitOutsideRange>();
                CombatEnitityMainManager.GetInstance().AttackerEngageWithDefender_Callback(Enemy);
            }
        }

        #endregion

    }
}
