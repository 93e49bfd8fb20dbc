using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{
    public class AISetting_Sabuko : AISetting
    {
        [Tooltip("What Move to use after being hit by the same move multiple times")]
        [BoxGroup("AI Retaliate")]
        public MoveDescription[] Retaliate_Special;     // This is done when n amount of hits of same move are done. SetMoveDescriptionAttack

        public override MoveDescription GetRetaliate_AntiInfinite(int nIndex = 0)
        {
            if (Retaliate_Special == null || Retaliate_Special.Length == 0)
            {
                return base.GetRetaliate_AntiInfinite(nIndex);
            }

            if (nIndex < 0 || nIndex >= Retaliate_Special.Length)
            {
                nIndex = 0;
            }

            return Retaliate_Special[nIndex];
        }
    }  // class AISetting_Sabuko

}    // namespace RCG
