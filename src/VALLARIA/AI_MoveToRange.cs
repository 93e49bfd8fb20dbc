/*
 * Enemy AI state that brings the enemy into a horizontal band beside its target, then hands over
 * to AI_ReadyToAttack. On entry it measures which side of the target the enemy stands on and
 * stores that on the enemy. It turns the melee range or the carried-object range into signed X
 * offsets and requests a nav-mesh path. Each update runs the shared nav-mesh move, with direct
 * outside-range steering as the fallback.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_MoveToRange : EnemyAIState
    {
        public Transform m_TransformOfTarget;
        public Transform m_MyTransfrom;
        public EnemyInput EnemyInput;

        private float fRangeX_Min;
        private float fRangeX_Max;
        bool bOnLeftOfTarget = true;

        float fOffset_Z = 0.05f;

        public override void OnEnter()
        {
            base.OnEnter();
            m_TransformOfTarget = Enemy._target.transform;
            m_MyTransfrom = Enemy.transform;
            this.EnemyInput = Enemy.GetComponent<EnemyInput>();

            if (m_MyTransfrom.position.x < m_TransformOfTarget.position.x)
            {
                Enemy.IsLeftOfTarget = true;
            }
            else
            {
                Enemy.IsLeftOfTarget = false;
            }

            bOnLeftOfTarget = Enemy.IsLeftOfTarget;

            float InRangeVar_Min = Enemy._AISetting.InRangeVar_Min;
            float InRangeVar_Max = Enemy._AISetting.InRangeVar_Max;

            if (Enemy.IsCarryingPickupObject())
            {
                InRangeVar_Min = Enemy._AISetting.Weapon_InRangeVarX_Min;
                InRangeVar_Max = Enemy._AISetting.Weapon_InRangeVarX_Max;
            }

            // On the left side the band becomes negative offsets, so Min stays the smaller value.
            // For example, range 1..2 gives -2..-1, meaning one to two units left of the target's
            // X.
            if (bOnLeftOfTarget)
            {
                fRangeX_Min = -InRangeVar_Max;
                fRangeX_Max = -InRangeVar_Min;
            }
            else
            {
                fRangeX_Min = InRangeVar_Min;
                fRangeX_Max = InRangeVar_Max;
            }
            SetLastPosOnEnter(m_MyTransfrom.position);
            Enemy.mNavMeshAgent.ResetPath(GetDestinationOfNavmeshFromTarget(fRangeX_Min, fRangeX_Max));
        }
        public override void OnUpdate()
        {
            base.OnUpdate();
            bool bContinue = true;
            bContinue = NavMesh_NavMeshAgentMove(fRangeX_Min, fRangeX_Max,new MyFailedCalculatedFunction(DoInputToMoveInRange_Outside));
            // A false result means no movement is left, so the enemy switches state and the combat
            // manager is told that this attacker has engaged.
            if (!bContinue)
            {
                ChangeState<AI_ReadyToAttack>();
                CombatEnitityMainManager.GetInstance().AttackerEngageWithDefender_Callback(Enemy);
            }
        }
    }
}
