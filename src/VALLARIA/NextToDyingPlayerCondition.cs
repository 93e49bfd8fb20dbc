using UnityEngine;

namespace VALLARIA
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "NextToDyingPlayerCondition", menuName = "Combos/Conditions/NextToDyingPlayerCondition", order = 1)]
    public class NextToDyingPlayerCondition : ComboCondition
    {
        /// <summary>
        /// Per-axis limits. y is never read, so height difference never matters. For example, an x
        /// gap of 0.3 with a z gap of 0.25 fails on z.
        /// </summary>
        public Vector3 Tolerance = new Vector3(0.4f, 0.0f, 0.2f); //This is basically "close enough" defintion

        public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
        {
            //This is for Player Only
            if (combatEntity is Player)
            {
                // A null other player makes the condition fail.
                Player p2 = PlayerManager.Instance.GetOtherPlayer(combatEntity as Player);
                if(p2 != null)
                {
                    // The other player must be in the lying-down death state; being close is not
                    // enough.
                    if (p2.Fsm.IsCurrentState<PlayerDeathLie_Down>())
                    {
                        if(Mathf.Abs(combatEntity.transform.position.x - p2.transform.position.x) <= this.Tolerance.x)
                        {
                            if(Mathf.Abs(combatEntity.transform.position.z - p2.transform.position.z) <= this.Tolerance.z)
                                return true; //this is the result we are looking for
                        }
                    }
                }
            }
            return false; //this is for the player only
        }
    }
}
