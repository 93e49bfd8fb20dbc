/*
 * A one-handed weapon that hides its sprite whenever it is picked up and shows it again on drop or
 * throw, with facing set from the last owner. It runs its own bounce physics: FixedUpdate stores
 * the rigidbody velocity before the physics step. A later ground collision then rebuilds velocity
 * from that pre-impact value until the bounces run out. At that point it freezes in place and
 * plays the grounded animation. The throw coroutine places it against Default-layer geometry
 * behind it. After a short delay it enables the attack collider.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VALLARIA;
using NaughtyAttributes;

namespace VALLARIA
{
public class Weapon_OneHanded : Weapon 
{
[BoxGroup("Weapon_Debug")] [SerializeField] private bool bDebug_DisableCollsionEnter;

[BoxGroup("Weapon Facing")]public bool ReverseWhenLanded;

private float _MinBounceSpeed = 1;
private Vector3 _Vec3BounceVal = Vector3.zero;
/// <summary>
/// Stay -1 until Awake looks the layers up by name.
/// </summary>
int _LayerEntityCollision = -1;
int _LayerDefault  = -1;
private Collider[] allResultsBeforeThrow = new Collider[16];

#region UnityFunctions
public Data_WeaponItem GetWeaponData() { return _weaponData; }
public Data_WeaponItem_OOS GetWeaponDataAsOOS()
{
	return _weaponData as Data_WeaponItem_OOS;
}

protected override void Awake() 
{
base.Awake();

_LayerEntityCollision = LayerMask.NameToLayer("EntityCollision");
_LayerDefault  = LayerMask.NameToLayer("Default");
CheckZPosition = true;
}

public override void CatchPickup(CombatEntity combatEntity)
{
// Every pickup path zeroes rotation and hides the sprite, undoing the 180° turn a throw may have
// left.
base.CatchPickup(combatEntity);
transform.rotation = Quaternion.identity;
TurnOnOffSprite(false);
}


public override void Pickup(CombatEntity combatEntity) 
{
base.Pickup(combatEntity);

transform.rotation = Quaternion.identity;
TurnOnOffSprite(false);
}

public override void SceneTransitionPickup(CombatEntity combatEntity) 
{	
base.SceneTransitionPickup(combatEntity);

transform.rotation = Quaternion.identity;
TurnOnOffSprite(false);
		}


protected override void OnCollisionEnter( Collision other )
{
OnCollisionEnterFunction(other);
}

public void OnCollisionEnterFunction( Collision other )
{
	// Held weapons and those with the debug switch on ignore collisions entirely, including the
	// base handling.
	if(Owner != null)
	{
		return;
	}
	if(bDebug_DisableCollsionEnter)
	{
		return;
	}
	
	base.OnCollisionEnter(other);
	
	Weapon_TwoHandedOverhead result_Owner_Is_TwoHandedOverhead = other.gameObject.GetComponent<Weapon_TwoHandedOverhead>();
	// Only the Default layer or a two-handed overhead weapon triggers bounce logic. A contact
	// normal with y of at least 0.5 (within 60° of up; a flat floor gives 1) counts as ground,
	// anything steeper as a wall.
	if ( other.gameObject.layer == _LayerDefault || result_Owner_Is_TwoHandedOverhead != null)
	{
	
		// Get the vector between the objects colliding surfaces ===========================================
		Vector3 normal = other.contacts[0].normal;
		
		// keep rolling until stationary
		bool bIsHittingGround = false;
		bool bIsHittingSomethingElse = false;
		if(normal.y >= 0.5f)
		{
			bIsHittingGround = true;
			bIsHittingSomethingElse = false;			
		}
		else
		{
			bIsHittingGround = false;
			bIsHittingSomethingElse 	= true;
		}
		// ==========================

		if(bIsHittingGround)
		{

			// If the attack collider is active, turn it off =========================
			if(_attackCollider != null)
			{			
				_attackCollider.enabled = false;
			}


			// COLLISION RESPONSE ===================
			if (_BounceLeft <= 0 )
			{
				Rigidbody.constraints 	|= RigidbodyConstraints.FreezePositionX ;
				Rigidbody.constraints	|= RigidbodyConstraints.FreezePositionZ ;
				
				PlayAnimation_Grounded();			
			}
			else
			{
				_BounceLeft -=1;

				// Upward speed is the pre-impact vertical speed times the data multiplier, floored
				// at _MinBounceSpeed. E.g. falling at -6 with 0.5 gives 3, and -1 gives 0.5 which
				// is raised to 1. X and Z keep their pre-impact values.
				_Vec3BounceVal.y = ( Mathf.Abs(_Vec3BounceVal.y) * _weaponData.Weapon_Bounce_UpVelocityMultiply);
				
				if(_Vec3BounceVal.y <= _MinBounceSpeed)
				{
					 _Vec3BounceVal.y = _MinBounceSpeed;
				}
				Rigidbody.velocity = _Vec3BounceVal;
			}

			// Ground bounces only sound after the weapon has had an owner, walls regardless; both
			// wait until the level has run past the configured time.
			if(!string.IsNullOrEmpty(_weaponData.Weapon_sfx_Bounce) && _LastOwner != null)
			{
				if(Time.timeSinceLevelLoad >= _PlayBounceAfterLevelLoadedTime)
				{
					RCGAudio.instance.PlayOneShot(_weaponData.Weapon_sfx_Bounce, transform.position);
				}
				
			}
		}// if(Hitting a Ground)

		if(bIsHittingSomethingElse)
		{
			 if(!string.IsNullOrEmpty(_weaponData.Weapon_sfx_Bounce) )
			 {
			 	if(Time.timeSinceLevelLoad >= _PlayBounceAfterLevelLoadedTime)			
			 	{
			 		RCGAudio.instance.PlayOneShot(_weaponData.Weapon_sfx_Bounce, transform.position);			 	
			 	}
			 	
			 }
		}
		// ======================

	}//End Of Layer Logic
	
}

public void OnCollisionEnterResponse( CollisionResponse inCollisionResponse, Collider otherCollider )
{
	int ArbitraryNumSet = 324234;
}

//Also Very vital
protected override void FixedUpdate()
{
base.FixedUpdate();

// Sampled before the physics step, so the collision callbacks above see velocity from before
// impact.
_Vec3BounceVal = this.Rigidbody.velocity;
MovingCheck();
}

#endregion

protected override void CheckResetPickup()
{
	// A weapon still claiming an owner after release drops that claim once slower than 3 units per
	// second, returning to the entity collision layer.
	if(!Attached && !MarkedForPickup && Owner != null)
	{
		if(Rigidbody.velocity.magnitude < 3)
		{
			Owner = null;
			gameObject.layer = _LayerEntityCollision;
		}
	}
}

public override void Drop()
{	
// Clears any settle freeze on X and Y but keeps Z locked, then gives a small downward push after
// the base drop.
Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionX;
Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionY;
Rigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;

	base.Drop();
	Rigidbody.velocity = new Vector3(0, -1, 0);
	SetFacingWhenLetgo();
	TurnOnOffSprite(true);
}

protected override System.Collections.IEnumerator _Drop() 
{
	Rigidbody.isKinematic = false;

	Rigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;

	Attached = false;

	gameObject.layer = _LayerEntityCollision;

	yield return new WaitForSeconds(.1f);
}

public override void Throw( bool bKnockOutOfHands = false, bool bReverseDirection = false )
{
Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionX;
Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionY;
Rigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;

	base.Throw(bKnockOutOfHands, bReverseDirection);
	
	// The flip only affects facing below; the base throw already got the original flag.
	if(ReverseWhenThrow)
	{
		bKnockOutOfHands = !bKnockOutOfHands;
	}

	SetFacingWhenLetgo(bKnockOutOfHands);
	TurnOnOffSprite(true);	
	
	PlayAnimation_InAir();
}

void SetFacingWhenLetgo(bool bReverse = false)
{
	if(_LastOwner != null)
	{
		int AttackerSign = _LastOwner.Facing.FacingSign;
		//Players Facing To The Right and NOT REVERSE = true
		//Players Facing To The Left and YES REVSERE = true
		if(AttackerSign == 1 && bReverse == false)
		{
			transform.rotation = Quaternion.Euler(0,180,0);
		}
		//Players Facing to the Right and YES REVSERE = false
		//Players Facing to the Left and NOT REVSERE = false
		else if(AttackerSign  == -1 && bReverse == true)
		{
			transform.rotation = Quaternion.Euler(0,180,0);
		}		
		else
		{
			transform.rotation = Quaternion.identity;
		}
	}
}

protected override System.Collections.IEnumerator _Throw() 
{
	//Extend Throw Raycast base on the boundary	
	Vector3 vec3Extents = Collider.bounds.extents;
	vec3Extents.x += 0.1f;
	vec3Extents.y += 0.1f;
	vec3Extents.z += 1;

	//Throw raycast of weapon. If it hit something, get pos + z normal and make that the z of the weapon
	RaycastHit hitInfo;
	if(Physics.Raycast(transform.position, new Vector3(0,0,-1), out hitInfo, vec3Extents.z, 1 << LayerMask.NameToLayer("Default") ))
	{
		transform.position = hitInfo.point;
		transform.SetZ(transform.position.z + vec3Extents.z);
	}

	gameObject.layer = _LayerEntityCollision;

	if (! string.IsNullOrEmpty( _onThrowSound ))
	{
		RCGAudio.instance.PlayOneShot(_onThrowSound, new Vector3() );
	}

	Rigidbody.isKinematic = false;
	Rigidbody.velocity = _startThrowVelocity;

	Rigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;

	Attached = false;
	_thrown = true;
	// Each throw gets a fresh hit id, so targets struck on an earlier throw can be hit again.
	HitId = UniqueHitId.GetId();

	yield return new WaitForSeconds(.1f);

	gameObject.layer = _LayerEntityCollision;
	// The attack collider turns on only after the 0.1 second wait, which lets the weapon clear its
	// thrower first.
	if(_attackCollider != null)
		_attackCollider.enabled = true;
}
void DebugLog(string szInString)
{
	UnityEngine.Debug.LogFormat("<color=#5555ffff>Weapon OneHanded:</color> {0}", szInString);
}
}
}
