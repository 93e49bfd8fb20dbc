/*
 * Holds the serializable data for how a victim reacts to a hit: the reaction type, push impulse,
 * gravity scale, facing, victim VFX and hit sound. Copy builds a separate instance with the same
 * field values. MakeSureInAirReactionIsKBSW changes ReactionType on this instance so it ends up as
 * one of a small set of reaction types.
 */
using System;
using UnityEngine;

[Serializable]
public class AttackReaction
{
    [Tooltip("Which animation the victim will play upon hit")]
    public ReactionType ReactionType;
    [Tooltip("If this turns on then try to calculate towards attacker. aka if knockdown try to land on the attacker.")]
    public bool PushImpulse_CalculateToAttacker = false;
    [Tooltip("How far the victim will fly upon hit.  This overrides the push impulse from attacker hit")]
    public Vector2 PushImpulse;
    [Tooltip("This will control the knockdown floatiness")]
    public float GravityScale;

    [Tooltip("Should the victim snap to face the attacker")]
    public bool ForceFacing;
    [Tooltip("If forced facing, should the victim face away from attacker")]
    public bool FlippedFacing;
    [Tooltip("Explicit facing target, if not specified, the attacker will be used")]
    public GameObject FacingTargetObject;

    [Tooltip("What VFX to play at the Victim Location")]
    public GameObject VFXPlayAtVictim;

    [Tooltip("What SFX to play upon hit")]
    [FMODUnity.EventRef]
    public string HitSFX;

    [Tooltip("Horizontal drag to adjust slide on hit impulse")]
    public float HorizontalDrag = -1;

    /// <summary>
    /// Assigns every field to a new instance. Vector2 is a struct and is copied by value.
    /// FacingTargetObject and VFXPlayAtVictim are references, so the copy points at the same
    /// GameObjects.
    /// </summary>
    public AttackReaction Copy()
    {
        return new AttackReaction()
        {
            ReactionType = ReactionType,
            PushImpulse_CalculateToAttacker = PushImpulse_CalculateToAttacker,
            PushImpulse = PushImpulse,
            HorizontalDrag = HorizontalDrag,
            GravityScale = GravityScale,
            ForceFacing = ForceFacing,
            FlippedFacing = FlippedFacing,
            FacingTargetObject = FacingTargetObject,
            VFXPlayAtVictim = VFXPlayAtVictim,
            HitSFX = HitSFX
        };
	}

    /// <summary>
    /// Leaves Knockdown, Blownback, Slammed, Blownback_WallBounceHigh and Whiff unchanged and turns
    /// any other type into Knockdown. It changes this instance in place instead of returning a new
    /// one.
    /// </summary>
    public void MakeSureInAirReactionIsKBSW()
    {
        switch (ReactionType)
        {
            case global::ReactionType.Knockdown:
            case global::ReactionType.Blownback:
            case global::ReactionType.Slammed:
            case global::ReactionType.Blownback_WallBounceHigh:
            case global::ReactionType.Whiff:
            break;

            default:
            {
                ReactionType = global::ReactionType.Knockdown;
            }
            break;
        }
    }
}
