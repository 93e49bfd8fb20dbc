/*
 * Snaps this object's local position, relative to its parent, to MoveToPosition.
 */
using UnityEngine;

public class MoveTransform : MonoBehaviour
{
    public Vector3 MoveToPosition;
    public void MoveTransformHere()
    {
        transform.localPosition = MoveToPosition;
    }
}
