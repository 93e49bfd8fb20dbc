/*
 * Combo condition that passes only for an EnemyEnitity whose recruit jump-in has finished and that
 * has not been hit; any other entity, an unfinished jump-in or an already-hit recruit all return
 * false.
 */
using UnityEngine;

namespace VALLARIA
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "RecruitJumpInFinish", menuName = "Combos/Conditions/RecruitJumpInFinishCondition", order = 1)]
    public class RecruitJumpInFinishCondition : ComboCondition
    {
        public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
        {
            if(combatEntity is EnemyEnitity)
            {
                EnemyEnitity ee = combatEntity as EnemyEnitity;
                if(ee.IsRecruitJumpInFinish)
                {
                    //is normal recruit that finish jump in
                    if(!ee.IsRecruitBeenHit)
                    {
                        return true;
                    }


                }
            }
            return false;
        }
    }
}
