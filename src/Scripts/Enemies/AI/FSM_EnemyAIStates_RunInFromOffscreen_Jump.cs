/*
 * Runs an enemy in from beside the camera and jumps once it has covered fHowFarToRunBeforeJump on
 * x. After it lands, it hands the enemy to AI_Idle. AI state changes are switched off on entry and
 * switched back on at exit. At exit, CombatEnitityMainManager is also asked to set the enemy to
 * attack its target, and colliders are turned on by tag.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_RunInFromOffscreen_Jump : EnemyAIState
    {
        int nDirectionToRun;

        Camera m_CurrCamera;

        float fHowFarToRunBeforeJump = 2.0f;

        float fStartX;

        /// <summary>
        /// Jump phase counter: -1 before the jump, 0 on the update that jumps, then one higher on
        /// every update after that.
        /// </summary>
        int  bJumping = -1;
        #region Enter/Exit/Update/Render/Collision

        public override void OnEnter()
        {
            base.OnEnter();
            bJumping = -1;
            m_CurrCamera = Camera.main;

            float fXDist = Enemy.transform.position.x - m_CurrCamera.transform.position.x;
            if (fXDist < 0)
                nDirectionToRun = 1;
            else
                nDirectionToRun = -1;

            EnemyInput.Move(nDirectionToRun, 0);
            EnemyInput.DoInput(VALLARIA.EnemyInput.typeOfInput.Run);

            Enemy.Facing.SetFacingFromSign(nDirectionToRun);

            fStartX = Enemy.transform.position.x;

            Enemy.SetAIChangeState(false);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            EnemyInput.Move(nDirectionToRun, 0);
            Enemy.Facing.SetFacingFromSign(nDirectionToRun);

            float fXDist = Enemy.transform.position.x - fStartX;
            
            if (bJumping < 0 && Mathf.Abs(fXDist) >= fHowFarToRunBeforeJump)
            {
                EnemyInput.Jump_Max();
                bJumping = 0;
            }

            if (bJumping < 0)
                return;

            bJumping++;

            // Landing checks start only after the counter passes 20 updates past the jump. From
            // then on, colliders are turned on whenever vertical velocity is not upward, and being
            // grounded ends the state.
            if (bJumping <= 20)
                return;

            if (Enemy.EntityPhysics.Velocity.y <= 0.0f)
                Enemy.SetColliders(true);

            if (Enemy.IsGrounded)
            {
                ChangeState_NonStandard<AI_Idle>();
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.SetAIChangeState(true);
            CombatEnitityMainManager.GetInstance().SetEnemyAIToAttackTarget(Enemy);

            Enemy.SetColliderByTag(true);
        }


        #endregion
    }
}
