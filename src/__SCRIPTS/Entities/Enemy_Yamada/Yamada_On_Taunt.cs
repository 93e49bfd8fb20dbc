/*
 * Yamada state that resets the boss's taunt counter to 0 on entry, plays the taunt animation and
 * returns to idle when it finishes.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaTauntAfterAttack : YamadaState
    {
        private float fTimeCount;
        public YamadaTauntAfterAttack()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                // This is a fixed name with no Enemy.ClassName prefix.
                return "YamadaTauntAfterAttack";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.nNumberOfTaunts = 0;
          
        }


        public override void OnFixedUpdate()
        {
            if (Enemy.IsAnimFinished())
            {
                ChangeState<EnemyIdle>();
            }

        }
    }
}
