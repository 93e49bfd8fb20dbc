/*
 * Running attack whose DoAttack sets the base attacking flag, then sends a special attack input.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_DoAttack_Running_Special : AI_DoAttack_Running_Base
    {
        public AI_DoAttack_Running_Special()
        {

        }

        public override void DoAttack()
        {
            base.DoAttack();
            EnemyInput.DoInput(EnemyInput.typeOfInput.Special, 0f);
        }
    }

}
