/*
 * Waits while the enemy lies down. Once IsLying is false, it calls
 * ChangeState_GoToTargetBaseOnIndexOfAttackBy with false, unlike the attack states, which pass
 * true.
 */
using UnityEngine;


namespace VALLARIA
{
    public class AI_KnockDown : EnemyAIState
    {
        public AI_KnockDown()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (Enemy.IsLying == false)
            {
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(false);
            }
        }
    }

}
