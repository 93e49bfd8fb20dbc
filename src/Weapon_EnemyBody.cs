using UnityEngine;
using VALLARIA;

namespace VALLARIA
{
//For now, this class will sit as is when an enemy uses its own body to attack the Player (example: Sansujiant/Kpow Commando)
//I'm not really sure how the weapon logic (specically collisions) need to be treated.
//after all, if an enemy can throw another enemy at another enemy, that means said enemy acted as a weapon instead of a body alone	
//or if its a body alone, he can be physically forced to hit other target with no effort. Which a dumb AI include with this game will not do.
//Well this class certainly hope would find a way to stipulate that
public class Weapon_EnemyBody : Weapon_TwoHandedOverhead
{
	#region Weapon Data Handling
	private Data_WeaponItem_THS_Human _weaponData_Human	
	{
	set{}
	get { return _weaponData as Data_WeaponItem_THS_Human; }
}

public void SetWeaponData(Data_WeaponItem_THS_Human inWeaponData) { _weaponData = inWeaponData; }
#endregion
CombatEntity entity_TheOneThrowing;

//Weapon_TwoHandedOverhead.Pickup is being overriden to do nothing
public override void Pickup(CombatEntity combatEntity) 
{	base.Pickup(combatEntity);
entity_TheOneThrowing = combatEntity;
}

#region Utility Functions
/// <Summary> This function represents to player attempting to throw the target using B </Summary>
///
public override void Throw(bool bKnockOutOfHands = false, bool bReverseDirection = false)
{
DoReleaseReaction(_weaponData_Human._DamageInfoWhenThrown, true);
}

/// <Summary> This function represents the target (self) is being KO'd for taking to much damage</Summary>
///
public override bool DropOnHit()
{
DoReleaseReaction(_weaponData_Human._DamageInfoWhenKnockOut, false);
return true;
}

/// <Summary> This function represents the target (self) is also being dropped after some time has pass</Summary>
///
public override void Drop()
{
DoReleaseReaction(_weaponData_Human._DamageInfoWhenDropped, false);
}

private void Update()
{
_timeHeld += Time.deltaTime;
if(_timeHeld >= _weaponData_Human._TimeUntilJump)
{
ObjectJumpFromHolder();
}
}

#endregion

#region Initilization Logix
Weapon_EnemyBody_Controller myWeaponController;
public CombatEntity CombatEntity_TheWeapon
{ set{}
  get
  {return myWeaponController.myCombatEntity;}
}
public void InitBeforeGivingToPlayer(Weapon_EnemyBody_Controller inWeaponController)
{  myWeaponController = inWeaponController;

}
#endregion
float _timeHeld = 0;

#region {NotInUse} Function if an enemy can use this object as a weapon
public void DamageEnemyOnSwing()
{
CombatEntity Boss = myWeaponController.myCombatEntity;
Boss.EntityPhysics.Velocity = Vector3.zero;
_weaponData_Human._DamageInfoWhenToThisObjectOnSlam.Get(entity_TheOneThrowing);

Boss.DamageEvent(_weaponData_Human._DamageInfoWhenToThisObjectOnSlam);
if(Boss.CanDie())
{
Boss.transform.SetPositionAndRotation(base.transform.position, base.transform.rotation);
entity_TheOneThrowing.PickupObject = null;
Boss.Facing.SetFacingFromSign(-entity_TheOneThrowing.Facing.FacingSign);
QuickPlayReaction();
CombatEntity_TheWeapon.CanBeUseAsWeapon = false;
gameObject.SetActive(false);
Destroy(gameObject, 0.1f);
}
}
#endregion

#region Release Functions
private void DoReleaseReaction(DamageInfo _WhatDamageInfoToUse, bool bReverseFacing)
{
CombatEntity Boss = myWeaponController.myCombatEntity;
Boss.EntityPhysics.Velocity = Vector3.zero;
Boss.transform.SetPositionAndRotation(base.transform.position, base.transform.rotation);
_WhatDamageInfoToUse.Get(entity_TheOneThrowing);
Boss.VictimReaction.DoReaction(_WhatDamageInfoToUse, false, false);
if(bReverseFacing)
{
Boss.Facing.SetFacingFromSign(-entity_TheOneThrowing.Facing.FacingSign);
}
else{
Boss.Facing.SetFacingFromSign(entity_TheOneThrowing.Facing.FacingSign);
}
QuickPlayReaction();
Boss.CanBeUseAsWeapon = false;
gameObject.SetActive(false);
Destroy(gameObject, 0.1f);
}

private void QuickPlayReaction()
{
       CombatEntity Boss = CombatEntity_TheWeapon;
	   ReactionType reactionType = Boss.VictimReaction.GetReactionType(false);
       ReactionDescription reaction = Boss.GetReactionDescription(reactionType);
	   Boss.PlayAnimation(reaction.Animation.name, 0);
	   Boss.RefreshAnimator();
}
private void ObjectJumpFromHolder()
{
	if(entity_TheOneThrowing.Fsm.IsCurrentState<PlayerObjectCarryIdle>() ||
		entity_TheOneThrowing.Fsm.IsCurrentState<PlayerObjectCarryWalk>() ||
		entity_TheOneThrowing.Fsm.IsCurrentState<EnemyObjectCarryIdle>()  ||
		entity_TheOneThrowing.Fsm.IsCurrentState<EnemyObjectCarryWalk>() )
	{
		CombatEntity entity_Weapon = myWeaponController.myCombatEntity;
		entity_Weapon.EntityPhysics.Velocity = Vector3.zero;
		//Note: This is done here for 2 reaosn,
		//		to immediately reset the entity so to eliminate any flaws
		//		to pluck entity out of the button (for inexpensive way to move a body)
		entity_Weapon.transform.SetPositionAndRotation(Owner.PickupAttach.position, Owner.PickupAttach.rotation);
		entity_TheOneThrowing.PickupObject = null;
		
		if(entity_Weapon is EnemyEnitity)
		{
		EnemyEnitity entityAsEnemy = entity_Weapon as EnemyEnitity;
		entity_Weapon.ChangeState<EnemyJump>(-1);
		entityAsEnemy.AI_ChangeState<AI_ForwardUntilLanded>(-1);
		entityAsEnemy._CanNotGetHit = false;
		}
		else
		{
		entity_Weapon.ChangeState<PlayerJump>(-1);	
		}
		
		  gameObject.SetActive(false);
		  Destroy(gameObject, 0.1f);
	}
}
#endregion

}//end of class Weapon_EnemyBody

}//end of namespace RCG
