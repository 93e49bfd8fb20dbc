/*
 * Detects ground under a combat entity when Check is called, and updates the entity's grounded
 * flag, ground collider and ground point. Check casts one ray down from the collider's bottom and
 * one box down from its center, then keeps the closer qualifying hit. It then pins the body to
 * that ground unless the state machine is in an airborne-style state. Both casts share one
 * reusable hit buffer and one GroundData filled by reference. LeftGround records a
 * grounded-to-airborne change until a caller resets it.
 */
using UnityEngine;
using VALLARIA;

/// <summary>
/// Result holder filled in place by the ground checks: the hit collider, the contact point and the
/// distance along the cast.
/// </summary>
public class GroundData
{
	public Collider Collider;
	public Vector3 Point;
	public float Distance;
	public GroundData(Collider collider, Vector3 point, float distance)
	{
		Collider = collider;
		Point = point;
		Distance = distance;
	}
}
public class GroundCheck
{
    public bool LeftGround { get; private set; }
	
	private readonly CombatEntity _combatEntity;
	private bool _checkLenthDebug = false;
	private RaycastHit[] _raycastHitsPreAllicate = new RaycastHit[32];
	
	/// <summary>
	/// Reused by both casts on every check to avoid allocating; every cast call overwrites all of
	/// its fields.
	/// </summary>
	private GroundData _OptimizeRefData = new GroundData(null, Vector3.zero, 0);
	
    public GroundCheck(CombatEntity combatEntity)
    {
        _combatEntity = combatEntity;
    }

