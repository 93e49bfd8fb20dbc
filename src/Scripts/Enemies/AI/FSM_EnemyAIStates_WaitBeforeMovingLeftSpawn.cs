/*
 * Holds a spawned enemy for Enemy.WaitBeforeMovingStart seconds, then switches to
 * AI_MoveLeftFromSpawn. Leaving for any other next state logs an error and turns the enemy's
 * colliders on as a fallback.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_WaitBeforeMovingLeftSpawn : EnemyAIState
    {

        float fWaitCountdown;

        #region Enter/Exit/Update/Render

        public override void OnEnter()
        {
            base.OnEnter();
            fWaitCountdown = Enemy.WaitBeforeMovingStart;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            fWaitCountdown -= Time.deltaTime;
            if (fWaitCountdown <= 0.0f)
            {
                ChangeState<AI_MoveLeftFromSpawn>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            if (!Enemy.FsmAIBrain.IsNextState<AI_MoveLeftFromSpawn>())
            {
                Debug.LogError("Something went Wrong with the AI! it should be AI_MoveLeftFromSpawn");
                Enemy.SetColliders(true);
            }
        }

        #endregion

    }

}
