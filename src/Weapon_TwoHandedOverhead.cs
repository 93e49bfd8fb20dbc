using UnityEngine;
using VALLARIA;

namespace VALLARIA
{
//A weapon carried over the head with both hands (trash can, bench, a grabbed enemy...).
//It stays visible while carried and is thrown or dropped from above the holder.
public class Weapon_TwoHandedOverhead : Weapon 
{
int _LayerEntityCollision = -1;
int _LayerDefault = -1;

#region UnityFunctions
public Data_WeaponItem_THS GetWeaponDataAsTHS()
{
	return _weaponData as Data_WeaponItem_THS;
}

protected override void Awake() 
{
base.Awake();

_LayerEntityCollision = LayerMask.NameToLayer("EntityCollision");
_LayerDefault = LayerMask.NameToLayer("Default");
}

public override void Pickup(CombatEntity combatEntity) 
{
base.Pickup(combatEntity);

transform.rotation = Quaternion.identity;
}

protected override void OnCollisionEnter( Collision other )
{
	if(Owner != null)
	{
		return;
	}

	base.OnCollisionEnter(other);

	//Landing on the ground stops the weapon where it is
	if(other.gameObject.layer == _LayerDefault && other.contacts[0].normal.y >= 0.5f)
	{
		if(_attackCollider != null)
		{
			_attackCollider.enabled = false;
		}

		Rigidbody.constraints |= RigidbodyConstraints.FreezePositionX;
		Rigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;

		if(_weaponData != null)
		{
			PlayAnimation_Grounded();
		}
	}
}

protected override void FixedUpdate()
{
base.FixedUpdate();

if(_weaponData != null)
{
	MovingCheck();
}
}
#endregion

public override void Throw( bool bKnockOutOfHands = false, bool bReverseDirection = false )
{
Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionX;
Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionY;

	base.Throw(bKnockOutOfHands, bReverseDirection);

	if(_weaponData != null)
	{
		PlayAnimation_InAir();
	}
}

public override void Drop()
{
Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionX;
Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionY;

	base.Drop();
	Rigidbody.velocity = new Vector3(0, -1, 0);
}

//In flight its attack collider hits; the weapon itself stays on EntityCollision, as a one-handed one does
protected override System.Collections.IEnumerator _Throw()
{
	yield return base._Throw();
	gameObject.layer = _LayerEntityCollision;
}

protected override System.Collections.IEnumerator _Drop() 
{
	Rigidbody.isKinematic = false;
	Rigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;
	Attached = false;
	gameObject.layer = _LayerEntityCollision;

	yield return new WaitForSeconds(.1f);
}
}
}
