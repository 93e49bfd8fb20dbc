/*
 * Locks a combat entity's rigidbody to a fixed Z depth: Enable snaps its Z to the given value and
 * freezes Z motion, and Disable lifts the freeze.
 */
using UnityEngine;

public class ZNavLock
{
    readonly CombatEntity _combatEntity;
    float _zLock;

    public ZNavLock(CombatEntity combatEntity)
    {
        _combatEntity = combatEntity;
    }

    public bool Enabled { get; private set; }

    public void Enable(float zLock)
    {
        Enabled = true;
        _zLock = zLock;

        _combatEntity.Rigidbody.position = new Vector3(_combatEntity.Rigidbody.position.x, _combatEntity.Rigidbody.position.y, zLock);
        _combatEntity.Rigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;
    }

    public void Disable()
    {
        Enabled = false;
        // Clears only the Z freeze flag and keeps any other constraints.
        _combatEntity.Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionZ;
    }
}
