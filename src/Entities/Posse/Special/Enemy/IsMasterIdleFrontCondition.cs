/*
 * Condition that passes when IsMasterIdleFront equals IsGrabFront, so with IsGrabFront false it
 * passes when the entity is not master idle front.
 */
using UnityEngine;

namespace VALLARIA
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "IsMasterIdleFront", menuName = "Combos/Conditions/IsMasterIdleFrontCondition", order = 1)]
    public class IsMasterIdleFrontCondition : ComboCondition
    {
        public bool IsGrabFront = false;

		public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
        {
            return (IsGrabFront == combatEntity.IsMasterIdleFront());
        }
    }
}
