/*
 * Holds a 2D hit impulse and an on/off flag, embedded in each MoveDescription.
 */
using UnityEngine;

[System.Serializable]
public class MoveOnHit
{
    public Vector2 Impulse;
    public bool Enabled = true;
}
