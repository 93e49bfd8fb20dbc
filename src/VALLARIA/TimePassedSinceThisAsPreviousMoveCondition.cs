/*
 * Combo condition that gates a follow-up on how long the entity has spent in its current state.
 * When the entity's previous move is the configured one, it passes once the state timer reaches
 * _TimePassed; otherwise it returns the configurable fallback.
 */
using UnityEngine;

namespace VALLARIA
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "TimePassedSinceThisAsPreviousMove", menuName = "Combos/Conditions/TimePassedSinceThisAsPreviousMoveCondition", order = 1)]
    public class TimePassedSinceThisAsPreviousMoveCondition : ComboCondition
    {
        //Param
        public MoveDescription _MoveDescription_ToCompareWith;
        public bool _ReturnValueIfNotPreviousMove = true;
        public float _TimePassed = 0.5f;

        public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
        {
            MoveDescription mD = combatEntity.PreviousMove;
            if(mD==null || _MoveDescription_ToCompareWith == null)
            {
                // Also taken when no comparison move is set, so an unconfigured asset always
                // yields the fallback, true by default.
                return _ReturnValueIfNotPreviousMove;
            }
            else
            {
                if (combatEntity.PreviousMove != _MoveDescription_ToCompareWith)
                {
                    return _ReturnValueIfNotPreviousMove;//can be true false if last move not match at all
                }
                else
                {
                    // Inclusive check: with the default 0.5, a state time of exactly 0.5 passes
                    // and 0.49 fails.
                    if(combatEntity.Fsm.StateTime >= _TimePassed)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
    }
}