    public void Check()
    {
        Vector3 v = _combatEntity.EntityPhysics.Velocity;
		Vector3 velocity = _combatEntity.Rigidbody ? _combatEntity.Rigidbody.velocity : v;
        float stepHeight = _combatEntity.EntityPhysics.StepHeight;
        // Skips the check while airborne and moving upward, leaving grounded state untouched so a
        // rising entity is not snapped down.
        if (!_combatEntity.IsGrounded && v.y > 0)
        {
            return;
        }

        bool wasGrounded = _combatEntity.IsGrounded;
        _combatEntity.IsGrounded = false;
        _combatEntity.Ground = null;
		_combatEntity.GroundPoint = Vector3.zero;
		Vector3 searchDir = wasGrounded ? v : Vector3.zero;
        searchDir = searchDir.normalized * (searchDir.magnitude * Time.fixedDeltaTime);
		searchDir = Vector3.zero;

        // The ray starts stepHeight above the feet, so ground up to one step higher than the feet
        // is still found.
        searchDir.y = stepHeight;

		if(_combatEntity.CounterWallSlide.IsTouchingLeft() && searchDir.x < 0)
		{
			searchDir.x = 0;
		}
		if(_combatEntity.CounterWallSlide.IsTouchingRight() && searchDir.x > 0)
		{
			searchDir.x = 0;
		}
		if(_combatEntity.CounterWallSlide.IsTouchingFront() && searchDir.z < 0)
		{
			searchDir.z = 0;
		}
		if(_combatEntity.CounterWallSlide.IsTouchingBack() && searchDir.z > 0)
		{
			searchDir.z = 0;
		}
		float dt = Time.deltaTime;
		if(_checkLenthDebug)
		{
			dt = 0;
		}

        // A grounded entity probes twice the step height, which from a start one step above the
        // feet reaches one step below them. An airborne entity adds this frame's fall distance.
        // Example: stepHeight 0.3, v.y -5, dt 0.02 gives 0.3 + 0.1 = 0.4 before the contact offset
        // is added.
        float length = wasGrounded 
            ? stepHeight * 2 
            : stepHeight - (Mathf.Min(v.y, 0) * dt);

        length += Physics.defaultContactOffset * 2;
		float minDistance = length;
        Collider ground = null;
		Vector3 groundPoint = Vector3.zero;

		Vector3 center = _combatEntity.Collider.bounds.center;
		center.y = _combatEntity.Collider.bounds.min.y;

        // Downwards ray cast (standard).
		
		if(_OptimizeRefData == null)
		{
			_OptimizeRefData = new GroundData(null, Vector3.zero, 0);
		}
		// A hit counts only if it is closer than the current best. Each accepted hit is also
		// stored as _FallIntoPit_LastKnownOnGroundLocation.
		if (GroundRayCheck(center + searchDir, length, ref _OptimizeRefData) && _OptimizeRefData.Distance < minDistance)
        {
			minDistance = _OptimizeRefData.Distance;
			ground = _OptimizeRefData.Collider;
			groundPoint = _OptimizeRefData.Point;
			
			_combatEntity._FallIntoPit_LastKnownOnGroundLocation = _OptimizeRefData.Point;
        }

		// Box cast.
		
		Vector3 boxCenter = _combatEntity.Collider.bounds.center;
		boxCenter += searchDir;
		// The box uses the full collider extents, widened by the contact offset on x and z, and is
		// swept down from the collider center.
		Vector3 boxExtends = _combatEntity.Collider.bounds.extents;
		boxExtends.x += Physics.defaultContactOffset;
		boxExtends.z += Physics.defaultContactOffset;
		if(_OptimizeRefData == null)
		{
			_OptimizeRefData = new GroundData(null, Vector3.zero, 0);
		}
		
		if (GroundRayCheck_Box(boxCenter, boxExtends, length, ref _OptimizeRefData) && _OptimizeRefData.Distance < minDistance)
		{
			minDistance = _OptimizeRefData.Distance;
			ground = _OptimizeRefData.Collider;
			groundPoint = _OptimizeRefData.Point;

			_combatEntity._FallIntoPit_LastKnownOnGroundLocation = _OptimizeRefData.Point;
		}

		// Don't allow velocity to clip through the ground.
		bool suppresVelocityToGround = true;
        if (ground != null)
        {
            _combatEntity.Ground = ground;
            _combatEntity.GroundPoint = groundPoint;
            _combatEntity.IsGrounded = true;
            _combatEntity.Climb.ClimbDownProbe();
        }
        else
		{
			suppresVelocityToGround = false;
		}

		// LeftGround latches true on the frame grounding is lost and stays true until
		// ResetLeftGround is called.
		bool leftGround = wasGrounded && !_combatEntity.IsGrounded;
		if (leftGround)
        {
            LeftGround = true;
        }
		bool isInAirState = IsInAirState();
		
		// Make sure we keep feet on ground.
		if(!_combatEntity.IsGrounded)
		{
			suppresVelocityToGround = false;
		}
		if(isInAirState)
		{
			suppresVelocityToGround = false;
		}

		// Runs only when grounded and not in an air-type state. Vertical velocity is zeroed in
		// both the rigidbody and EntityPhysics, and the body is placed two contact offsets above
		// the ground point.
		if(suppresVelocityToGround)
		{
			_combatEntity.Rigidbody.velocity -= Vector3.up * _combatEntity.Rigidbody.velocity.y;
			_combatEntity.EntityPhysics.SetVelocityY(0);
			
			// Clip into the ground to be sure.
			_combatEntity.Rigidbody.position = new Vector3(_combatEntity.Rigidbody.position.x, groundPoint.y + (Physics.defaultContactOffset * 2), _combatEntity.Rigidbody.position.z);
		}
    }

    public void ResetLeftGround()
    {
        LeftGround = false;
    }
	
