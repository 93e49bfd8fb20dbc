/*
 * Issues a standing heavy attack on entry. It returns through
 * ChangeState_GoToTargetBaseOnIndexOfAttackBy(true) when the animation finishes or the enemy is
 * climbing.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_DoAttack_Heavy : EnemyAIState
    {
        public AI_DoAttack_Heavy()
        {
        }
    
        public override void OnEnter()
        {
            base.OnEnter();
            DoAttack();
        }

        void DoAttack()
        {
            // Zeroing movement makes this a stationary attack, unlike the forward variants, which
            // push toward the facing side.
            EnemyInput.Move(0, 0);
            EnemyInput.DoInput(EnemyInput.typeOfInput.Heavy, 0.02f);
        }

        public override void OnUpdate()
        {
            if (Enemy.IsAnimFinished())
            {
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
            }
            if (Enemy.Climb.IsClimbing)
            {
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
            }
        }

   
    }

}
