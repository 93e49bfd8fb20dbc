/*
 * A pickup object whose throw physics, damage and uses are copied from its weapon data asset in
 * Awake. It stays registered with the weapon spawn manager from Awake until OnDestroy. Each hit
 * that is not blocked by the owning player's held no-break effect for the weapon's category lowers
 * its uses. Breaking drops it, hides it, shakes the camera and destroys it a second later.
 * Animation is driven by a state name stored through PlayAnimation and replayed on the Animator
 * every FixedUpdate. Subclasses decide when the grounded and in-air states are set.
 */
using UnityEngine;
using VALLARIA;
using NaughtyAttributes;
using TMPro;

namespace VALLARIA
{
public class Weapon : PickupObject 
{

[BoxGroup("Weapon")] [SerializeField] protected Data_WeaponItem _weaponData;
public Data_WeaponItem GetWeaponData() { return _weaponData; }
public void SetWeaponData(Data_WeaponItem inWeaponData) { _weaponData = inWeaponData; }

[BoxGroup("Weapon")] [SerializeField] protected RalleLio.SpriteComponent		_spriteComponent;
[BoxGroup("Weapon")] [SerializeField] protected GameObject					_ShadowObject;


protected Animator _Animator;

[BoxGroup("Weapon")] [SerializeField] public GameObject    _vfx_OnBreak;    
[BoxGroup("Weapon")] [SerializeField] [FMODUnity.EventRef] public string	 _sfx_OnBreak;    
/// <summary>
/// Set to the data's bounce amount on every Throw and Drop; subclasses spend one per ground hit.
/// </summary>
protected int		_BounceLeft;
[BoxGroup("Weapon Facing")]public bool ReverseWhenThrow;
protected float _BounceUpwardVelMultiply = 0.1f;

public bool		_DoubleDamageOnThrown;


private CameraShakeDesc	_CameraShakeOnBreak;

/// <summary>
/// Set to 0 when the in-air animation starts and to -1 when the grounded one does.
/// </summary>
private float _TimeInAir;

#region UnityFunctions

protected override void Awake() 
{
base.Awake();

_Animator = GetComponent<Animator>();
	
// Enemy-body weapon types may lack data and are exempt from the error below; any other type
// without data keeps its inherited throw values.
if(_weaponData != null)
{
	_WeaponUses				= _weaponData.WeaponUses;
	ThrowSpeed				= _weaponData.WeaponVelocity	* 1;
	ThrowSpeed_Y			= _weaponData.WeaponVelocityStart_Y * 1;
	ThrowGravityScale		= _weaponData.WeaponGravityScale;
	// A downward gravity of zero or less means the upward scale is reused, e.g. data 0 with scale
	// 2 gives 2 both ways.
	if(_weaponData.WeaponGravityScale_Downward <= 0.0f)
	{
		ThrowGravityScale_Downward = ThrowGravityScale;
	}
	else
	{
		ThrowGravityScale_Downward = _weaponData.WeaponGravityScale_Downward;
	}

	DamageInfo = _weaponData._DamageInfo_Thrown;
}
else if(!(this is Weapon_EnemyBody_Controller) && !(this is Weapon_EnemyBody))
{
UnityEngine.Debug.LogErrorFormat("Missing _weaponData {0}", this.name);
}

// Paired with the removal in OnDestroy, so the manager's list holds each weapon only while it
// exists.
WeaponSpawnManager.Instance.AddReference_Weapon( this );
}

protected override void OnDestroy() 
{
base.OnDestroy();

WeaponSpawnManager.Instance.RemoveReference_Weapon( this );
}

public bool IsUnbreakable()
{
	// With no data the weapon is treated as Hardware; only a Player owner can make it unbreakable,
	// so any other owner or none returns false.
	WeaponCategory weaponCategory = _weaponData ? _weaponData.WeaponCategory : WeaponCategory.Hardware;
	bool bIsUnbreakable = false;
	Player pPlayer = Owner as Player;
	if(pPlayer)
	{
		// The player in slot 0 maps to effect index 0 and any other player to 1.
		int playerIndex = PlayerManager.Instance.Players[0] == pPlayer ? 0 : 1;

		switch(weaponCategory)
		{
		case WeaponCategory.Hardware:
			bIsUnbreakable =  PlayerUseableEffectManager.Instance.IsInEffectHeld(playerIndex, UseableHeldEffect.ConstructionNoBreak);
			break;
		case WeaponCategory.Household:
			bIsUnbreakable =  PlayerUseableEffectManager.Instance.IsInEffectHeld(playerIndex, UseableHeldEffect.HouseholdNoBreak);
			break;
		case WeaponCategory.Sports:
		{
			bIsUnbreakable =  PlayerUseableEffectManager.Instance.IsInEffectHeld(playerIndex, UseableHeldEffect.SportsNoBreak);
			break;
		}
		case WeaponCategory.Toys:
			bIsUnbreakable =  PlayerUseableEffectManager.Instance.IsInEffectHeld(playerIndex, UseableHeldEffect.ToyNoBreak);
			break;
		}
	}
return bIsUnbreakable;
}

public override void BreakWeapon() 
{
// Drop runs while the object is still active, then it is hidden and the holder's reference
// cleared; the GameObject lives one more second before Destroy.
Drop();

gameObject.SetActive(false);

if (Owner != null)
{
  Owner.PickupObject = null;
}
Destroy(gameObject, 1);

Singleton<GameplayCamera>.instance.Shake(GetShakeOnHit());
}

public void PlayVFXOnBreak(Vector3 vec3VFXPosition)
{
if(_vfx_OnBreak != null)
{
	 quaveLia.VfxManager.Get.PlayInWorld( this._vfx_OnBreak, quaveLia.VfxManager.Flags.None, 
	                      vec3VFXPosition, true );
}
else
{
	UnityEngine.Debug.LogError("no vfx on break");
}
}
public void PlaySFXOnBreak(Vector3 vec3SFXPosition)
{
if(!string.IsNullOrEmpty(_sfx_OnBreak))
{
	RCGAudio.instance.PlayOneShot(_sfx_OnBreak, vec3SFXPosition);
}
else
{
	UnityEngine.Debug.LogError("no sfx on break");
}
}

protected virtual CameraShakeDesc GetShakeOnHit()
{
	// Built on first use and reused for every later break.
	if (_CameraShakeOnBreak == null)
	{
		_CameraShakeOnBreak = new CameraShakeDesc(0.05f, 0.1f, 0.1f, 0.025f, false, Vector2.up, false);
	}
	return _CameraShakeOnBreak;
}

public override bool OnHitOthers()
{
	// Uses drop by whatever MultiToolEffect returns for this weapon; the method always reports
	// false.
	bool bIsUnbreakable = IsUnbreakable();
	if(bIsUnbreakable==false)
	{
		_WeaponUses -= PlayerEquipEffectManager.Instance.MultiToolEffect( this );
	}
	bool bSomethingHappen = false;
	return bSomethingHappen;
}//End of OnHitOthers

public override void WeaponCheckPassthough(float directionOfVictim)
{
	base.WeaponCheckPassthough(directionOfVictim);
	// Without data only the base check runs; non-passthrough weapons react to the victim's
	// direction.
	if(_weaponData != null)
	{
		if(_weaponData.WeaponPassthrough == false)
		{
			HitSomethingReaction(directionOfVictim);
		}
	}
}


public void TurnOnOffSprite(bool bEnable)
{
	// Both hand types toggle the sprite and its interactive collider together; any other type only
	// toggles the shadow.
	if(_weaponData.WeaponType == WeaponType.OneHanded)
	{
		Data_WeaponItem_OOS OneHandedWeapon = _weaponData as Data_WeaponItem_OOS;

		//Now disable the actual sprite side of the visual
		if(_spriteComponent != null)
		{
			_spriteComponent.gameObject.SetActive(bEnable);
			_interactiveCollider.gameObject.SetActive(bEnable);
		}
	}
	else if(_weaponData.WeaponType == WeaponType.TwoHanded)
	{
		if(_spriteComponent != null)
		{
			_spriteComponent.gameObject.SetActive(bEnable);
			_interactiveCollider.gameObject.SetActive(bEnable);
		}
	}

	if(_ShadowObject != null)
	{
		_ShadowObject.SetActive(bEnable);
	}
}

public override void Throw( bool bKnockOutOfHands = false, bool bReverseDirection = false )
{
	base.Throw(bKnockOutOfHands, bReverseDirection);
	// A thrown weapon starts with the full bounce count and without double damage, the same reset
	// Drop does.
	_BounceLeft = _weaponData.Weapon_Bounce_Amount;
	_DoubleDamageOnThrown = false;
}

public override void Drop() 
{	
	base.Drop();
	_BounceLeft = _weaponData.Weapon_Bounce_Amount;
	_DoubleDamageOnThrown = false;
}

protected override void FixedUpdate()
{
	base.FixedUpdate();

	if(_Animator != null)
	{
		if(!string.IsNullOrEmpty(_szAnimationToPlay))
		{
			_Animator.Play(_szAnimationToPlay);
		}
	}
}

/// <summary>
/// Empty means FixedUpdate leaves the Animator alone; the stored name is kept and replayed until
/// another one replaces it.
/// </summary>
string _szAnimationToPlay = string.Empty;
protected void PlayAnimation(string AnimationToPlay)
{
  _szAnimationToPlay = AnimationToPlay;
}

//As far as I can tell, these just play animations
protected void PlayAnimation_Grounded()
{
	// The state name is the data prefix plus a suffix, e.g. prefix "Bat" gives "BatOnGround".
	ResetInteract();
	if(string.IsNullOrEmpty(_weaponData.WeaponAnimationNamePrefix)) UnityEngine.Debug.LogError("Missing (_weaponData.WeaponAnimationNamePrefix)");
	PlayAnimation(_weaponData.WeaponAnimationNamePrefix + "OnGround");
	_TimeInAir = -1;
}
protected void PlayAnimation_InAir()
{
	if(string.IsNullOrEmpty(_weaponData.WeaponAnimationNamePrefix)) UnityEngine.Debug.LogError("Missing (_weaponData.WeaponAnimationNamePrefix)");
	PlayAnimation(_weaponData.WeaponAnimationNamePrefix + "InAir");
	nMovingCheckCount = 0;
	_TimeInAir = 0;
}

int nMovingCheckCount = 0;
int nMovingCheckCount_Max = 15;
/// <summary>
/// Counts physics steps in which all velocity components are within 0.01 while unowned. Moving
/// steps return early without clearing the count, which is cleared only on going airborne or after
/// firing. So 15 still steps need not be in a row before the grounded animation plays.
/// </summary>
protected void MovingCheck()
{
	if(Owner != null)
		return;

	Vector3 newVec3 = this.Rigidbody.velocity;

	if( Mathf.Abs( newVec3.x ) > 0.01f ||
		Mathf.Abs( newVec3.y ) > 0.01f ||
		Mathf.Abs( newVec3.z ) > 0.01f 
		)
	{
		return;
	}

	nMovingCheckCount++;

	if(nMovingCheckCount >= nMovingCheckCount_Max)
	{
		PlayAnimation_Grounded();
		nMovingCheckCount = 0;
	}
}

#endregion

public override bool CanBePickupedUp()
{
    // Switch to determine if this weapon can be picked up by player
    var pCanPickup = !MarkedForPickup && !Attached ;

    // A weapon with no attack collider counts as harmless; it can be picked up only when it is not
    // marked, not attached and not able to hurt.
    var pHitboxInactive = true;
    if (_attackCollider != null)
    {
        pHitboxInactive = !_attackCollider.enabled;
    }

	bool bCallBack = pCanPickup && pHitboxInactive;
	return bCallBack;
}

#region for debugging for display text
[BoxGroup("Debug")] [SerializeField] protected bool 		mDebug_TurnOnTextAtStart;
private bool	mDebug_TextValue;
public bool mDebug_TurnOnText{get{return mDebug_TextValue;}set{mDebug_TextValue = value;}}

[BoxGroup("Debug")] [SerializeField] protected GameObject mDebug_PrefabTMP;
protected TextMeshPro mDebug_TMP;
protected GameObject mDebug_Owned;

/// <summary>
/// Shown when the debug flag or the global show-all tweak is on. The text instance is created once
/// as a child at local origin and reused. Turning it off destroys that instance.
/// </summary>
protected void InitDebugText()
{
	if (mDebug_PrefabTMP == null)
	{
		return;
	}
	bool bTurnOn = false;
	if (mDebug_TextValue)
	{
		bTurnOn = true;
	}
	else if (mDebug_TextValue == false)
	{
		bTurnOn = false;
	}

	if(Singleton<GameplayTweaks>.instance.ShowAllDebug )
	{
		bTurnOn = true;
	}
	
	if (bTurnOn)
	{
		if (mDebug_Owned == null)
		{
			GameObject g = Instantiate(mDebug_PrefabTMP);
			mDebug_TMP = g.GetComponent<TextMeshPro>();
			g.transform.SetParent( transform, false );			
			mDebug_Owned = g;
			SetDebugText(string.Empty);
		}
	}
	else
	{
		if (mDebug_Owned != null)
		{
			Destroy(mDebug_Owned);
		}
	}
}

public virtual void SetDebugText(string szText)
{
	if (mDebug_TMP != null)
	{		
		mDebug_TMP.SetText(szText);
	}
}
private void Update_DisplayText()
{
	bool bAttackColliderCanHurt = false;
	if (_attackCollider != null)
	{
		bAttackColliderCanHurt = _attackCollider.enabled;
	}

	string szDebugInfo = 
		string.Format( "CanBePickedUp: {0}{1}{2}{3}", 
			MarkedForPickup ? 1 : 0,
			Attached ? 1 : 0,
			_attackCollider != null ? 1 : 0,
			bAttackColliderCanHurt );
}

private void Update_TimeInAir()
{
}
#endregion
}
}