	/// <summary>
	/// Sweeps the box down and returns whether any hit is ground: not the entity's own collider,
	/// not a trigger, and with a normal within 45 degrees of up. groundData receives the closest
	/// such hit. With no hit, Collider is null, Point is zero and Distance equals length.
	/// </summary>
	public bool GroundRayCheck_Box(Vector3 center, Vector3 extends, float length, ref GroundData groundData)
	{
		bool hitGround = false;
		
		if(_raycastHitsPreAllicate == null)
		{
			_raycastHitsPreAllicate = new RaycastHit[32];
		}
		
		int raycastCount = Physics.BoxCastNonAlloc(center, extends, Vector3.down,
                _raycastHitsPreAllicate, Quaternion.identity, length, GlobalSettings.instance.groundLayers);

        Collider closestGround = null;
        Vector3 closestGroundPoint = Vector3.zero;
		float minDistance = length;
		
		for (int i = 0; i < raycastCount; i++)
		{
			var hitData = _raycastHitsPreAllicate[i];
			if (hitData.distance == 0 && hitData.point == Vector3.zero)
			{
				// This element is empty.
				continue;
			}
			
			if (hitData.collider != _combatEntity.Collider 
				&& !hitData.collider.isTrigger
				&& Vector3.Angle(Vector3.up, hitData.normal) <= 45)
			{
				if(hitData.point == Vector3.zero && hitData.distance == 0)
				{
					continue;
				}
				if (hitData.distance <= minDistance)
				{
					minDistance = hitData.distance;
					closestGround = hitData.collider;
					closestGroundPoint = hitData.point;
				}
				hitGround = true;
			}
		}
		
		groundData.Collider = closestGround;
		groundData.Point = closestGroundPoint;
		groundData.Distance = minDistance;
		
		return hitGround;
	}
	
	/// <summary>
	/// Same filtering and result as the box version, but with a single ray, which is also drawn in
	/// red in the scene view.
	/// </summary>
	public bool GroundRayCheck(Vector3 startPos, float length, ref GroundData groundData)
	{
		bool hitGround = false;
		
		if(_raycastHitsPreAllicate == null)
		{
			_raycastHitsPreAllicate = new RaycastHit[32];
		}
		
        int raycastCount = Physics.RaycastNonAlloc(startPos, Vector3.down,
                _raycastHitsPreAllicate, length, GlobalSettings.instance.groundLayers);

        Collider closestGround = null;
        Vector3 closestGroundPoint = Vector3.zero;
		float minDistance = length;
		
		Debug.DrawRay(startPos, (Vector3.down * length), Color.red);

		for (int i = 0; i < raycastCount; i++)
		{
			RaycastHit hitData = _raycastHitsPreAllicate[i];
			if (hitData.distance == 0 && hitData.point == Vector3.zero)
			{
				// This element is empty.
				continue;
			}
			
			if (hitData.collider != _combatEntity.Collider 
				&& !hitData.collider.isTrigger
				&& Vector3.Angle(Vector3.up, hitData.normal) <= 45)
			{
				if (hitData.distance <= minDistance)
				{
					minDistance = hitData.distance;
					closestGround = hitData.collider;
					closestGroundPoint = hitData.point;
				}
				hitGround = true;
			}
		}
		
		groundData.Collider = closestGround;
		groundData.Point = closestGroundPoint;
		groundData.Distance = minDistance;
		
		return hitGround;
	}
    /// <summary>
    /// Reports states in which the feet must not be pinned: climbing, attacking, being hit now or
    /// next, the double tornado attack, a master throw whose move name contains Pogo, and an enemy
    /// charge attack while not grounded.
    /// </summary>
    private bool IsInAirState()
    {
        if (_combatEntity.Fsm.IsCurrentState<PlayerClimb>())
			return true;
        if (_combatEntity.Fsm.IsCurrentState<EnemyClimb>())
			return true;
		
		if (_combatEntity.Fsm.IsCurrentState<EnemyAttack>())
			return true;
		if (_combatEntity.Fsm.IsCurrentState<PlayerAttack>())
			return true;
		if (_combatEntity.Fsm.IsCurrentState<EnemyChargeAttack>() 
		&& !_combatEntity.IsGrounded)
			return true;
		if (_combatEntity.Fsm.IsCurrentState<EnemyGetHit>())
			return true;
		if (_combatEntity.Fsm.IsCurrentState<PlayerGetHit>())
			return true;
		if (_combatEntity.Fsm.IsNextState<EnemyGetHit>())
			return true;
		if (_combatEntity.Fsm.IsNextState<PlayerGetHit>())
			return true;

		if (_combatEntity.Fsm.IsCurrentState<Hasabe_DoubleTornado_Attacking>())
			return true;
		if(_combatEntity.Fsm.IsCurrentState<PlayerMasterThrow>()
		&& _combatEntity.CurrentMove != null
		&& _combatEntity.CurrentMove.name.Contains("Pogo"))
			return true;

		return false;
    }
}
