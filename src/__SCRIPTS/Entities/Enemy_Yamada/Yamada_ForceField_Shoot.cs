/*
 * Yamada state that plays the force-field shoot animation with the boss unhittable, then switches
 * to idle once the animation reports finished.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaForceField_Shoot : YamadaState
    {
        public YamadaForceField_Shoot()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "ForceField_Shoot";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.ForceAttackOnIdle(AI_MoveToAttackRange.AttackType.None);
            Enemy._CanNotGetHit = true;

        }


        public override void OnFixedUpdate()
        {
            if (Enemy.IsAnimFinished() == false) return;

            ChangeState<EnemyIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();

            // AttackFinish and restoring hits only happen if the animation completed; an earlier
            // exit leaves _CanNotGetHit set.
            if (Enemy.IsAnimFinished() == false) return;
            Enemy.AttackFinish();
            Enemy._CanNotGetHit = false;
        }

    }

}
