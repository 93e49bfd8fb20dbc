/*
 * Combo condition that passes when the entity's grounded state equals the configured flag, so one
 * asset class covers both grounded and airborne checks.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenuAttribute(fileName = "OnGroundCondition", menuName = "Combos/Conditions/OnGroundCondition", order = 2)]
public class OnGroundCondition : ComboCondition {

    [SerializeField]
    private bool _onGround;

    public override bool IsComplete(CombatEntity combatEntity, ComboMove comboMove = null)
    {
        return _onGround == combatEntity.IsGrounded;
    }
}
