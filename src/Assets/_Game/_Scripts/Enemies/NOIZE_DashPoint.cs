/*
 * A node in a hand-wired dash graph. Callers read its world position and edge flag. They can also
 * pick a random neighbour from either the random list or the axe-grind list.
 */
using NaughtyAttributes;
using UnityEngine;

public class NOIZE_DashPoint : MonoBehaviour
{
    [ReorderableList] [SerializeField] private NOIZE_DashPoint[] _adjacentDashPointsRandom;
    [ReorderableList] [SerializeField] private NOIZE_DashPoint[] _adjacentDashPointsSlash;
    [ReorderableList] [SerializeField] private NOIZE_DashPoint[] _adjacentDashPointAxeGrind;
    [SerializeField] private bool _isEdgePoint = true;

    public NOIZE_DashPoint[] AdjacentDashPoints => _adjacentDashPointsRandom;

    public Vector3 Position => transform.position;

    public bool IsEdgePoint => _isEdgePoint;

    public NOIZE_DashPoint GetRandomAdjacentPoint()
    {
        // Random.Range with ints excludes its maximum, so three neighbours give indices 0 to 2.
        // The list must hold at least one point.
        return _adjacentDashPointsRandom[Random.Range(0, _adjacentDashPointsRandom.Length)];
    }

    public NOIZE_DashPoint GetRandomAdjacentAxeGrindPoint()
    {
        return _adjacentDashPointAxeGrind[Random.Range(0, _adjacentDashPointAxeGrind.Length)];
    }

    protected void OnDrawGizmos()
    {
    }
}
