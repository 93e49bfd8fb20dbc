using UnityEngine;
using VALLARIA;
using NaughtyAttributes;

namespace VALLARIA
{
public class Weapon_EnemyBody_Controller : Weapon_TwoHandedOverhead 
{

public CombatEntity myCombatEntity;

#region Prefab and Adjustable Properties
[BoxGroup("Weapon_EnemyBody_Controller")]
public GameObject _PrefabToUse;	
#endregion

#region Pickup and Spawning State Handling

//This script use the old inherited class Pickup style to simplify this weapon behavior
//again this class revert to Weapon TwoHandedOverHead behavior {aka does Nothing}
//But spawn the other traditional weapon instead to do the motion
public override void Pickup(CombatEntity combatEntity) 
{
if(myCombatEntity == null)
{	myCombatEntity = GetComponentInParent< CombatEntity >();
}

GameObject Args = (GameObject) Instantiate(_PrefabToUse , combatEntity.PickupAttach.position , Quaternion.identity);
Weapon_EnemyBody bossWeapon = Args.GetComponent<Weapon_EnemyBody>();
if(bossWeapon != null)
{
bossWeapon.InitBeforeGivingToPlayer(this);
Data_WeaponItem_THS_Human entity_WeaponData_Replacement = _weaponData as Data_WeaponItem_THS_Human;
if(entity_WeaponData_Replacement != null)
{
bossWeapon.SetWeaponData(_weaponData as Data_WeaponItem_THS_Human);
}
else
{
 UnityEngine.Debug.LogError("Missing Weapon Data as Data_WeaponItem_THS_Human, using bench data instead");
}

bossWeapon.Pickup(combatEntity);
myCombatEntity.transform.position = new Vector3(0, -9999, 0);

if(myCombatEntity is EnemyEnitity)
{
 EnemyEnitity enemyEntity = (EnemyEnitity)myCombatEntity;
enemyEntity.ChangeState<EnemyAsWeapon>(999999);
enemyEntity.AI_ChangeState<AI_Idle>(-1);
}
}
else{
UnityEngine.Debug.LogError("Cannot pickup");
}

  gameObject.SetActive(false);
}
#endregion
}
}
