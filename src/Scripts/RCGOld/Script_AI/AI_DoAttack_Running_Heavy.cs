/*
 * Running attack whose DoAttack sets the base attacking flag, then sends a heavy attack input.
 */
using UnityEngine;


namespace VALLARIA
{
    public class AI_DoAttack_Running_Heavy : AI_DoAttack_Running_Base
    {
        public AI_DoAttack_Running_Heavy()
        {

        }

        public override void DoAttack()
        {
            base.DoAttack();
            EnemyInput.DoInput(EnemyInput.typeOfInput.Heavy, 0f);
        }
    }

}
