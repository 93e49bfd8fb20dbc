/*
 * Holds a spawned enemy for Enemy.WaitBeforeMovingStart seconds, then switches to
 * AI_MoveDownFromSpawn. If the state is left for any other next state, exit logs an error and
 * turns the enemy's colliders on. AI_MoveDownFromSpawn's own exit would otherwise do that.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_WaitBeforeMovingDownSpawn : EnemyAIState
    {

        float fWaitCountdown;
        bool bFinish;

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
                bFinish = true;

                ChangeState<AI_MoveDownFromSpawn>(999);
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            if (!Enemy.FsmAIBrain.IsNextState<AI_MoveDownFromSpawn>())
            {
                Debug.LogError("Something went Wrong with the AI! it should be AI_MoveDownFromSpawn");
                Enemy.SetColliders(true);
            }
        }
        #endregion

    }

}
