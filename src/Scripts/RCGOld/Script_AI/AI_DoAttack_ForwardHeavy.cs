/*
 * Issues a heavy attack on entry while pushing toward the side the enemy faces, then waits for the
 * attack animation to end. When it ends, an AboboEntity whose debris controller's
 * GetClosestLocation check passes for its position switches to AI_Abobo_GoToRock. Otherwise, and
 * whenever the enemy is climbing, control goes back through
 * ChangeState_GoToTargetBaseOnIndexOfAttackBy(true).
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_DoAttack_ForwardHeavy : EnemyAIState
    {
        public AI_DoAttack_ForwardHeavy()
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
            EnemyInput.DoInput(EnemyInput.typeOfInput.Heavy, 0.02f);
        }

        public override void OnUpdate()
        {
            if (Enemy.IsAnimFinished())
            {
                if (Enemy is AboboEntity)
                {
                    var aboboEnt = this.Enemy as AboboEntity;

                    if (aboboEnt.m_DebrisController.GetClosestLocation(Enemy.transform.position))
                    {
                        // Returning here keeps the generic state change below from replacing the
                        // rock state in the same update.
                        ChangeState_NonStandard<AI_Abobo_GoToRock>((int)UpdateType.Update);
                        return;
                    }
                }

                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
            }
            if (Enemy.Climb.IsClimbing)
            {
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
            }
        }

   
    }

}
