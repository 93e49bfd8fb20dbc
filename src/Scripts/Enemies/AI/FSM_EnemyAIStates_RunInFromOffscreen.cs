/*
 * Runs an enemy that starts off screen sideways toward the main camera. It stops when its x is
 * within RunIntoTheScreenFromOffscreen_FromCamera of the camera's x or when five seconds have
 * passed. After that, each update asks CombatEnitityMainManager to set it to attack its target.
 * Exit clears the move input and turns colliders back on by tag.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_RunInFromOffscreen : EnemyAIState
    {
        int nDirectionToRun;

        Camera m_CurrCamera;

        float fRunInTimer = 5.0f;

        #region Enter/Exit/Update/Render/Collision

        public override void OnEnter()
        {
            base.OnEnter();
            m_CurrCamera = Camera.main;

            float fXDist = Enemy.transform.position.x - m_CurrCamera.transform.position.x;
            // For example, an enemy at x -12 with the camera at 0 gives -12, so it runs in the +1
            // direction. At or to the right of the camera it runs in the -1 direction.
            if (fXDist < 0)
                nDirectionToRun = 1;
            else
                nDirectionToRun = -1;

            EnemyInput.Move(nDirectionToRun, 0);
            EnemyInput.DoInput(VALLARIA.EnemyInput.typeOfInput.Run);

            Enemy.Facing.SetFacingFromSign(nDirectionToRun);

            fRunInTimer = 5.0f;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            EnemyInput.Move(nDirectionToRun, 0);
            Enemy.Facing.SetFacingFromSign(nDirectionToRun);

            float fXDist = Enemy.transform.position.x - m_CurrCamera.transform.position.x;
            fRunInTimer -= Time.deltaTime;
            bool bDone = false;
            if (Mathf.Abs(fXDist) < Enemy._AISetting.RunIntoTheScreenFromOffscreen_FromCamera)
            {
                bDone = true;
            }
            if (fRunInTimer <= 0.0f)
                bDone = true;

            if (bDone)
            {
                CombatEnitityMainManager.GetInstance().SetEnemyAIToAttackTarget(Enemy);
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            EnemyInput.Move(0, 0);

            Enemy.SetColliderByTag(true);
        }


        #endregion
    }
}
