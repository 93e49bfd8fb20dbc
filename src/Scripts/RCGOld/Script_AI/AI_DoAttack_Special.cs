/*
 * Issues a special attack on entry without any Move call. It returns through
 * ChangeState_GoToTargetBaseOnIndexOfAttackBy(true) when the enemy is climbing or the animation
 * finishes, and both checks run on every update.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_DoAttack_Special : EnemyAIState
    {
        public AI_DoAttack_Special()
        {
        }
    
        public override void OnEnter()
        {
            base.OnEnter();
            DoAttack();
        }

        void DoAttack()
        {
            EnemyInput.DoInput(EnemyInput.typeOfInput.Special, 0.02f);
        }

        public override void OnUpdate()
        {
            if (Enemy.Climb.IsClimbing)
            {
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
            }
            if (Enemy.IsAnimFinished())
            {
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
            }
        }

   
    }

}
