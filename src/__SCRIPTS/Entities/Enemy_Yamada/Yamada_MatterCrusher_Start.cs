/*
 * Yamada state that plays the matter-crusher start animation with the boss unhittable, then
 * switches to idle once the animation reports finished.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaMatterCrusher_Start : YamadaState
    {
        public YamadaMatterCrusher_Start()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                // A health phase value of 2 selects the Phase3 variant; every other value uses the
                // plain animation.
                if (Enemy.m_HealthPhase == 2)
                {
                    return Enemy.ClassName + "MatterCrusher_Start_Phase3";
                }
                return Enemy.ClassName + "MatterCrusher_Start";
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

            // An exit before the animation ends skips AttackFinish and leaves the boss unhittable.
            if (Enemy.IsAnimFinished() == false) return;
            Enemy.AttackFinish();
            Enemy._CanNotGetHit = false;
        }
    }

}
