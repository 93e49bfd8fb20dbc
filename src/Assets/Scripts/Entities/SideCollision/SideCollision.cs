/*
 * Holds one side's contact state for a combat entity; a wall jump is allowed only while that side
 * is colliding and flagged for wall jumping.
 */
using UnityEngine;

public class SideCollision
{
    CombatEntity _combatEntity;

    public SideCollision(CombatEntity combatEntity)
    {
        _combatEntity = combatEntity;
    }

    public bool IsColliding { get; set; }
    public Vector3 Normal { get; set; }
    public bool IsWallJump { get; set; }

    public bool CanWallJump()
    {
        return IsColliding && IsWallJump;
    }
}
