/*
 * Adds throw settings to the base move: what the held puppet plays, damage dealt to it at launch,
 * and flags for pausing gravity, screen shake, direction changes, facing and added velocity. Like
 * the other description subclasses it holds data only and has no methods.
 */
using UnityEngine;
using NaughtyAttributes;


[System.Serializable]

public class ThrowMoveDescription : MoveDescription
{
    [BoxGroup("Throw")]
    [Tooltip("What would be played by the puppet example (Thug + SlaveThrowMove)")]
    public string SlaveMoveName;

    [BoxGroup("Throw")]
    [Tooltip("Damage to the puppet, the other damageinfo do damage to the Attack collider")]
    public int _DamageToSlaveOnThrowLaunch;

    [BoxGroup("Throw")]
    [Tooltip("Are we just doing normal hit and then go back to grabidle?")]
    public bool GrabHit = false;

    [BoxGroup("Throw")]
    [Tooltip("Use to freeze in the air and such")]
    public bool _PauseGravity = false;

    [BoxGroup("Throw")]
    [Tooltip("Use to shake when puppet hit the ground after the throw")]
    public bool _SlaveScreenShakeWhenHitGround = false;

    [BoxGroup("Throw")]
    [Tooltip("To move the player and the puppet")]
    public bool _AddVelocity = false;

    [BoxGroup("Throw")]
    [Tooltip("Player can change Direction of the throw.")]
    public bool _CanChangeDirection = false;
    /// <summary>
    /// ShowIf hides this flag unless _CanChangeDirection is set; hiding it in the inspector does
    /// not reset its stored value.
    /// </summary>
    [BoxGroup("Throw")]
    [Tooltip("Reverse Direction")]
    [ShowIf("_CanChangeDirection")]
    public bool _CanChangeDirection_Reverse = false;

    [BoxGroup("Throw")]
    [Tooltip("When ThrowIs complete face the oposite Direction")]
    public bool _ReverseFacingAfterThrow = false;

    [BoxGroup("Throw")]
    [Tooltip("When Throwing is on idle")]
    public bool _ReverseThrowDirectionOnIdleMovement = false;

    /// <summary>
    /// Shown only while _AddVelocity is on, with a default of zero.
    /// </summary>
    [BoxGroup("Throw")]
    [Tooltip("To move the player and the puppet")]
    [ShowIf("_AddVelocity")]
    public Vector3 _VelocityToAdd = Vector3.zero;

    [BoxGroup("Throw")]
    [Tooltip("When ThrowIs complete face the oposite Direction")]
    public Vector3 _OffsetAfterThrow;
}
