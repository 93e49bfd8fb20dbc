/*
 * Moves the enemy into a band of x offsets beside its target, using the outside-range settings.
 * Once the move call returns false, it hands off to AI_WaitOutsideRange and tells
 * CombatEnitityMainManager that the attacker has engaged. On entry, the side of the target comes
 * from Enemy.IsLeftOfTarget. On every update with a target, the side comes from the target's
 * facing, so the band flips as the target turns. OnEnter caches the target, both transforms and
 * EnemyInput, and resets the navmesh path before any update runs.
 */
using UnityEngine;


namespace VALLARIA
{
    public class AI_MoveToOutsideRange : EnemyAIState
    {
        public CombatEntity m_TargetEntity;
        public Transform m_TransformOfTarget;
        public Transform m_MyTransfrom;
        public EnemyInput EnemyInput;

        float fRangeX_Min;
        float fRangeX_Max;

        Vector3 vecNewRandomPos;

        bool bOnLeftOfTarget = true;

        float fOffset_Z = 0.05f;

        #region Enter/Exit/Update/Render

        public override void OnEnter()
        {
            base.OnEnter();
            m_TargetEntity = Enemy._target;
            m_TransformOfTarget = Enemy._target.transform;
            m_MyTransfrom = Enemy.transform;
            EnemyInput = Enemy.GetComponent<EnemyInput>();

            bOnLeftOfTarget = Enemy.IsLeftOfTarget;

            // On the left of the target the band is mirrored to negative offsets. For example,
            // Outside_Min 2 and Outside_Max 3 give -3 to -2.
            if (bOnLeftOfTarget)
            {
                fRangeX_Min = -Enemy._AISetting.InRangeVar_Outside_Max;
                fRangeX_Max = -Enemy._AISetting.InRangeVar_Outside_Min;
            }
            else
            {
                fRangeX_Min = Enemy._AISetting.InRangeVar_Outside_Min;
                fRangeX_Max = Enemy._AISetting.InRangeVar_Outside_Max;
            }

            NavMeshAgent.ResetPath(GetDestinationOfNavmeshFromTarget(fRangeX_Min, fRangeX_Max));
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (m_TargetEntity != null)
            {
                // A target facing sign of -1 puts the enemy on its left. The result is written
                // back to Enemy.IsLeftOfTarget, so later states start from the same side.
                if (m_TargetEntity.Facing.FacingSign == -1)
                {
                    Enemy.IsLeftOfTarget = true;
                    bOnLeftOfTarget = true;
                }
                else
                {
                    Enemy.IsLeftOfTarget = false;
                    bOnLeftOfTarget = false;
                }
            }

            if (bOnLeftOfTarget)
            {
                fRangeX_Min = -Enemy._AISetting.InRangeVar_Outside_Max;
                fRangeX_Max = -Enemy._AISetting.InRangeVar_Outside_Min;
            }
            else
            {
                fRangeX_Min = Enemy._AISetting.InRangeVar_Outside_Min;
                fRangeX_Max = Enemy._AISetting.InRangeVar_Outside_Max;
            }

            bool bMovedInRange = false;

            bMovedInRange = NavMesh_NavMeshAgentMove(fRangeX_Min, fRangeX_Max, DoInputToMoveInRange_Outside, false);

            if (!bMovedInRange)
            {
                ChangeState<AI_WaitOutsideRange>();
                CombatEnitityMainManager.GetInstance().AttackerEngageWithDefender_Callback(Enemy);
            }
        }

        #endregion

    }
}
