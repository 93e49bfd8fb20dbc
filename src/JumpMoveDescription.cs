/*
 * Adds air-attack settings to the base move asset, each shown in the JumpMoveDescription box of
 * the inspector. The class holds data only and has no methods, so every behaviour comes from
 * whatever reads these fields while the move plays.
 */
using NaughtyAttributes;
using UnityEngine;

[System.Serializable]
public class JumpMoveDescription : MoveDescription
{
    [BoxGroup("JumpMoveDescription")]
    [Tooltip("Should we apply gravity")]
    public bool ApplyGravityScale = true;

    [BoxGroup("JumpMoveDescription")]
    [Tooltip("Should the attacker hold the last frame until landing on the ground. Otherwise the attack transitions to fall state")]
    public bool HoldLastAttackFrame = false;

    [BoxGroup("JumpMoveDescription")]
    [Tooltip("Should we apply gravity")]
    public bool ToFallStateAfterAnimation = false;

    [BoxGroup("JumpMoveDescription")]
    [Tooltip("Should we apply gravity")]
    public bool AllowAirControl = false;

    [BoxGroup("JumpMoveDescription")]
    [Tooltip("Prevent normal velocity")]
    public bool AirControl_ZeroVelocity = false;

    [BoxGroup("JumpMoveDescription")]
    [Tooltip("Wall jump attack would need this")]
    public bool ZoneInAtPlayers = false;

    [BoxGroup("JumpMoveDescription")]
    [Tooltip("Wall jump attack would need this")]
    public bool ForceTurnaround = false;

    [BoxGroup("JumpMoveDescription")]
    [Tooltip("Follow Up Attack After Landing")]
    public bool FollowUpAttackAfterLanding = false;

    /// <summary>
    /// Defaults to false, like most flags in this group; ApplyGravityScale, UseLandingAnimation and
    /// UseJumpFallUpdate are the only ones on by default.
    /// </summary>
    [BoxGroup("JumpMoveDescription")]
    public bool ToIdleStateAfterAnimation = false;

    [BoxGroup("JumpMoveDescription")]
    public bool HaveAirThrow = false;

    [BoxGroup("JumpMoveDescription")]
    [Tooltip("If we turn off Gravity and do a dive kick")]
    public Vector3 Velocity = new Vector3(1,-9.8f,0);//Gravity always pull -9.8f

    [BoxGroup("JumpMoveDescription")]
    [Tooltip("Landing Animation")]
    public bool UseLandingAnimation = true;

    [BoxGroup("JumpMoveDescription")]
    [Tooltip("Wall jump attack would need this. how fast to go to the player (Unit per seconds)")]
    public float ZoneInAtPlayerSpeed = 1;


    [BoxGroup("JumpMoveDescription")]
    public bool UseJumpFallUpdate = true;
    
}
