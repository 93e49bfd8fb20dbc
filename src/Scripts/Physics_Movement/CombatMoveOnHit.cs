/*
 * Applies the current move's on-hit impulse as an instant velocity, either to the attacking entity
 * itself or, horizontally only, to a victim. The x impulse is mirrored by the attacker's facing
 * sign. When that x impulse is nonzero, its magnitude also becomes the moved entity's MaxSpeedX.
 */
using VALLARIA;
using UnityEngine;

public class CombatMoveOnHit
{
    private CombatEntity _combatEntity;
    public CombatMoveOnHit(CombatEntity combatEntity)
    {
        _combatEntity = combatEntity;
    }


    public void ApplyVelocityOnHit()
    {
        if (!_combatEntity.CurrentMove.MoveOnHit.Enabled) return;

        var xImpulse = _combatEntity.CurrentMove.MoveOnHit.Impulse.x * _combatEntity.Facing.FacingSign;
        var yImpulse = _combatEntity.CurrentMove.MoveOnHit.Impulse.y;

        // Only a jump move with upward impulse, used while grounded, clears IsGrounded; other
        // moves leave it alone.
        if (_combatEntity.CurrentMove is JumpMoveDescription && _combatEntity.IsGrounded && yImpulse > 0)
        {
            _combatEntity.IsGrounded = false;
        }


        // Replaces the velocity instead of adding to it. For example, an impulse of (4, 2) with a
        // facing sign of -1 gives (-4, 2, 0).
        _combatEntity.EntityPhysics.Velocity = new Vector3(xImpulse, yImpulse, 0.0f);

        if (Mathf.Abs(xImpulse) > float.Epsilon)
        {
            _combatEntity.EntityPhysics.MaxSpeedX = Mathf.Abs(xImpulse); 
        }
    }


    public void ApplyVelocityOnHitVictim(CombatEntity victim)
    {
        if (!_combatEntity.CurrentMove.MoveOnHit.Enabled) return;

        var xImpulse = _combatEntity.CurrentMove.MoveOnHit.Impulse.x * _combatEntity.Facing.FacingSign;
  

        // The victim's y and z velocity are zeroed, and its direction comes from the attacker's
        // facing, not the victim's.
        victim.EntityPhysics.Velocity = new Vector3(xImpulse, 0.0f, 0.0f);

        if (Mathf.Abs(xImpulse) > float.Epsilon)
        {
            victim.EntityPhysics.MaxSpeedX = Mathf.Abs(xImpulse);
        }
    }
}
