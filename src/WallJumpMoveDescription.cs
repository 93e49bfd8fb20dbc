/*
 * Adds wall-jump settings to the base move: which walls may be targets, a horizontal distance
 * limit, the height on the wall and the travel time.
 */
using UnityEngine;
using NaughtyAttributes;

[System.Serializable]
public class WallJumpMoveDescription : MoveDescription
{
    /// <summary>
    /// Defaults to false while JumpToBackWall defaults to true, so a new asset starts with only the
    /// back-wall option on.
    /// </summary>
    [BoxGroup("WallJumpMoveDescription")]
    [Tooltip("go to front wall. if both are true it will go to the closest")]
    public bool JumpToFrontWall;
        
    [BoxGroup("WallJumpMoveDescription")]
    [Tooltip("Do BackWall")]
    public bool JumpToBackWall = true;

    [BoxGroup("WallJumpMoveDescription")]
    [Tooltip("Should the attacker hold the last frame until landing on the ground. Otherwise the attack transitions to fall state")]
    public float DistanceCheck_x = 9999f;//infinity

    [BoxGroup("WallJumpMoveDescription")]
    [Tooltip("Where on the Wall")]
    public float WallHight = 2f;

    [BoxGroup("WallJumpMoveDescription")]
    [Tooltip("How Long it take to reach wall")]
    public float DurationToWall = 1.0f;

}
