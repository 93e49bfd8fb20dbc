/*
 * Walks a newly spawned enemy down the z axis by fHowFarDown. Once it gets there, each update asks
 * CombatEnitityMainManager to set it to attack its target. Exit clears the move input and turns
 * its colliders back on.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_MoveDownFromSpawn : EnemyAIState
    {

        float fHowFarDown_World;
        float fHowFarDown = 1.0f;

        #region Enter/Exit/Update/Render

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, starting at z 5 gives a threshold of 4, so the state is done once z is
            // 4 or lower.
            fHowFarDown_World = Enemy.transform.position.z - fHowFarDown;

            EnemyInput.Move(0, -1);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (Enemy.transform.position.z <= fHowFarDown_World)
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
