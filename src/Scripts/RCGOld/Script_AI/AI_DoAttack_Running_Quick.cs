/*
 * Running attack whose DoAttack sets the base attacking flag, then sends a quick attack input.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_DoAttack_Running_Quick : AI_DoAttack_Running_Base
    {
        public AI_DoAttack_Running_Quick()
        {

        }

        public override void DoAttack()
        {
            base.DoAttack();
            EnemyInput.DoInput(EnemyInput.typeOfInput.Quick, 0f);
        }
    }

}
