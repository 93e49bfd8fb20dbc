/*
 * Keeps pushing toward the facing side until the enemy is grounded, then requests AI_Idle.
 * Movement is set after the grounded check, so it is also sent on that last update, and OnExit
 * zeroes it.
 */
using UnityEngine;


namespace VALLARIA
{
    public class AI_ForwardUntilLanded : EnemyAIState
    {
        public AI_ForwardUntilLanded()
        {
        }
        public override void OnEnter()
        {
            base.OnEnter();

        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (Enemy.IsGrounded)
            {
                ChangeState<AI_Idle>((int)UpdateType.Update);
            }

            EnemyInput.Move(Enemy.Facing.FacingSign, 0);
        }

        public override void OnExit()
        {
            base.OnExit();
            EnemyInput.Move(0, 0);
        }
    }
}
