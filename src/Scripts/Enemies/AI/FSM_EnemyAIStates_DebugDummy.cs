using UnityEngine;

namespace VALLARIA
{
    // Test dummy (EnemyEnitity.bDummy_AlwaysJumping): no AI, it jumps again each time it lands.
    public class AI_DebugDummy : EnemyAIState
    {
        public override void OnUpdate()
        {
            base.OnUpdate();

            if (Enemy.IsGrounded && !Enemy.Fsm.IsCurrentState<EnemyJump>())
            {
                EnemyInput.Jump_Max();
            }
        }
    }
}
