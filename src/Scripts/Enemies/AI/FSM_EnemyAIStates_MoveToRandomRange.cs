/*
 * Wanders the enemy toward a random point near where it stood on entry, giving up after five
 * seconds. Each update also checks the attack countdown. A positive countdown sends the enemy to
 * AI_MoveToRange. A false return from the move call, or a timeout that has run out, sends it to
 * AI_Idle.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_MoveToRandomRange : EnemyAIState
    {
        public Transform m_MyTransfrom;
        public EnemyInput EnemyInput;

        Vector2 vec2_WhereToTravel = new Vector2(2.0f, 2.0f);
        Vector3 vec3_TargetLocation;

        float fTimeOut;

        #region Enter/Exit/Update/Render

        public override void OnEnter()
        {
            base.OnEnter();
            DebugLog("AI_MoveToRandomRange");
            m_MyTransfrom = Enemy.transform;

            // Offsets are drawn within ±2 on x and z. For example, from (1, 0, 3) the goal lies
            // between x -1 and 3 and between z 1 and 5, with y forced to 0.
            float fRandomOffset_X = Random.Range(-vec2_WhereToTravel.x, vec2_WhereToTravel.x);
            float fRandomOffset_Z = Random.Range(-vec2_WhereToTravel.y, vec2_WhereToTravel.y);

            vec3_TargetLocation.x = m_MyTransfrom.position.x + fRandomOffset_X;
            vec3_TargetLocation.y = 0.0f;
            vec3_TargetLocation.z = m_MyTransfrom.position.z + fRandomOffset_Z;

            fTimeOut = 5.0f;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            fTimeOut -= Time.deltaTime;
            bool bMovedInRange = DoInputToMoveToLocation(m_MyTransfrom.position, vec3_TargetLocation, 0.5f, 0.5f);

            if (Enemy.Countdown_AttackTime > 0.0f)
            {
                ChangeState<AI_MoveToRange>();
            }

            if (!bMovedInRange || fTimeOut <= 0.0f)
            {
                ChangeState<AI_Idle>();
            }
        }

        #endregion

    }

}
