/*
 * A carryable, throwable object that also acts as an attacker. Interacting or catching sets an
 * owner and marks it for pickup. Attach makes it kinematic, and while attached LateUpdate pins it
 * to the owner's attach point. Throw or Drop releases it into physics, switching its layer after
 * 0.1 seconds, and CheckResetPickup clears the owner once it slows down. Gravity is applied
 * manually in FixedUpdate with per-throw scales, and collisions either bounce it back in X or push
 * it off Z-facing walls. The Owner setter keeps the last team and last owner so kills can credit
 * EXP after the owner is cleared.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using NaughtyAttributes;
using VALLARIA;

public class PickupObject : InteractEntity, IAttacking
{
	[BoxGroup("PickupObject_Quest")]
    public bool IsQuestItem = false;

    [BoxGroup("PickupObject")]
	[SerializeField]
	public bool IsHeavy = true;

	[BoxGroup("PickupObject")]
	[SerializeField]
	public bool CanSwing = true;

	[BoxGroup("PickupObject")]
	[SerializeField]
	public bool QuickHeavySpecialPerformThrow = false;

	[BoxGroup("PickupObject")]
	[SerializeField] private Transform _carryOffset = null;

	[BoxGroup("PickupObject")]
	[SerializeField] private bool _dropOnHit = true;
        
	[BoxGroup("PickupObject_Setting Use WeaponData")]
	[SerializeField] protected float ThrowSpeed = 20f;
	[BoxGroup("PickupObject_Setting Use WeaponData")]
	[SerializeField] protected float ThrowSpeed_Y = 0f;
	[BoxGroup("PickupObject_Setting Use WeaponData")]
	[SerializeField] protected float GravityScale = 1f;
	[BoxGroup("PickupObject_Setting Use WeaponData")]
	[SerializeField] protected float ThrowGravityScale = 1f;
    [BoxGroup("PickupObject_Setting Use WeaponData")]
	[SerializeField] protected float ThrowGravityScale_Downward = 1f;
    [BoxGroup("PickupObject_Setting Use WeaponData")]
	[SerializeField]
	public float AwayFromWallAtThrow = 0;

	/// <summary>
	/// Gravity scales chosen by Throw or Drop; FixedUpdate reads them only while _thrown is true,
	/// using the downward one once vertical velocity is zero or negative.
	/// </summary>
	private float _WhatToUseGravityScale = 0;
    private float _WhatToUseGravityScale_Downward = 0;
	[BoxGroup("PickupObject")]
	[SerializeField] protected float WallBounceScale = .25f;

	[BoxGroup("PickupObject")]
    [FMODUnity.EventRef]
	[SerializeField] protected string _onThrowSound;

	[BoxGroup("PickupObject")]
	[SerializeField] protected DamageInfo DamageInfo;

	/// <summary>
	/// Set by Throw only when there is an owner; with no owner the previous throw's velocity is
	/// reused, negated if bReverseDirection is set.
	/// </summary>
	protected Vector3 _startThrowVelocity = Vector3.zero;
	private CombatEntity _Owner = null;
	public TeamType GetLastTeamOwner() { return _LastTeamOwner; }
	private TeamType _LastTeamOwner = TeamType.None;
	protected CombatEntity Owner
	{
		get { return _Owner; }
		// Assigning a non-null owner records its team type, or None when it has no team; assigning
		// null moves the previous owner into _LastOwner. Replacing one owner directly with another
		// leaves _LastOwner unchanged.
		set
		{
			CombatEntity LastOwner = _Owner;
			_Owner = value;
			if (value != null)
			{
				if (_Owner.Team != null)
				{
					_LastTeamOwner = (TeamType)_Owner.Team.TeamType;
				}
				else
				{
					_LastTeamOwner = TeamType.None;
				}
			}
			else if (LastOwner != null)
            {
                _LastOwner = LastOwner;
			}
		}
	}
	public CombatEntity GetOwner() { return _Owner; }
	public CombatEntity GetLastOwner() { return _LastOwner; }
	public bool HasOwner() { return Owner != null; }
	[BoxGroup("Weapon in PickupObject")]
	[SerializeField] protected Collider _interactiveCollider = null;
	protected CombatEntity _LastOwner = null;
	protected bool MarkedForPickup;
	protected bool Attached;
	[HideInInspector]
	public Rigidbody Rigidbody;
	[HideInInspector]
	public Collider Collider;
	private bool mIsGrounded = false;
	protected GroundCheckForWeapon _groundCheck = null;
	public bool IsGrounded { get { return mIsGrounded;  } set { mIsGrounded = value; } }

	/// <summary>
	/// Speed limit in units per second; at 2.9 the object can be picked up and CheckResetPickup can
	/// release its owner, at 3 or more neither happens.
	/// </summary>
	protected const float _maximumPickupSpeed = 3;
	private float _currentGravityScale;
	protected bool _thrown = false;
	[BoxGroup("PickupObject")]
	[SerializeField] protected Collider _attackCollider = null;
	/// <summary>
	/// HitSomethingReaction skips the bounce sound until this many seconds after the level loads.
	/// </summary>
	protected float _PlayBounceAfterLevelLoadedTime = 0.5f;//0.5 second

	protected override void Awake()
	{
		base.Awake();

		//Setting _interactiveCollider
		if (_interactiveCollider == null)
		{
			// Searches inactive children too, and the first collider found on the Interactables
			// layer wins.
			Collider[] AllCollider = GetComponentsInChildren<Collider>(true);
			for (int i = 0; i < AllCollider.Length; i++)
			{
				if (AllCollider[i].gameObject.layer == LayerMask.NameToLayer("Interactables"))
				{
					_interactiveCollider = AllCollider[i];
					break;
				}
			}
		}

		Unblockable = true;
		Rigidbody = GetComponent<Rigidbody>();
		if (Rigidbody != null)
		{
			// Built-in gravity is off because FixedUpdate adds scaled gravity itself.
			Rigidbody.useGravity = false;
		}

		Collider = GetComponent<Collider>();
		_groundCheck = new GroundCheckForWeapon(this);
		// Unsubscribed in OnDestroy, so a destroyed object no longer receives scene-load
		// callbacks.
		SceneManager.sceneLoaded += OnLevelLoaded;
	}

	protected virtual void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnLevelLoaded;
	}

	 /// <summary>
		/// Interact with this PickupObject.
		/// </summary>
		/// <param name="combatEntity">What did interact with this PickupObject.</param>
		/// <param name="_successfulInteract">If this PickupObject can be Interact, true.</param>
		public override void Interact(CombatEntity combatEntity, out bool _successfulInteract)
	{
		// _canInteract is recomputed every Update from CanBePickupedUp, so a fast-moving or
		// already attached object refuses here.
		if(!_canInteract)
		{
			_successfulInteract = false;
			return;
		}
		if (Owner != null)
		{
			if(Owner.IsCarryingPickupObject())
			{
				_successfulInteract = false;
				return;
			}
		}

		_successfulInteract = true;
		EventManager.instance.CallEvents(_onInteractEvents);
		Pickup(combatEntity);

		// After the pickup, each player's interactable trigger is told the collider exited, as if
		// the player had stepped away from it.
		if (_interactiveCollider != null)
		{
			foreach (var player in PlayerManager.Instance.Players)
			{
				if (player != null)
				{
					VALLARIA.InteractableEntityCollider coll = player.GetComponentInChildren<VALLARIA.InteractableEntityCollider>(true);
					coll.OnTriggerExit(_interactiveCollider);
				}
			}
		}

	}

	public override void Interact(int _player, out bool _successfulInteract)
	{
		if (!_canInteract)
		{
			_successfulInteract = false;
			return;
		}
		if (Owner != null)
		{
			if (Owner.IsCarryingPickupObject())
			{
				_successfulInteract = false;
				return;
			}
		}

		// Unlike the CombatEntity overload, this one hands the pickup to the base class instead of
		// calling Pickup directly.
		base.Interact(_player, out _successfulInteract);
	}

	public virtual bool CanBePickupedUp()
	{
		return !MarkedForPickup && !Attached && Rigidbody.velocity.magnitude < _maximumPickupSpeed;
	}
	
	/// <summary>
	/// Unlike Pickup, this skips the _canInteract check, does not reset the Z-wall state and
	/// disables the attack collider.
	/// </summary>
	public virtual void CatchPickup(CombatEntity combatEntity)
    {
        if (_attackCollider != null)
        {
            _attackCollider.enabled = false;
        }
		RCGAudio.instance.PlayOneShot(_onInteractSound);
		Owner = combatEntity;
		MarkedForPickup = true;
		combatEntity.OnCatchObject(this);
	}

	public virtual void Pickup(CombatEntity combatEntity)
	{
		if(!_canInteract)
		{
			return;
		}

		// Clearing this lets the next Z-wall contact push the object off the wall again.
		_ZCollisionCheck = false; // When we pick up weapon, it will reset bounce back from the wall
		RCGAudio.instance.PlayOneShot(_onInteractSound);
		Owner = combatEntity;
		MarkedForPickup = true;
		combatEntity.OnPickupObject(this);
	}

	public virtual void SceneTransitionPickup(CombatEntity combatEntity)
	{
		if (combatEntity != null)
		{
			Owner = combatEntity;
			Attach();
			combatEntity.SceneTransitionPickup(this);
			// Moving it into the active scene means OnLevelLoaded will not find it in
			// DontDestroyOnLoad.
			SceneManager.MoveGameObjectToScene(this.gameObject, SceneManager.GetActiveScene());
		}
	}

	public virtual void Attach()
	{
		Attached = true;
		MarkedForPickup = false;
		if (Rigidbody != null)
		{
			Rigidbody.isKinematic = true;
		}
		this.gameObject.layer = LayerMask.NameToLayer("Passive");
	}

	protected override void Update()
	{
		base.Update();
		if (HasOwner())
		{
			SetInteractSymbolColor(Color.clear);
		}

		// Runs after the base Update each frame, so the interact gate follows the current speed
		// and attach state.
		_canInteract = CanBePickupedUp();
	}

	protected virtual void FixedUpdate()
	{
		_groundCheck.Check();

		// Example: with Physics.gravity.y at -9.81 and a scale of 2, the object gets -19.62 of
		// acceleration per second squared.
		float gravityScaleToUse = GravityScale;
        if (_thrown)
        {
            gravityScaleToUse = _WhatToUseGravityScale;

            if(Rigidbody.velocity.y <= 0)
            {
                gravityScaleToUse = _WhatToUseGravityScale_Downward;
            }
        }
		
        Vector3 gravity = Physics.gravity.y * gravityScaleToUse * Vector3.up ;
		Rigidbody.AddForce(gravity, ForceMode.Acceleration);
		// A zero scale also zeroes vertical velocity, so the object keeps a flat path instead of
		// keeping its earlier fall speed.
		if(gravityScaleToUse == 0)
        {
            Rigidbody.velocity = new Vector3(Rigidbody.velocity.x, 0, Rigidbody.velocity.z);
        }
	}

	void LateUpdate()
	{
		SetAttachedPosition();
		CheckResetPickup();
	}

	private void SetAttachedPosition()
	{
		if (Owner != null && Attached)
		{
			// Subtracting the offset child's local position places that child, rather than the
			// pivot, on the attach point.
			Vector3 carryOffset = _carryOffset == null ? Vector3.zero : _carryOffset.localPosition;
			if (Owner.PickupAttach == null)
			{
				// The owner's attach transform is created lazily and parented under _avatar
				// without changing its local transform.
				Owner.PickupAttach = new GameObject().transform;
				Owner.PickupAttach.name = "PickupAttach";
				Owner.PickupAttach.SetParent(_avatar.transform, false);
			}

			transform.position = Owner.PickupAttach.position - carryOffset;
		}
	}

	protected virtual void CheckResetPickup()
	{
		// Once released (neither attached nor marked) and slower than the pickup limit, ownership
		// ends and the object returns to the Default layer.
		if (!Attached && !MarkedForPickup && Owner != null)
		{
			if (Rigidbody.velocity.magnitude < _maximumPickupSpeed)
			{
				Owner = null;
				this.gameObject.layer = LayerMask.NameToLayer("Default");
			}
		}
	}

	private bool _ZCollisionCheck = false;
    private float _LastZCollision = 0;
	/// <summary>
	/// A normal throw goes along the owner's facing at ThrowSpeed; for example, ThrowSpeed 20
	/// facing -1 gives (-20, ThrowSpeed_Y, 0). Knocking it out of the hands pops it 0.9 opposite
	/// the facing and 6 upward, with gravity scale 1.
	/// </summary>
	public virtual void Throw(bool bKnockOutOfHands = false, bool bReverseDirection = false)
    {
        if (_attackCollider != null)
        {
            _attackCollider.enabled = false;
        }

        if (Owner != null)
		{
			if (bKnockOutOfHands == false)
			{
                _startThrowVelocity = new Vector3(ThrowSpeed * Owner.Facing.FacingSign, ThrowSpeed_Y, 0);
                Player CastOnwerToPlayer = Owner as Player;
                if (CastOnwerToPlayer != null)
                {
                    // The equip effect can change the horizontal speed by reference before launch.
                    PlayerEquipEffectManager.Instance.PadlockBraEffect(CastOnwerToPlayer.ClassNameToPlayerCharacter, ref _startThrowVelocity.x);
                }
                _WhatToUseGravityScale = ThrowGravityScale;
                _WhatToUseGravityScale_Downward = ThrowGravityScale_Downward;
			}
            else
            {
                _startThrowVelocity = new Vector3(0.9f * -Owner.Facing.FacingSign, 6f, 0);
                _WhatToUseGravityScale = 1;
                _WhatToUseGravityScale_Downward = 1;
            }
		}

		if (bReverseDirection)
		{
			_startThrowVelocity *= -1;
		}

		// Clearing the owner here stores the thrower in _LastOwner for EXP credit on kills.
		Owner = null;
		// Unity's overloaded null check returns false for destroyed objects, so no coroutine
		// starts on them.
		if (this != null && this.gameObject != null)
		{
			StartCoroutine(_Throw());
		}
	}

	protected virtual IEnumerator _Throw()
	{
		if (!string.IsNullOrEmpty(_onThrowSound))
		{
			RCGAudio.instance.PlayOneShot(_onThrowSound);
		}
		Rigidbody.isKinematic = false;
        Rigidbody.velocity = _startThrowVelocity;
		// Freezing Z keeps the flight in the gameplay plane.
		Rigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;
		Attached = false;
		_thrown = true;
		// Each throw gets a new hit id so it counts as a separate attack.
		HitId = UniqueHitId.GetId();
		// For 0.1 seconds the object flies on its old layer with the attack collider off; only
		// then does it become an attack.
		yield return new WaitForSeconds(0.1f);
		this.gameObject.layer = LayerMask.NameToLayer("Attack");
		if (_attackCollider != null)
		{
			_attackCollider.enabled = true;
		}
	}

	/// <summary>
	/// Returns whether the object was dropped, so the caller knows if it left the holder.
	/// </summary>
	public virtual bool DropOnHit()
	{
		if (_dropOnHit)
		{
			Drop();
		}

		return _dropOnHit;
	}

	public virtual void Drop()
	{
		if (Owner != null)
        {
            // Places it 0.1 lower in Z than the owner before it falls.
            transform.SetZ(Owner.transform.position.z - 0.1f);
        }

		// Drop does not set _thrown, so these scales take effect only if a throw is still in
		// progress.
		_WhatToUseGravityScale = 1;
		_WhatToUseGravityScale_Downward = 1;
        StartCoroutine(_Drop());
    }

    /// <summary>
    /// The owner is kept; CheckResetPickup clears it once the object is slow.
    /// </summary>
    protected virtual IEnumerator _Drop()
	{
		Rigidbody.isKinematic = false;
		Rigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;
		Attached = false;
		yield return new WaitForSeconds(0.1f);
		this.gameObject.layer = LayerMask.NameToLayer("Default");
	}

	/// <summary>
	/// A bounce reaction happens only while thrown and not touching the owner's own object.
	/// </summary>
	protected virtual void OnCollisionEnter(Collision other)
	{
		bool ignoreCollision = false;
		if (Owner != null)
		{
			ignoreCollision = other.gameObject == Owner.gameObject;
		}

		bool doHitSomethingReaction = true;
		if (!_thrown)
		{
			doHitSomethingReaction = false;
		}

		if (ignoreCollision)
		{
			doHitSomethingReaction = false;
		}

		// Z-wall handling applies only to Weapon objects touching the Default layer whose first
		// contact normal points exactly along Z.
		if (this is Weapon && other.gameObject.layer == LayerMask.NameToLayer("Default"))
		{
			float dirHit = other.contacts[0].normal.z;
			if (Mathf.Abs(dirHit) == 1)
			{
				doHitSomethingReaction = false;
				Vector3 newZPos = transform.position;
				newZPos.z = other.contacts[0].point.z;

				// The first contact sets z to the contact point plus 0.75 of the collider depth
				// plus 0.1 along the normal; for example, contact z 2, depth 1, normal +1 gives
				// 2.85. Later contacts move z halfway back toward the first contact z.
				if (_ZCollisionCheck == false)
				{
					_LastZCollision = newZPos.z;
					newZPos.z += (Collider.bounds.size.z * 0.75f + 0.1f) * dirHit;
					_ZCollisionCheck = true;
				}
                else
                {
					newZPos.z = Mathf.Lerp(newZPos.z, _LastZCollision, 0.5f);
				}

				// The object is moved only when that moves it along the normal, never back into
				// the wall.
				if (dirHit == 1)
				{
					if (transform.position.z < newZPos.z)
					{
						transform.position = newZPos;
					}
				}
				else if (dirHit == -1)
				{
					if (transform.position.z > newZPos.z)
					{
						transform.position = newZPos;
					}
				}
			}
		}

		if (doHitSomethingReaction)
		{
			// Passes the first contact's horizontal and vertical normal components to the bounce.
			HitSomethingReaction(other.contacts[0].normal.x, other.contacts[0].normal.y);
		}
	}

	public bool CheckZPosition { get; set; }


	private Vector3 _vec3_VelocityOnHitSomethingReaction = Vector3.zero;
	private bool _HitSomethingReactionCalled = false;
	/// <summary>
	/// Reports the velocity just before the latest bounce and whether any bounce has happened yet.
	/// </summary>
	public bool TestSavedVelocityOnHitSomething(out Vector3 velocityOnHitSomething)
    {
		velocityOnHitSomething = _vec3_VelocityOnHitSomethingReaction;
		return _HitSomethingReactionCalled;
    }


	[BoxGroup("Change WallBounceScale")]
	[SerializeField]
	private bool _WhenHitWall_YGoesToZero = false;

	/// <summary>
	/// Ends the thrown state, so gravity returns to GravityScale. X velocity becomes the sign of
	/// the normal times ThrowSpeed times WallBounceScale; for example, 20 * 0.25 gives 5.
	/// Mathf.Sign(0) is 1, so a purely vertical normal sends it toward +X.
	/// </summary>
	protected void HitSomethingReaction(float inNewDirectionX, float upNormal = 0)
	{
		_thrown = false;

        Vector3 velocity = new Vector3(Mathf.Sign(inNewDirectionX) * ThrowSpeed * WallBounceScale, Rigidbody.velocity.y, Rigidbody.velocity.z);
        if (_WhenHitWall_YGoesToZero)
		{
			velocity.y = 0;
		}

		_vec3_VelocityOnHitSomethingReaction = Rigidbody.velocity;
		_HitSomethingReactionCalled = true;
		
		Rigidbody.velocity = velocity;

		bool lookLeft = false;
		if (inNewDirectionX < 0)
		{
			lookLeft = true;
		}
		else if (inNewDirectionX > 0)
		{
			lookLeft = false;
		}

		Weapon_OneHanded weaponOneHanded = this as Weapon_OneHanded;
		if (weaponOneHanded != null)
		{
			if (weaponOneHanded.ReverseWhenThrow)
			{
				lookLeft = !lookLeft;
			}

			Data_WeaponItem data = weaponOneHanded.GetWeaponData();

			if (data != null && !string.IsNullOrEmpty(data.Weapon_sfx_Bounce))
			{
                if (Time.timeSinceLevelLoad >= _PlayBounceAfterLevelLoadedTime)
                {
                    RCGAudio.instance.PlayOneShot(data.Weapon_sfx_Bounce, transform.position);
                }
			}
		}

		Weapon_TwoHandedOverhead weaponTwoHandedOverhead = this as Weapon_TwoHandedOverhead;
		if (weaponTwoHandedOverhead != null)
		{
			if (weaponTwoHandedOverhead.ReverseWhenThrow)
			{
				lookLeft = !lookLeft;
			}
		}

		// The sprite is turned only when the normal is more horizontal than vertical: yaw 0 when
		// looking left, 180 otherwise.
		if (Mathf.Abs(inNewDirectionX) > Mathf.Abs(upNormal))
		{
			if (lookLeft)
			{
				transform.rotation = Quaternion.Euler(0, 0, 0);
			}
			else
			{
				transform.rotation = Quaternion.Euler(0, 180, 0);
			}
		}
	}

	protected virtual void OnLevelLoaded(Scene scene, LoadSceneMode mode)
	{
		if (!Attached)
		{
			// An unattached object still living in DontDestroyOnLoad is destroyed on every scene
			// load.
			if (gameObject.scene.name == "DontDestroyOnLoad")
			{
				Destroy(gameObject);
			}
		}
	}

	public virtual void OnCombatEntityRemove()
	{
		Destroy(this.gameObject);
	}

    #region IAttacking
    public bool Unblockable { get; set; }

    public DamageInfo GetDamageInfo(Transform _victim)
    {
		return DamageInfo.Get(this);
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public void HitSomething(IDamageable victim, DamageInfo damageInfo)
    {
		WeaponCheckPasthough(victim);
		OnHitOthers();
	}

    public void KilledSomething(IDamageable victim, DamageInfo damageInfo)
    {
		WeaponCheckPasthough(victim);

		// EXP
		Player castLastOwnerToPlayer = _LastOwner as Player;
		EnemyEnitity castVictimToEnemyEnitity = victim as EnemyEnitity;
		if ( _LastOwner != null && castVictimToEnemyEnitity != null && castLastOwnerToPlayer != null)
		{
			castLastOwnerToPlayer.AddEXPFromDefeatedEnemey(castVictimToEnemyEnitity);
		}

		OnHitOthers();
	}

    public void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
    {
		WeaponCheckPasthough(victim);
		OnHitOthers();
	}

    public int HitId { get; set; }

    public GameObject HitVfx()
    {
        return null;
    }

    /// <summary>
    /// Uses start at float.MaxValue; each hit subtracts the amount returned by the multi-tool
    /// effect.
    /// </summary>
    protected float _WeaponUses = float.MaxValue;
    public float GetWeaponUsesLeft()
    {
        return _WeaponUses;
    }

	// True mean dead 
    public virtual bool OnHitOthers()
	{
        _WeaponUses -= PlayerEquipEffectManager.Instance.MultiToolEffect(this as Weapon);
        return false;
	}

	public virtual void BreakWeapon()
    {
    }

    protected virtual void WeaponCheckPasthough(IDamageable inDamagable)
    {
        CombatEntity castDamagableToCombatEntity = inDamagable as CombatEntity;
		if(castDamagableToCombatEntity != null)
        {
            // The value passed is this object's x minus the victim's x, which is positive when the
            // victim is to the left; for example, victim 3 and object 5 give 2.
            WeaponCheckPassthough(-(castDamagableToCombatEntity.transform.position.x - this.transform.position.x));
        }
    }

    /// <summary>
    /// The base version does nothing.
    /// </summary>
    public virtual void WeaponCheckPassthough(float directionOfVictim)
	{
	}
    #endregion
}
