using System;
using UnityEngine;
using NaughtyAttributes;

/// <summary>
/// This should last until the Time is up or the switch mode of it reaches the other side
/// OR the damaged hit a side wall.
/// </summary>
[Serializable]
public class ChargeMoveDescription : MoveDescription
{
	/// if nonzero, time to complete move
	[BoxGroup("ChargeMoveDescription")]
	[Tooltip("How Long To do this attack")]
	public float AttackDuration = 3.0f;

	/// if nonzero, velocity to apply
	[BoxGroup("ChargeMoveDescription")]
	[Tooltip("How fast it goes in 1 direction")]
	public float ChargeSpeed = 1.0f;

	[BoxGroup("ChargeMoveDescription")]
	[Tooltip(" high Y Velocity for the jump")]
	public float YVelocity = 0.0f;

	[BoxGroup("ChargeMoveDescription_Schoolgirl")]
	[Tooltip("If we need to slow down gravity")]
	public float OverrideGravityScale = -1.0f;
	
	[BoxGroup("ChargeMoveDescription_Schoolgirl")]
	[Tooltip("How fast for it to stop")]
	public float BreakSpeed_X = 0.0f;	

	/// incase we need to use an aniation curve
	[BoxGroup("ChargeMoveDescription_Schoolgirl")]
	[Tooltip("How fast for it to stop")]
	public float OverideAnimationCurveEndHeight = 2.5f;

	/// incase we need to use an aniation curve
	[BoxGroup("ChargeMoveDescription_Schoolgirl")]
	[Tooltip("What Path it shoudl do")]
	public AnimationCurve OverrideAnimationCurve;

	[BoxGroup("ChargeMoveDescription")]
	[Tooltip("If it has an ending animation turn this on and change the ContinueIfNearby to true!!!")]
	public bool HasEndingAnimation = false;

	[BoxGroup("ChargeMoveDescription_Schoolgirl")]
	public float StopWhenVelocityIsBelow = -9999999f;

	// dont stop till this time passes after the animation is done
	[BoxGroup("ChargeMoveDescription_Schoolgirl")]
	public float StopWhenTimePassed = 1.5f;

}  
