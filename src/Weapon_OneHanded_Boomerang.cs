/*
 * A one-handed weapon that, when thrown rather than knocked loose, overwrites its velocity each
 * physics step. It pushes x from the throw speed toward the same speed in the opposite direction.
 * Y and Z are held at their throw values throughout. Example: start x 10 with acceleration 1 loses
 * 1 per second and reaches the -10 cap after 20 seconds.
 */
using UnityEngine;
using VALLARIA;
using NaughtyAttributes;

namespace VALLARIA
{
public class Weapon_OneHanded_Boomerang : Weapon_OneHanded
{
[SerializeField][BoxGroup("Weapon Boomerang")]private float _ReverseAcceleration = 1.0f;

Vector3 	myStartThrowVelocity;
Vector3 	currentVelocity;
bool bBoomerangThrow;

public override void Throw( bool bKnockOutOfHands = false, bool bReverseDirection = false )
{
	base.Throw(bKnockOutOfHands, bReverseDirection);

	//Ideally, this boomerang mechanic doesn't work for people who drop
	if(bKnockOutOfHands == false)
	{
		//Apply To The Reverse
		currentVelocity = myStartThrowVelocity = _startThrowVelocity;
		
		//Boomerang Throw
		bBoomerangThrow = true;
	}
	else
	{
		// Knocked-out weapons and drops fall normally; only a deliberate throw curves back.
		bBoomerangThrow = false;
	}
}

public override void Drop()
{	base.Drop();
	bBoomerangThrow = false;
}

protected override void FixedUpdate()
{
	base.FixedUpdate();

	if(_thrown && bBoomerangThrow)
	{
		if(myStartThrowVelocity.x < 0)
		{						
			// A leftward start accelerates rightward and caps at the mirrored speed, e.g. -8 caps
			// at +8.
			currentVelocity.x += _ReverseAcceleration * Time.fixedDeltaTime;
			if(currentVelocity.x > -myStartThrowVelocity.x)
			{
				currentVelocity.x = -myStartThrowVelocity.x;
			}
			Rigidbody.velocity = currentVelocity;
		}
		else
		{
			currentVelocity.x -= _ReverseAcceleration * Time.fixedDeltaTime;
			if(currentVelocity.x < -myStartThrowVelocity.x)
			{	currentVelocity.x = -myStartThrowVelocity.x;
			}
			Rigidbody.velocity = currentVelocity;
		}
	}
}
}
}
