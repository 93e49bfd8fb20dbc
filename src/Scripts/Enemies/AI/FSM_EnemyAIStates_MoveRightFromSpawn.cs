/*
 * Walks a newly spawned enemy along +x by fHowFarDown, which is used here as a horizontal
 * distance. Once it gets there, each update asks CombatEnitityMainManager to set it to attack its
 * target. Exit clears the move input and turns its colliders back on.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_MoveRightFromSpawn : EnemyAIState
    {

        float fHowFarDown_World;
        float fHowFarDown = 1.0f;

        #region Enter/Exit/Update/Render

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, starting at x 3, the state is done once x reaches 4 or more.
            fHowFarDown_World = Enemy.transform.position.x + fHowFarDown;

            EnemyInput.Move(1, 0);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (Enemy.transform.position.x >= fHowFarDown_World)
            {
                CombatEnitityMainManager.GetInstance().SetEnemyAIToAttackTarget(Enemy);
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            EnemyInput.Move(0, 0);
            Enemy.SetColliders(true);
        }
        #endregion
    }

}
