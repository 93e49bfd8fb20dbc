/*
 * Issues a special attack on entry with movement toward the facing side. It returns through
 * ChangeState_GoToTargetBaseOnIndexOfAttackBy(true) once the animation finishes.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_DoAttack_ForwardSpecial : EnemyAIState
    {
        public AI_DoAttack_ForwardSpecial()
        {
        }
    
        public override void OnEnter()
        {
            base.OnEnter();
            DoAttack();
        }

        void DoAttack()
        {
            EnemyInput.Move(Enemy.Facing.FacingSign, 0);
            EnemyInput.DoInput(EnemyInput.typeOfInput.Special, 0.02f);

            // Climbing is tested only once here, right after the input, unlike the Heavy states,
            // which test it on every update.
            if (Enemy.Climb.IsClimbing)
            {
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
            }
        }

        public override void OnUpdate()
        {
            if (Enemy.IsAnimFinished())
            {
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
            }
        }

   
    }

}
