/*
 * Base MonoBehaviour for every entity that can be hit and can attack. CallAwake builds the helper
 * objects (state machine, physics, stun, hit tracking, puppet grab link and more), and the rest of
 * the class and its subclasses reach them through properties. Each frame, Update advances hit
 * pause and victim reaction, FixedUpdate clears FrameVelocity and ticks climb, puppet and stun,
 * Move (when a subclass calls it) folds animation offsets and FrameVelocity into the Rigidbody,
 * and LateUpdate runs combo chaining, shadow placement and VFX cooldowns. A hit flows from
 * ValidateHit through its rejection and block checks into DamageEvent, where armor, multipliers
 * and equipment effects set the stamina loss; then DeathEvent or GetHit runs and the attacker is
 * told through HitSomething or KilledSomething. CurrentMove, HitId, PickupObject, Stamina and the
 * armor counters are the state these paths share, so CallAwake must run before any of them is
 * used.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

using VALLARIA;

using FMODUnity;
using DG.Tweening;

/// <summary>
/// CombatEntity is any entity that can get hit.
/// 
/// Common attributes for any combat entity player or 
/// enemy should be added here.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Animator))]
public abstract class CombatEntity : Entity ,IDamageable, IAttacking, IDebuggable
{
    public VALLARIA.InteractableEntityCollider _InteractableEntityCollider;
    #region Attations
    /// <summary>
    /// When true, ValidateHit skips the HP-based retaliation check it otherwise runs for enemies.
    /// Unity does not serialize it, so it starts false on every load.
    /// </summary>
    [BoxGroup("AntiRetaliation")]
    private bool _TurnOffHPRetaliation = false;
    #endregion
    /// <summary>
    /// Tolerance for float comparisons. SetFrameVelocity ignores moves smaller than this when
    /// updating max speeds. The non-enemy block test in ValidateHit treats a facing sign within it
    /// of the attack direction as equal.
    /// </summary>
    protected const float kFloatEpislon = 0.001f;
    bool mCannotGetHit;
    /// <summary>
    /// While true, CanGetHit returns false, so ValidateHit rejects every hit and
    /// AttemptKnockDownDomino skips this entity as a victim. StartInvincible sets it and the
    /// Invincible coroutine clears it when the blinking ends.
    /// </summary>
    public bool _CanNotGetHit
    {
        get
        {
            return mCannotGetHit;
        }
        set
        {
            mCannotGetHit = value;
        }
    }

    #region IDebuggable
    [BoxGroup("IDebuggable")]
    [SerializeField]
    private string _debugDataKey;

    [BoxGroup("IDebuggable")]
    [SerializeField]
    private string[] _debugHashKeys;
    
    [BoxGroup("IDebuggable")]
    [SerializeField]
    private string[] _debugProperties;

    public bool DebugIgnoreSpecialValue
    {
        set;
        get;
    }

    /// <summary>
    /// Reads a public instance property by reflection. With _nestedName given, it first reads that
    /// property on this entity, then reads _name on the returned object; without it, _name is read
    /// directly, e.g. GetPropertyValue("Stamina") returns the current stamina boxed as an int.
    /// Type.GetProperty returns null for fields and unknown names, so both names must be properties
    /// or the GetValue call throws.
    /// </summary>
    public object GetPropertyValue(string _name, string _nestedName = null)
    {
        if (!string.IsNullOrEmpty(_nestedName))
        {
            var _nestedProperty = GetType().GetProperty(_nestedName).GetValue(this, null);
            var result = _nestedProperty.GetType().GetProperty(_name).GetValue(_nestedProperty, null);
            return result;
        }
        else
        {
            var result = GetType().GetProperty(_name).GetValue(this, null);
            return result;
        }
    }
    
    /// <summary>
    /// Numeric values go through Convert.ToSingle and a cast to int, which truncates toward zero:
    /// 2.7f stores 2 and -1.5 stores -1. The target property therefore has to accept an int
    /// whenever the value is an int or float; any other value is passed through unchanged.
    /// </summary>
    public void SetPropertyValue(string _name, object _value)
    {
        if (_value is int || _value is float) //for weird excel bug
        {
            GetType().GetProperty(_name).SetValue(this, (int)Convert.ToSingle(_value), null);
        }
        else
        {
            GetType().GetProperty(_name).SetValue(this, _value, null);
        }
    }
    
    /// <summary>
    /// Applies a row of debug data only when the hashtable holds this entity's _debugDataKey. Entry
    /// i of _debugProperties receives the value stored under _debugHashKeys[i], so the two arrays
    /// are paired by index and the hash key array must be at least as long. A key absent from the
    /// table yields null from the Hashtable indexer, and null is then written.
    /// </summary>
    public void UpdatePropertyValues(Hashtable _data = null)
    {
        if(_data != null && _data.ContainsKey(_debugDataKey))
        {
            for(int i=0; i<_debugProperties.Length; i++)
            {
                SetPropertyValue(_debugProperties[i], _data[_debugHashKeys[i]]);
            }
        }

        // OnEntityDamaged fires after every call, including a null or non-matching table, so its
        // listeners run even when no property changed.
        if (OnEntityDamaged != null)
        {
            OnEntityDamaged.Invoke();
        }
    }

	public string DebugDataKey
	{
		get {
			return _debugDataKey;
		}
	}

	public string[] DebugHashKeys
	{
		get {
			return _debugHashKeys;
		}
	}

	public string[] DebugProperties
	{
		get {
			return _debugProperties;
		}
	}

	#endregion

    [BoxGroup("PlayerCharacters")]
    [SerializeField]
    private PlayerCharacters _PlayerCharacters;

	[BoxGroup("Stats")]
    public string ClassName;
    /// <summary>
    /// Serves both as the stamina CallAwake starts with and as the upper cap the Stamina setter
    /// enforces; StaminaPercent divides by it.
    /// </summary>
    [BoxGroup("Stats")]
    public int StartingStamina = 1000;
    /// <summary>
    /// DamageEvent multiplies an attacker's base damage by WeaponDamageMultiplier while that
    /// attacker carries a pickup and by DamageMultiplier otherwise; these are the attacker's
    /// values, not the victim's.
    /// </summary>
    [BoxGroup("Stats")]
    public float DamageMultiplier = 1.0f;
    [BoxGroup("Stats")]
    public float WeaponDamageMultiplier = 1.0f;
    [BoxGroup("Stats")]
    public float StatSpeedMultiplier = 1.0f;

    /// <summary>
    /// Float ratio of current to starting stamina, e.g. 250 of 1000 gives 0.25. The Stamina setter
    /// only caps from above, so damage past zero makes this negative. A StartingStamina of zero
    /// divides by zero and yields infinity or NaN.
    /// </summary>
    public float StaminaPercent
    {
        get
        {
            return (float)Stamina / (float)StartingStamina;
        }
    }

    [BoxGroup("EXP")]
    public int EXPToGive = 100;
    [BoxGroup("EXP")]
    public bool GiveEXPToAllPlayers;

    /// <summary>
    /// Matches ClassName against the names of enum values 0 to 3 only, keeping the last match; a
    /// ClassName matching none of them falls back to Misako. DamageEvent and StartInvincible use
    /// this to find which character's equipment effects apply.
    /// </summary>
    public PlayerCharacters ClassNameToPlayerCharacter
    {
        get
        {
            PlayerCharacters result = PlayerCharacters.Misako;
            for (int i = 0; i < 4; i++)
            {
                if(((PlayerCharacters)i).ToString() == ClassName)
                {
                    result = (PlayerCharacters)i;
                }
            }
            return result;
        }
    }


    public bool ForcePlayEndAnimation { get; set; }

    #region Move
    [BoxGroup("Movement")]
    public EntityPhysics EntityPhysics;
    [BoxGroup("Movement")]
    public ZNavLock ZNavLock;
    [BoxGroup("Movement")]
    public Climb Climb;
    #endregion

    #region Combat
    [BoxGroup("Combat")]
    public CharacterDescription CharacterDescription;
    [BoxGroup("Combat")]
    public bool AnimBreakoutEnabled = true;
    [BoxGroup("Combat")]
    public bool CanPauseOnHit = true;
    [BoxGroup("Combat")]
    public float ZDiffHitTolerance = 0.2f;
    [BoxGroup("Combat")]
    public bool CheckForNearbyOtherTeams;
    [BoxGroup("Combat")]
    public bool CanBeGroundhit = true;
    [BoxGroup("Combat")]
    public Stun Stun;
    [BoxGroup("Combat")]
    [SerializeField]
    private PickupObject _PickupObject_Hidden = null;
    [BoxGroup("Combat")]
    [SerializeField]
    protected ZAttackTrack ZAttackTrack;
    [BoxGroup("Combat")]
    [SerializeField]
    public bool CanBeMoveToTargetDistanceX = false;

    /// <summary>
    /// Assigning a Weapon also hands it to the last-hit flash helper when one is set. Assigning
    /// null resets the weapon animation layer through SetAnimationForWeapon with an empty action.
    /// Assigning a non-weapon pickup does neither. Catch, pickup, drop and throw in this class all
    /// write through this property, so these side effects follow each of them.
    /// </summary>
    public PickupObject PickupObject
    {
        set
        {
            _PickupObject_Hidden = value;
            if (_PickupObject_Hidden is Weapon && _SpriteFlashOnWeaponOnLastHit != null)
            {
                _SpriteFlashOnWeaponOnLastHit.SetWeapon(_PickupObject_Hidden as Weapon, this);
            }
            if (_PickupObject_Hidden == null)
            {
                SetAnimationForWeapon(string.Empty);
            }
        }
        get
        {
            return _PickupObject_Hidden;
        }
    }

    /// <summary>
    /// Most recent opponent linked to this entity. ValidateHit stores the attacker after a hit
    /// lands (null when the attacker was not a CombatEntity), and AttemptGrab stores the grabbed
    /// victim. AttemptKnockDownDomino requires it to be set and on a different team from the domino
    /// victim.
    /// </summary>
    protected CombatEntity LastHitBy_NonKnockdown;

    /// <summary>
    /// Inspector toggle used as a one-shot button: the getter always reports false, setting true
    /// forces a stun through Stun.ForceStun, and setting false does nothing.
    /// </summary>
    public bool DEBUG_ForceStun
    {
        get
        {
            return false;
        }
        set
        {
            if (value)
            {
                Stun.ForceStun(true);
            }
        }
    }

    #endregion

    private bool mGoToNextComboToggle;
    /// <summary>
    /// Reading this consumes the flag. The first read after it is set returns true and clears it,
    /// and every later read returns false until something sets it again. Any extra read, even for
    /// logging, swallows the request.
    /// </summary>
    public bool GoToNextComboToggle
    {
        get
        {
            if (mGoToNextComboToggle)
            {
                mGoToNextComboToggle = false;
                return true;
            }
            return false;
        }
        set
        {
            mGoToNextComboToggle = value;
        }
    }

    
    /// <summary>
    /// Every assignment shifts the old move into PreviousMove. When the same move is assigned
    /// again, both end up equal.
    /// </summary>
    public MoveDescription CurrentMove
    {
        get
        {
            return _CurrentMove;
        }
        set
        {
            _PreviousMove = _CurrentMove;
            _CurrentMove = value;
        }
    }

    public MoveDescription PreviousMove
    {
        get
        {
            return _PreviousMove;
        }
        // Writes through this private setter are discarded; PreviousMove changes only through the
        // CurrentMove setter.
        private set { }
    }

    public VictimReaction VictimReaction { get; protected set; }
    public LastHitPosition LastHitPosition { get; protected set; }
    public CombatInput CombatInput { protected set; get; }
    public AnimMover AnimMover { set; get; }
    public PauseOnHit PauseOnHit { protected set; get; }
    public HitTrack HitTrack { get; protected set; }

    /// <summary>
    /// Capped at StartingStamina on every write but never floored, so damage can drive it below
    /// zero, which CanDie treats as dead. Example: with StartingStamina 1000, writing 1200 stores
    /// 1000 and writing -30 stores -30.
    /// </summary>
    virtual public int Stamina
    {
        get
        {
            return _Stamina_Hidden;
        }
        set
        {
            _Stamina_Hidden = value;
            _Stamina_Hidden = Mathf.Min(_Stamina_Hidden, StartingStamina);
        }
    }
    protected int _Stamina_Hidden;

    /// <summary>
    /// Per-attack damage overrides, addressed by a 1-based attack number through
    /// GetOverrideAttackValue. The zeros the array starts with act as no override, because both
    /// callers only use values above zero.
    /// </summary>
    protected int[] _AttackDamageOverride = new int[6];

    /// <summary>
    /// Maps a 1-based attack number to the array: 1 reads slot 0 and 6 reads slot 5. Zero,
    /// negatives and anything past the array length return -1, which callers read as no override.
    /// </summary>
    public int GetOverrideAttackValue(int nAttackNumber)
    {
        if (nAttackNumber <= 0)
        {
            return -1;
        }

        nAttackNumber--;

        if(nAttackNumber >= _AttackDamageOverride.Length)
        {
            return -1;
        }
        
        return _AttackDamageOverride[nAttackNumber];
    }

    #region Properties
    public Fsm Fsm { get; protected set; }
    public NavigationBreakout NavigationBreakout { get; protected set; }
    public SideCollision SideCollision { get; protected set; }
    public GroundReactionTracker GroundReactionTracker { protected set; get; }

    /// This is for controling certian attack type in the air attacks, as to make them not applay to some instance in air juggling
    public bool CanAirAttack { set; get; }
    
    public UnityEngine.Collider Ground
    {
        get
        {
            return mGround;
        }
        set
        {
            mGround = value;
        }
    }

    UnityEngine.Collider mGround;
    public Vector3 GroundPoint
    {
        get
        {
            return mGroundPoint;
        }
        set
        {
            mGroundPoint = value;
        }
    }
    private Vector3 mGroundPoint = Vector3.zero;
    public bool IsGrounded
    {
        get {
            return mIsGrounded;
        }
        set {
            mIsGrounded = value;
        }
    }
    bool mIsGrounded;

    /// <summary>
    /// if this is not null then check to see if on water and do something special
    /// </summary>
    public bool GroundIsWater
    {
        // True only when the current ground collider has a physics material whose name contains
        // "Water". A null Ground or a missing material gives false. The jump, land and dash VFX
        // spawners pick their water variants from this.
        get
        {
            return Ground && 
            Ground.material && 
            (Ground.material.name.Contains("Water")); //a bit hacky
        }
    }

    public bool IsBlocking { set; get; }
    public bool IsLying { protected set; get; }

    public bool CanCauseKnockdownDomino { set; get; }

    public bool IsDodging { set; get; }
    public bool IsGettingHit { set; get; }

    public bool InKnockdown { set; get; }
    /// <summary>
    /// Sets IsLying and then always notifies mAction_IsLyingChange listeners through
    /// Fire_IsLyingChanged, even when the value did not change. The EnemyEnitity calls around the
    /// assignment only write debug text.
    /// </summary>
    public void SetIsLying(bool bIsLying)
    {
        if(this is EnemyEnitity)
        {
            (this as EnemyEnitity).SetDebugText(10, true);
        }
        IsLying = bIsLying;

        if(this is EnemyEnitity)
        {
            (this as EnemyEnitity).SetDebugText(11, true);
        }

        Fire_IsLyingChanged();
    }

    /// <summary>
    /// False here; subclasses that allow grabbing override it.
    /// </summary>
    public virtual bool CanGrab { get { return false; } }
    public bool IsGroggy { set; get; }
    public bool IsDead { set; get; }
    public bool IsPickup_Heavy { set; get; }

    public bool WithinInteractableDistance { set; get; }

    /// <summary>
    /// Cached from the Team component in CallAwake. ValidateHit rejects a hit when either side
    /// lacks a Team or both share a TeamType.
    /// </summary>
    public Team Team { protected set; get; }

    /// <summary>
    /// Tracks the grab link between a master entity and a slave entity. CallAwake creates it and
    /// FixedUpdate updates it each physics step. Several checks here refuse hits, grabs and
    /// dominoes while IsMaster, IsSlave or InPuppet is set.
    /// </summary>
    public Puppet Puppet { protected set; get; }

    /// <summary>
    /// Filled by CallAwake from this GameObject. TempShadow fetches Collider again if it is still
    /// null.
    /// </summary>
    [HideInInspector]
    public Rigidbody Rigidbody;
    [HideInInspector]
    public Animator Animator;
    [HideInInspector]
    public Collider Collider;
    [HideInInspector]
    public RalleLio.CollisionShape CollisionShape;

    /// <summary>
    /// DeathEvent invokes OnDeathEvent. OnEntityDamaged is invoked after DamageEvent applies
    /// stamina loss and after UpdatePropertyValues. Both are plain delegates, so assigning with =
    /// replaces any other listeners.
    /// </summary>
    public System.Action OnDeathEvent;
    public System.Action OnEntityDamaged;

    [HideInInspector]
    public bool IsTargetLeft;
    [HideInInspector]
    public bool IsTargetRight;

    /// <summary>
    /// Optional. When present, PlayAnimation asks it to pick the controller for the animation name
    /// before the layer lookup runs.
    /// </summary>
    protected VALLARIA.AnimatorControllerSwap mAnimatorSwap;
    #endregion

    #region CharacterReference
    //Doesn't work now for updating all the refrernce there
    [UnityEngine.HideInInspector]
    private List<CombatEntity> mList_TargetBy = new List<CombatEntity>();


    /// <summary>
    /// Every list accessor goes through here, and it strips null entries first. Unity objects
    /// compare equal to null once destroyed, so entries for destroyed entities are removed too,
    /// with a warning. The live list is returned, so callers that modify it change this entity's
    /// record.
    /// </summary>
    public List<CombatEntity> GetListOfTargetBy()
    {
        if(mList_TargetBy.Contains(null))
        {
            Debug.LogWarning("There is a null refrence in the CombatEntity List please solve. going to force remvoe it right now");
            mList_TargetBy.RemoveAll(item => item == null);
        }

        return mList_TargetBy;
    }
    public int GetSizeOfTargetBy()
    {
        return GetListOfTargetBy().Count;
    }
    /// <summary>
    /// Rejects duplicates with a warning and returns false; otherwise appends and returns true, so
    /// each entity appears at most once.
    /// </summary>
    public bool AddTargetBy(CombatEntity inCombatEntity)
    {
        if(GetListOfTargetBy().Contains(inCombatEntity))
        {
            Debug.LogWarningFormat("AddTargetBy: This already have a target by\n{0} in {1}", inCombatEntity.name, this.name);
            return false;
        }

        GetListOfTargetBy().Add(inCombatEntity);
        return true;
    }
    /// <summary>
    /// Returns true after removing the entity, or false with a warning when it was not in the list.
    /// </summary>
    public bool RemoveTargetBy(CombatEntity inCombatEntity)
    {
        if (GetListOfTargetBy().Contains(inCombatEntity))
        {
            GetListOfTargetBy().Remove(inCombatEntity);
            return true;
        }

        Debug.LogWarningFormat("RemoveTargetBy: Doesn't have this Combat Entity\n{0} in {1}", inCombatEntity.name, this.name);
        return false;
    }
    /// <summary>
    /// Indexes into the list after pruning. A negative index, or one at or past the count (e.g.
    /// index 3 on a list of 3), returns null with an error log.
    /// </summary>
    public CombatEntity GetTargetByIndex(int inIndex)
    {
        if (inIndex < 0)
        {
            UnityEngine.Debug.LogErrorFormat("GetTargetByIndex cannot use indext below 0\ninIndex = {0}", inIndex);
            return null;
        }
        if (inIndex >= GetListOfTargetBy().Count)
        {
            UnityEngine.Debug.LogErrorFormat("GetTargetByIndex Invalid index 0\ninIndex = {0}   |||   mList_TargetBy.Count = {1}", inIndex, mList_TargetBy.Count);
            return null;
        }

        return mList_TargetBy[inIndex];
    }
    public int GetIndexOfTargetBy(CombatEntity inCombatEntity)
    {
        int nIndex = GetListOfTargetBy().IndexOf(inCombatEntity);
        if(nIndex < 0)
        {
            //this is ok
        }

        return nIndex;
    }
    public bool ContainsTargetBy(CombatEntity inCombatEntity)
    {
        return GetListOfTargetBy().Contains(inCombatEntity);
    }
    #endregion

    #region Debug
    [BoxGroup("Debug")]
    [SerializeField]
    protected bool mDebug_TurnOnTextAtStart = false;
    private bool mDebug_TextValue = false;
    public bool mDebug_TurnOnText
    {
        get
        {
            return mDebug_TextValue;
        }
        set
        {
            mDebug_TextValue = value;
        }
    }
    [BoxGroup("Debug")]
    [SerializeField]
    protected Transform mDebug_TransformSprite;
    [BoxGroup("Debug")]
    [SerializeField]
    protected GameObject mDebug_PrefabTMP;
    protected TMPro.TextMeshPro mDebug_TMP;
    protected GameObject mDebug_Owned;

    /// <summary>
    /// Runs every Update. The label is wanted when the per-entity flag or the global ShowAllDebug
    /// switch is on; then the TextMeshPro prefab is spawned once under mDebug_TransformSprite.
    /// Otherwise any spawned instance is destroyed. Nothing happens without a prefab, and
    /// GameplayTweaks.instance must exist because it is read every frame.
    /// </summary>
    protected void InitDebugText()
    {
        if (mDebug_PrefabTMP == null)
        {
            return;
        }

        bool bValue = false;
        if (mDebug_TextValue)
        {
            bValue = true;
        }
        else if (!mDebug_TextValue)
        {
            bValue = false;
        }

        if(GameplayTweaks.instance.ShowAllDebug)
        {
            bValue = true;
        }

        if (bValue)
        {
            // Unity's bool conversion treats a destroyed object as false. After the Destroy below,
            // the next frame that wants the label therefore spawns a new one, even though
            // mDebug_Owned still holds the old reference.
            if (mDebug_Owned == false)
            {
                GameObject tmpObject = GameObject.Instantiate(mDebug_PrefabTMP) as GameObject;
                mDebug_TMP = tmpObject.GetComponent<TMPro.TextMeshPro>();
                tmpObject.transform.SetParent(mDebug_TransformSprite, false);
                mDebug_Owned = tmpObject;
                SetDebugText(string.Empty);
            }
        }
        else
        {
            if (mDebug_Owned != null)
            {
                GameObject.Destroy(mDebug_Owned);
            }
        }
    }

    /// <summary>
    /// Does nothing until InitDebugText has spawned the label. Update writes an empty string every
    /// frame, so text must be written again each frame to stay visible.
    /// </summary>
    public virtual void SetDebugText(string szText)
    {
        if (mDebug_TMP != null)
        {
            mDebug_TMP.SetText(szText);
        }
    }
    #endregion

    public GroundCheck GetGroundCheck()
    {
        return GroundCheck;
    }

    #region Block
    /// <summary>
    /// Starts the block timer at zero. From then on Update adds Time.deltaTime each frame, so after
    /// half a second of frames GetTimeSinceLastBlock returns about 0.5.
    /// </summary>
    public void ResetTimeSinceBlockStarted()
    {
        _timeSinceBlockStarted = 0.0f;
    }

    protected float GetTimeSinceLastBlock()
    {
        return _timeSinceBlockStarted;
    }

    /// <summary>
    /// Starts at -9999, below the -1 threshold Update checks, so the timer stays frozen until
    /// ResetTimeSinceBlockStarted is first called.
    /// </summary>
    private float _timeSinceBlockStarted = -9999f;

    #endregion Block

    #region NAV
    public float _WallJumpPercent { set; get; }
    #endregion

    #region MonoBehaviour
    /// <summary>
    /// Delegates to CallAwake, whose guard lets other code force this initialization earlier
    /// without it running twice.
    /// </summary>
    protected override void Awake()
    {
        CallAwake();
    }

    bool bAwake = false;
    /// <summary>
    /// Runs once, guarded by bAwake. base.Awake and FindCharacterSprite run first, the state
    /// machine and cached components next, and then the helper objects are created with this entity
    /// so they can reach those components. EntityPhysics, ZAttackTrack, Stun and Climb are
    /// serialized references called here directly, so they must be assigned in the inspector.
    /// </summary>
    public void CallAwake()
    {
        if (!bAwake)
        {
            base.Awake();
            FindCharacterSprite();

            CoroutineArmorRegen = null;
            Coroutine_ArmorFlash = null;

            _WeaponEnemybodyController = GetComponentInChildren<Weapon_EnemyBody_Controller>(true);
            _WallHit_VFX = GetComponentInChildren<WallHit_VFX>(true);
            if(_WallHit_VFX != null)
            {
                _WallHit_VFX.Init(this);
            }

            Fsm = global::Fsm.Init(this);
            Rigidbody = GetComponent<Rigidbody>();
            Animator = GetComponent<Animator>();
            Collider = GetComponent<Collider>();
            CollisionShape = GetComponent<RalleLio.CollisionShape>();
            Team = GetComponent<Team>();
            AnimMover = new AnimMover(AnimMoverTag);
            PauseOnHit = new PauseOnHit(this);
            MoveOnHit = new CombatMoveOnHit(this);
            EntityPhysics.SetCombatEntity(this);
            ZAttackTrack.Init(this);
            Stun.SetCombatEntity(this);
            HitTrack = new HitTrack(this);
            BufferedMove = new BufferedMove(this);
            GroundCheck = new GroundCheck(this);
            CounterWallSlide = new CounterWallSlide(this);
            // Replaces whatever ZNavLock the inspector serialized with a new instance, so values
            // set on the serialized field do not survive Awake.
            ZNavLock = new ZNavLock(this);
            Climb.SetCombatEntity(this);
            Puppet = new Puppet();
            NavigationBreakout = new NavigationBreakout(this);
            SideCollision = new SideCollision(this);
            GroundReactionTracker = new GroundReactionTracker(this); 

            LastHitPosition = new LastHitPosition();
            VictimReaction = new VictimReaction(this);
            AnimBreakoutEnabled = true;
            // Goes through the Stamina setter, so the cap applies; every entity starts at full
            // stamina.
            Stamina = StartingStamina;

            // Animation armor starts empty and overall armor starts at ArmorPoint_Max. With the
            // default ArmorPoint_Max of -1, overall armor is -1, which the greater-than-zero test
            // in DamageEvent_HitArmor treats as no armor.
            ArmorHitPoint_DuringAnimation = 0;
            ArmorHitPoint_Overall = ArmorPoint_Max;
            mAnimatorSwap = GetComponent<AnimatorControllerSwap>();

            // The prefab field is static, so only the first entity loads it from Resources and
            // every entity shares it.
            if (_damageTextPrefab == null)
            {
                _damageTextPrefab = Resources.Load<GameObject>("Prefab/DamageText");
            }

            bAwake = true;

            if(_SpriteWeapon != null)
            {
                // Kept so SetAnimationForWeapon can restore it after an enemy-body weapon has
                // swapped in that enemy's material.
                _defaultWeaponSpriteMaterial = _SpriteWeapon.material;
            }

            // Seeds the pit respawn point with the spawn position, so FallIntoPit has a target
            // from the start.
            _FallIntoPit_LastKnownOnGroundLocation = transform.position;


            // Stops the shadow sprite from sorting above the character sprite.
            if(CharacterSprite != null && ShadowObject != null)
            {
                RalleLio.SpriteComponent spriteCompnentShadow = ShadowObject.GetComponent<RalleLio.SpriteComponent>();
                if(spriteCompnentShadow != null)
                {
                    spriteCompnentShadow._DoNotSortAboveThis = CharacterSprite;
                }
            }
        
        }
    }

    [BoxGroup("Shadow")]
    [SerializeField]
    private bool _SetShadows = false;

    /// <summary>
    /// Every entity that is not an NPCEntity gets its shadow set up; NPCs only when _SetShadows is
    /// ticked in the inspector.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        if (!(this is NPCEntity))
        {
            _SetShadows = true;
        }

        if(_SetShadows)
        {
            Start_SetShadow();
        }

        Variations.Init();
    }

    /// <summary>
    /// Widens the shadow's mesh extrusion and collider to fixed minimums and never shrinks them.
    /// Example: an extrudeMin of -0.05 becomes -0.14 while -0.2 is kept; a collider 1.5 wide
    /// becomes 2.02 wide while one 3 wide is kept. Clearing sortWithObj stops the shadow sprite
    /// from sorting with another object.
    /// </summary>
    void Start_SetShadow()
    {
        if (ShadowObject != null)
        {
            RalleLio.SpriteComponent shadowSprite = ShadowObject.GetComponent<RalleLio.SpriteComponent>();
            if (shadowSprite != null)
            {
                shadowSprite.sortWithObj = null;

                RalleLio.Mesh shadowMesh = shadowSprite.GetComponentInChildren<RalleLio.Mesh>();
                if (shadowMesh != null)
                {
                    if (shadowMesh.extrudeMin > -0.14f)
                    {
                        shadowMesh.extrudeMin = -0.14f;
                    }
                    if (shadowMesh.extrudeMax < 0.1f)
                    {
                        shadowMesh.extrudeMax = 0.1f;
                    }
                }

                BoxCollider2D shadowCollider = shadowSprite.GetComponentInChildren<BoxCollider2D>();
                if (shadowCollider)
                {
                    Vector2 shadowSize = shadowCollider.size;
                    if (shadowCollider.size.x <= 2.02f)
                    {
                        shadowSize.x = 2.02f;
                    }
                    if (shadowCollider.size.y <= 0.05f)
                    {
                        shadowSize.y = 0.05f;
                    }
                    shadowCollider.size = shadowSize;
                }
            }
        }
    }

    protected virtual void OnDestroy()
    {
        if (Coroutine_ArmorFlash != null)
            StopCoroutine(Coroutine_ArmorFlash);
    }

    /// <summary>
    /// Order each frame: hit pause updates first, the debug label is recreated or destroyed and
    /// then blanked, the block timer advances only once started, VictimReaction ticks with scaled
    /// time, and Climb records its last climb.
    /// </summary>
    protected override void Update()
    {
        PauseOnHit.Update();
       
        InitDebugText();
        SetDebugText(string.Empty);

        if (_timeSinceBlockStarted > -1f)
        {
            _timeSinceBlockStarted += Time.deltaTime;
        }

        VictimReaction.OnUpdate(Time.deltaTime);

        Climb.OnUpdate_TrackLastClimb();
    }

    /// <summary>
    /// Registers with the manager, creating the manager if needed, so manager queries such as
    /// GetEnemyTarget and the boss scan in CanGetHit can find this entity. It then starts the
    /// time-freeze watcher.
    /// </summary>
    protected virtual void OnEnable()
    {
        CombatEnitityMainManager.GetInstance(true).AddReference(this);

        OnEnable_FreezeTimeScale();
    }

    protected virtual void OnDisable()
    {
        // Passes false so the manager is not created during teardown; the entity is only
        // unregistered if a manager still exists.
        CombatEnitityMainManager manager = CombatEnitityMainManager.GetInstance(false);
        if (manager != null)
        {
            manager.RemoveReference(this, false);
        }

        // Clearing the invincibility handle lets StartInvincible start a fresh coroutine after the
        // entity is enabled again, since it only starts one when the handle is null.
        CoroutineArmorRegen = null;
        _Co_Invincible = null;

        OnDisable_FreezeTimeScale();
    }

    /// <summary>
    /// Minimum seconds between spawns of each VFX kind. The timers below are counted down in
    /// LateUpdate through Update_LastStandingLocation and never go below zero.
    /// </summary>
    [BoxGroup("Vfx")]
    public float LandVFXCooldown = 0.25f;
    [BoxGroup("Vfx")]
    public float JumpVFXCooldown = 0.25f;
    [BoxGroup("Vfx")]
    public float DashVFXCooldown = 0.1f;

    [BoxGroup("Vfx")]
    public GameObject LandVfx;
    [BoxGroup("Vfx")]
    public GameObject LandWaterVfx;
    [BoxGroup("Vfx")]
    public GameObject JumpVfx;
    [BoxGroup("Vfx")]
    public GameObject JumpWaterVfx;
    [BoxGroup("Vfx")]
    public GameObject DashVfx;
    [BoxGroup("Vfx")]
    public GameObject DashWaterVfx;
    [BoxGroup("Vfx")]
    public GameObject DeathVfx;

    float _landTimer = 0f;
    float _jumpTimer = 0f;
    float _dashTimer = 0f;

    /// <summary>
    /// Plays at most one jump effect per cooldown. Once the timer reaches zero it picks the water
    /// or normal prefab from GroundIsWater and restarts the timer, even when that prefab is null.
    /// Example: with a 0.25 s cooldown, calls 0.1 s apart produce only one effect until 0.25 s have
    /// passed.
    /// </summary>
    public void SpawnJumpVFX()
    {
        if (_jumpTimer <= 0f)
        {
            GameObject go = GroundIsWater ? JumpWaterVfx : JumpVfx;
            if (go != null)
            {
                var flags = quaveLia.VfxManager.Flags.None | quaveLia.VfxManager.Flags.InheritParentRotation;
                quaveLia.VfxManager.Get.Play(go, transform, flags, Vector3.zero, true, Animator);
            }

            _jumpTimer = JumpVFXCooldown;
        }
    }

    /// <summary>
    /// Same cooldown pattern as SpawnJumpVFX, with its own timer, using the land prefabs.
    /// </summary>
    public void SpawnLandVFX()
    {
        if (_landTimer <= 0f)
        {
            GameObject go = GroundIsWater ? LandWaterVfx : LandVfx;
            if (go != null)
            {
                var flags = quaveLia.VfxManager.Flags.None | quaveLia.VfxManager.Flags.InheritParentRotation;
                quaveLia.VfxManager.Get.Play(go, transform, flags, Vector3.zero, true, Animator);
            }

            _landTimer = LandVFXCooldown;
        }
    }

    /// <summary>
    /// Same cooldown pattern for dashes; its default cooldown of 0.1 s is shorter than the jump and
    /// land defaults.
    /// </summary>
    public void SpawnDashVFX()
    {
        if (_dashTimer <= 0f)
        {
            GameObject go = GroundIsWater ? DashWaterVfx : DashVfx;
            if (go != null)
            {
                var flags = quaveLia.VfxManager.Flags.None | quaveLia.VfxManager.Flags.InheritParentRotation;
                quaveLia.VfxManager.Get.Play(go, transform, flags, Vector3.zero, true, Animator);
            }

            _dashTimer = DashVFXCooldown;
        }
    }

    /// <summary>
    /// Runs from LateUpdate, and only while AnimBreakoutEnabled is set and the current animation is
    /// a move in CharacterDescription. It asks that move which combo follows. The attack starts at
    /// once when not paused, or once the hit pause has lasted its minimum, which also ends the
    /// pause. During the rest of the pause the combo's target move is buffered for DoAttack to pick
    /// up later.
    /// </summary>
    private void DoCombo()
    {
        if (!AnimBreakoutEnabled || CurrentAnimName == null || CharacterDescription == null || !CharacterDescription.Moves.ContainsKey(CurrentAnimName)) return;

        ComboMove comboMove = CharacterDescription.Moves[CurrentAnimName].NextMove(this);
        // Bails out when there is neither a combo to follow nor a buffered move. With a buffered
        // move present, the code continues even if comboMove is null.
        if (comboMove == null && BufferedMove != null && BufferedMove.GetBufferedMove() == null) return;

        if (!PauseOnHit.IsPaused)
        {
            DoAttack(comboMove);
        }
        else if (PauseOnHit.HasPausedForMinimumTime())
        {
            DoAttack(comboMove);
            PauseOnHit.UnPause();
        }
        else if (!BufferedMove.HasBufferedMove())
        {
            // Only the first combo requested during a pause is kept, because a buffered move
            // blocks further buffering until it is cleared.
            BufferedMove.SetBufferedMove(comboMove.ToMove);
        }
    }

    /// <summary>
    /// A buffered move wins over the combo offered. Enemies whose move has FaceTarget turn toward
    /// their target before the state change. The buffer is cleared before ChangeToAttackState, so
    /// the new state starts with no pending move.
    /// </summary>
    public virtual void DoAttack(ComboMove potentialComboMove)
    {
        CurrentMove = BufferedMove.HasBufferedMove() ? BufferedMove.GetBufferedMove() : potentialComboMove.ToMove;

        if (CurrentMove.FaceTarget && this is EnemyEnitity)
            ((EnemyEnitity)this).SetFacingFromTarget();
        BufferedMove.ClearBufferedMove();

        ChangeToAttackState();
    }

    /// <summary>
    /// Subclasses supply the attack state change and the handlers for each reaction.
    /// </summary>
    protected abstract void ChangeToAttackState();

    public abstract void ReactGetHit();
    public abstract void ReactKnockdown();
    public abstract void ReactBlownback();
    public abstract void ReactGroundhit();
    public abstract void ReactHeldhit();

    /// <summary>
    /// Dictionary lookup by move name. An unknown name throws KeyNotFoundException, and a missing
    /// CharacterDescription throws NullReferenceException.
    /// </summary>
    public MoveDescription GetMoveDescription(string descriptionName)
    {
        return CharacterDescription.Moves[descriptionName];
    }

    /// <summary>
    /// FrameVelocity is zeroed at the start of each physics step, so SetFrameVelocity calls made
    /// during the step accumulate from zero. Climb, Puppet and Stun then update with the fixed
    /// delta time.
    /// </summary>
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        FrameVelocity = Vector2.zero;
        Climb.Update();
        Puppet.Update();
        Stun.Update(Time.fixedDeltaTime);
    }

    /// <summary>
    /// Builds this physics step's velocity. Animation offsets and per-step contributions are added
    /// to EntityPhysics, and hit pause then overrides part of the result. The velocity then passes
    /// through ground check, physics integration and wall-slide correction before reaching the
    /// Rigidbody.
    /// </summary>
    protected void Move()
    {
        EntityPhysics.ApplyDrag = true;
        
        if (AnimMover.IsActiveX)
        {
            // Turns the animation's horizontal offset since the last step into velocity, mirrored
            // by facing and scaled down by 2.5. Example: offset 0.05, facing -1 and a fixed step
            // of 0.02 give 0.05 × -1 / 0.02 / 2.5 = -1.0 added to FrameVelocity.x, and MaxSpeedX
            // is then raised to at least 1.0.
            FrameVelocity.x += AnimMover.GetOffset().x * Facing.FacingSign / Time.fixedDeltaTime / 2.5f;
            if(EntityPhysics.MaxSpeedX < Mathf.Abs(FrameVelocity.x))
            {
                EntityPhysics.MaxSpeedX = Mathf.Abs(FrameVelocity.x);
            }
        }
        // Vertical animation motion replaces physics. Gravity is switched off, the offset per step
        // becomes FrameVelocity.y, and the physics Y velocity is zeroed so only the animation
        // moves the entity up or down.
        if (AnimMover.IsActiveY)
        {
            EntityPhysics.ApplyGravity = false;
            FrameVelocity.y += AnimMover.GetOffset().y / Time.fixedDeltaTime;
            EntityPhysics.SetVelocityY(0.0f);
        }

        // Subclass hook, empty here. It runs after animation motion and before the Z attack track
        // is added.
        CustomFixedMove();

        // Adds Z velocity from ZAttackTrack. MaxSpeedZ is then raised to cover the combined Z
        // frame velocity, as with X.
        FrameVelocity.z += ZAttackTrack.GetVelocity();
        
        if(EntityPhysics.MaxSpeedZ  < Mathf.Abs(FrameVelocity.z))
        {
            EntityPhysics.MaxSpeedZ = Mathf.Abs(FrameVelocity.z);
        }

        // FrameVelocity is added on top of the existing EntityPhysics velocity rather than
        // replacing it.
        EntityPhysics.Velocity += FrameVelocity;
        
        // During hit pause gravity is off. On the ground, X and Z velocity survive with Y zeroed.
        // In the air, everything except this step's Z frame velocity is dropped, so the entity
        // hangs in place.
        if (PauseOnHit.IsPaused)
        {
            EntityPhysics.ApplyGravity = false;
            EntityPhysics.Velocity = IsGrounded ? new Vector3(EntityPhysics.Velocity.x, 0.0f, EntityPhysics.Velocity.z) : new Vector3(0.0f, 0.0f, FrameVelocity.z);
        }

        // Ground state is refreshed before UpdatePhysics2 integrates the step. CounterWallSlide
        // then adjusts the result, and the adjusted velocity is written to the Rigidbody.
        GroundCheck.Check();

        var velocity = EntityPhysics.UpdatePhysics2(Time.fixedDeltaTime);
        velocity = CounterWallSlide.AdjustVelocity2(velocity);

        Rigidbody.velocity = velocity;

        // Stores the animation tag position so the next step's GetOffset measures only movement
        // from here on.
        AnimMover.UpdateOldPosition();
    }

    protected virtual void CustomFixedMove()
    {

    }

    /// <summary>
    /// Runs combo chaining, shadow placement, then VFX cooldowns. The left-ground flag is reset
    /// once per frame, and CounterWallSlide's stored touches are cleared each frame while counter
    /// wall slide is enabled.
    /// </summary>
    protected override void LateUpdate()
    {
        base.LateUpdate();

        DoCombo();
        TempShadow();
        Update_LastStandingLocation();

        GroundCheck.ResetLeftGround();

        if (_doCounterWallSlide)
        {
            CounterWallSlide.ClearStoredTouches();
        }
    }

    public Vector3 GetFrameVelocity()
    {
        return FrameVelocity;
    }

    /// <summary>
    /// Adds to the step's frame velocity rather than setting it. Each X or Z move above
    /// kFloatEpislon overwrites the matching max speed with that move's magnitude: after moveX 3
    /// then moveX 1 in one step, FrameVelocity.x is 4 while MaxSpeedX is 1. Y never changes a max
    /// speed.
    /// </summary>
    public void SetFrameVelocity(float moveX, float moveY, float moveZ)
    {
        FrameVelocity.x += moveX;
        FrameVelocity.y += moveY;
        FrameVelocity.z += moveZ;

        if (System.Math.Abs(moveX) > kFloatEpislon)
        {
            EntityPhysics.MaxSpeedX = Mathf.Abs(moveX);
        }
        if (Mathf.Abs(moveZ) > kFloatEpislon)
        {
            EntityPhysics.MaxSpeedZ = Mathf.Abs(moveZ);
        }
    }

    public void ResetFrameVelocity()
    {
        FrameVelocity = Vector3.zero;
    }

    /// <summary>
    /// Forwards to the state machine; the default priority of -1 is passed through as is.
    /// </summary>
    public IState ChangeState<T>(int priority = -1) where T : IState, new()
    {
        return Fsm.ChangeState<T>(priority);
    }

    #endregion

    /// <summary>
    /// Single entry point for playing a character animation. Besides the Animator call, it binds
    /// CurrentMove to the animation, resets per-move hit tracking and clears any buffered move. It
    /// also draws a new HitId, which lets victims already hit by the previous move be hit again.
    /// </summary>
    public void PlayAnimation(string animName, float time = 0.0f)
    {

        // The controller swap must happen before the layer lookup below, because HasState and
        // GetLayerIndex query whichever controller is active.
        if (mAnimatorSwap != null)
        {
            mAnimatorSwap.SetAnimatorControllerBaseOnAnimationName(animName, ClassName);
        }

        CurrentAnimName = animName;

        if (AnimMover != null)
        {
            AnimMover.StartAnimation();
        } 

        // Only one animation layer carries weight at a time. The previous layer drops to zero
        // before the new one is chosen and set to one.
        Animator.SetLayerWeight(CurrentAnimLayer, 0.0f);
        // Layer 0 is used when it has a state with this name; otherwise the layer named after
        // ClassName is used. GetLayerIndex returns -1 when no such layer exists.
        CurrentAnimLayer = Animator.HasState(0, Animator.StringToHash(animName)) ? 0 : Animator.GetLayerIndex(ClassName);	
        Animator.SetLayerWeight(CurrentAnimLayer, 1.0f);
        // time is the normalized start time, so 0.5 starts halfway through the clip.
        Animator.Play(animName, CurrentAnimLayer, time);

        // Per-move hit state is reset here, so HasHitDuringCurrentMove and HitTrack.HitVictim
        // describe only the animation just started.
        AssignCurrentMoveToAnimation(CurrentAnimName);
        HitTrack.HitThisMove = false;
        HitTrack.HitVictim = null;
        BufferedMove.ClearBufferedMove();
        // ValidateHit compares this fresh id through VictimReaction.HasBeenHitByAttackerMoveId.
        HitId = UniqueHitId.GetId();
        
        // Breakout permissions granted through SetNavigationBreakout are reset for each new
        // animation.
        NavigationBreakout.Reset();
    }

    /// <summary>
    /// Animator.Update with zero delta applies pending Play and layer changes immediately without
    /// advancing time.
    /// </summary>
    public void RefreshAnimator()
    {
        this.Animator.Update(0.0f);
    }

    /// <summary>
    /// Called from animation events to open a new hit window inside one animation, so a multi-hit
    /// move can strike the same victim again.
    /// </summary>
    public void AnimEvent_NewHitID()
    {
        HitId = UniqueHitId.GetId();
    }


    /// <summary>
    /// Only animations that are moves in CharacterDescription change CurrentMove, and only when the
    /// name differs or no move is set. Entering the same move again leaves CurrentMove and
    /// PreviousMove untouched. Animations that are not moves leave the last move in place, and
    /// GetDamageInfo keeps using it.
    /// </summary>
    void AssignCurrentMoveToAnimation(string animName)
    {
        if(CharacterDescription == null)
        {
            return;
        }

        if (CharacterDescription.Moves.ContainsKey(animName))
        {
            if (CurrentMove != null && CurrentMove.MoveName != animName)
            {
                this.CurrentMove = CharacterDescription.Moves[animName];
            }
            if (CurrentMove == null)
            {
                CurrentMove = CharacterDescription.Moves[animName];
            }
        }
    }

    /// <summary>
    /// Whether we can take damage from an attack source
    /// </summary>
    public virtual bool CanGetHit()
    {
        // Checked in order: the invincibility flag, being held as a puppet slave, player-only
        // conditions about bosses, locked input and doors, and finally either groundhit state.
        // ValidateHit and AttemptKnockDownDomino both gate on this.
        if(_CanNotGetHit)
        {
            return false;
        }

        if (Puppet.IsSlave)
        {
            return false;
        }

        #region CAN GET HIT
        if (this is Player)
        {
            // Scans every registered enemy-team entity. A boss at or below zero stamina, or a
            // Sabuko changing phase, makes the player unhittable.
            List<CombatEntity> listRelatedBoss = CombatEnitityMainManager.GetInstance(true).GetListOfCombatEntity(TeamType.Enemy);

            bool bIsBossHealthZero = false;
            for(int i = 0; i < listRelatedBoss.Count; i++)
            {
                var ce = listRelatedBoss[i];
                if (ce as BossBaseEntity)
                {
                    if(ce.Stamina <= 0)
                    {
                        bIsBossHealthZero = true;
                        break;
                    }

                    if (ce as SabukoEntity)
                    {
                        SabukoEntity sabuko = ce as SabukoEntity;
                        if (sabuko.IsChangingPhaseAndShouldNotHurtPlayer())
                        {
                            bIsBossHealthZero = true;
                            break;
                        }
                    }
                }

                // This input-lock test sits inside the enemy loop, so it only runs when at least
                // one enemy is registered. It rejects hits on a player idling with locked input.
                var player = this as Player;
                PlayerInput playerInput = player.CombatInput as PlayerInput;

                // SMOKE BOMB fix
                if (playerInput != null && playerInput.LockInput && player.Fsm.IsCurrentState<PlayerIdle>())
                {
                    return false;
                }
            }

            //clean up move so as not to get killed when entering a new screen 
            if (bIsBossHealthZero)
            {
                return false;
            }


            // Players walking through a door cannot be hit.
            if (this.Fsm.IsCurrentState<PlayerEnterDoor>())
            {
                return false;
            }

        }
        #endregion 

        // Either groundhit state blocks further hits, for players and enemies alike.
        if (Fsm != null)
        {
            if(Fsm.IsCurrentState<PlayerGroundhit>() || 
               Fsm.IsCurrentState<EnemyGroundhit>())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Whether we can die from receiving damage
    /// </summary>
    /// <returns></returns>
    public virtual bool CanDie()
    {
        // True at zero or below. DamageEvent also requires the entity not to be in
        // PlayerDeathLie_Down before it calls DeathEvent.
        return Stamina <= 0;
    }

    #region Armor Hit Point
    /// <summary>
    /// Main character sprite; FindCharacterSprite fills it from Avatar/Sprite when it is left
    /// unset. The armor flash, invincibility blink, fades and floating text all use it.
    /// </summary>
    [SerializeField]
    [BoxGroup("Armor")]
    public RalleLio.SpriteComponent CharacterSprite;
    /// <summary>
    /// Armor absorbs whole hits. DamageEvent_HitArmor spends a point from this pool first, then
    /// from ArmorHitPoint_Overall. SetToAnimArmorHitPoint fills this pool; the overall pool starts
    /// at ArmorPoint_Max.
    /// </summary>
    protected int ArmorHitPoint_DuringAnimation;
    [BoxGroup("Armor")]
    [SerializeField]
    protected int ArmorHitPoint_Overall = 0;
    [BoxGroup("Armor")]
    [SerializeField]
    protected int ArmorPoint_Max = -1;
    /// <summary>
    /// Regen interval in seconds for overall armor. Each armor hit, and each SetArmorHitPoint_Max
    /// call, restarts AddOneArmorPointAtIntervalCountdown from it.
    /// </summary>
    [BoxGroup("Armor")]
    [SerializeField]
    protected float AddOneArmorPointAtInterval = 99999;
    protected float AddOneArmorPointAtIntervalCountdown = 99999;
    [BoxGroup("Armor")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string GetHit_Armor = string.Empty;
    private Coroutine CoroutineArmorRegen;
    #endregion

    #region Sounds
    [BoxGroup("Sounds")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string GetHitSmallSfx = string.Empty;
    [BoxGroup("Sounds")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string GetHitMedSfx = string.Empty;
    [BoxGroup("Sounds")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string GetHitLargeSfx = string.Empty;
    [BoxGroup("Sounds")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string GetHitKnockdownSfx = string.Empty;
    [BoxGroup("Sounds")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string GetHitBlownbackSfx = string.Empty;

    [BoxGroup("Sounds")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string GetHitOnDeath = string.Empty;

    [BoxGroup("Sounds")]
    [FMODUnity.EventRef]
    public string CatchObjectSfx;


    [BoxGroup("Sounds VO")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string VOSfx_BlownBack = string.Empty;
    [BoxGroup("Sounds VO")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string VOSfx_Death = string.Empty;
    [BoxGroup("Sounds VO")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string VOSfx_GetHit = string.Empty;
    [BoxGroup("Sounds VO")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string VOSfx_GroundHit = string.Empty;
    [BoxGroup("Sounds VO")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string VOSfx_KnockdownStart = string.Empty;
    [BoxGroup("Sounds VO")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string VOSfx_Taunt_AkaAfterAttack = string.Empty;
    [BoxGroup("Sounds VO")]
    [UnityEngine.SerializeField]
    [FMODUnity.EventRef]
    public string VOSfx_Recruit = string.Empty;
    #endregion

    /// <summary>
    /// When ticked, ValidateHit rejects hits whose listed DamageAmount is zero or less, before any
    /// override or multiplier is applied.
    /// </summary>
    [BoxGroup("ValidateHit")]
    [SerializeField]
    private bool DoNotReactToZeroDamage;
    /// <summary>
    /// Decides whether a hit counts and applies it when it does. It returns false for
    /// invincibility, missing damage info, scene loading, missing or shared teams, too large a Z
    /// gap, a repeated HitId, a caught weapon, a whiff, a block, or the player-in-hit-state guard.
    /// Otherwise it runs DamageEvent and returns true. The hit position is recorded before the team
    /// checks so blocks and damage can use it. Retaliation runs before the block test because it
    /// can switch blocking on.
    /// </summary>
    public virtual bool ValidateHit(Collider attackCollider, Collider defenseCollider, IAttacking attacker, IDamageable damagerable)
    {
        //defenseCollider here is player openbody, but this is how our game is built right now for knockbacks hits
        if (!CanGetHit())
        {
            DebugLog("CanGetHit is false");
            return false;
        }

        // The attacker may not be a CombatEntity (a thrown weapon, for instance), so that cast can
        // be null. damagerable must be a CombatEntity, because its Team is read below.
        CombatEntity attackerCombatEntity = attacker as CombatEntity;
        CombatEntity victimCombatEntity = damagerable as CombatEntity;

        // Comes from the attacker's held weapon or current move; null rejects the hit.
        DamageInfo damageInfo = attacker.GetDamageInfo(transform);

        if (damageInfo == null || (damageInfo.DamageAmount <= 0 && DoNotReactToZeroDamage))
        {
            return false;
        }

        #region SCENE TRANSITION CHECK
        // No hits land while a scene is loading.
        if(SceneLoader.instance._isSceneLoading)
        {
            return false;
        }
        #endregion

        LastHitPosition.SetPositionFromColliders(attackCollider, defenseCollider);

        Team attackerTeam;
        // An attacker that is not a CombatEntity takes its team from the nearest Team component
        // above the attacking collider.
        if (attackerCombatEntity != null)
        {
            attackerTeam = attackerCombatEntity.Team;
        }
        else
        {
            attackerTeam =  attackCollider.GetComponentInParent<Team>();
        }

        Team victimTeam = victimCombatEntity.Team;

        if (attackerTeam == null || victimTeam == null)
        {
            DebugLog(string.Format(
                "Missing Team:\nAttacker = {0} ||| victim = {1}"
                , attackerTeam
                , victimTeam
                ));

            if (GameplayTweaks.instance.DamageText && CharacterSprite!=null)
            {
                DisplayTextAbove("Missing Team",false);
            }

            return false;
        }

        

        if (attackerTeam.TeamType == victimTeam.TeamType)
        {
            DebugLog("sameteam");
            if (GameplayTweaks.instance.DamageText && CharacterSprite != null)
            {
                DisplayTextAbove("sameteam", false);
            }
            return false;
        }

        // Uses this victim's tolerance. Example: with a tolerance of 0.2, an attacker at z 1.0 and
        // a victim at z 1.25 differ by 0.25, so the hit is rejected.
        bool checkZPosition = attacker.CheckZPosition;
        if (checkZPosition)
        {
            //  Check the Z difference is small enough to be valid
            if (Mathf.Abs(attacker.GetGameObject().transform.position.z - transform.position.z) > ZDiffHitTolerance)
            {
                DebugLog("Zdiffrent is too much");
                if (GameplayTweaks.instance.DamageText && CharacterSprite != null)
                {
                    DisplayTextAbove("Zdiffrent is too much", false);
                }
                return false;
            }
        }

        // One hit per attacker HitId. Once VictimReaction has recorded the id, the same move
        // cannot hit again until PlayAnimation or AnimEvent_NewHitID draws a new one.
        if (VictimReaction.HasBeenHitByAttackerMoveId(attacker.HitId))
        {
            DebugLog("HasBeenHitByAttackerMoveId");
            if (GameplayTweaks.instance.DamageText && CharacterSprite != null)
            {
            }
            return false;
        }


        //Special Check
        bool bCheckForPlayerHoldWeapon = false;
        // A player struck by an entity carrying a pickup, or by a one-handed weapon, may push back
        // through BlockHit_PushBack. With a one-handed weapon, a successful push-back catches the
        // weapon and ends the hit here.
        if (victimCombatEntity != null &&
            victimCombatEntity as Player)
        {
            Player player = victimCombatEntity as Player;


            if (attackerCombatEntity != null &&
                attackerCombatEntity.IsCarryingPickupObject())
            {
                bCheckForPlayerHoldWeapon = player.BlockHit_PushBack();
            }
            if (damageInfo.Attacker != null && 
                damageInfo.Attacker as Weapon_OneHanded)
            {
                bCheckForPlayerHoldWeapon = player.BlockHit_PushBack();
                if (bCheckForPlayerHoldWeapon)
                {
                    var weapon = damageInfo.Attacker as Weapon_OneHanded;
                    weapon.CatchPickup(this);
                    DebugLog("Weapon catch");
                    return false;
                }
            }
        }

        // When VictimReaction judges the hit a whiff, no damage is applied.
        if (VictimReaction.WhiffCheck(damageInfo))
        {
            DebugLog("Wiff");
            if (GameplayTweaks.instance.DamageText && CharacterSprite != null)
            {
                AnimatorClipInfo[] animatorCurrentClipArrayPlayer = Animator.GetCurrentAnimatorClipInfo(0);
                DisplayTextAbove("Wiff:" + animatorCurrentClipArrayPlayer[0].clip.name, false);
            }
            return false;
        }
        
        // The block logic runs when the attacker is blockable or the player's push-back succeeded.
        // Unblockable is true for any CombatEntity carrying a pickup, so carrying attackers only
        // get here through the push-back flag. bIsAttackerUnblockable separately checks the
        // attacker's current move.
        if (!attacker.Unblockable || bCheckForPlayerHoldWeapon)
        {
            bool bIsAttackerUnblockable = attackerCombatEntity != null && attackerCombatEntity.CurrentMove != null && attackerCombatEntity.CurrentMove.Unblockable;

            if(this is EnemyEnitity)
            {
                EnemyEnitity enemyDamageable = this as EnemyEnitity;
                //Retaliation Check
                //Retalliation is we give damage to player make it to go to defend ...... if acceptable
                {
                    // Damage is computed with overrides only to feed the retaliation check;
                    // DamageEvent computes the damage again for the real hit.
                    int nDamageAmount = DamageEvent_GetDamage(damageInfo);

                    //if is no wrong do retaliation check
                    if (!Stun.Stunned && 
                        !Stun.StunPending &&
                        !Stun._ForceStun &&
                        !IsCarryingPickupObject() &&
                        IsGrounded &&
                        !_TurnOffHPRetaliation &&
                        !enemyDamageable.Fsm.IsCurrentState<EnemyAttack>()
                        ) 
                    {
                        // Retaliation is only considered while the enemy is standing, unstunned,
                        // empty-handed, not attacking and not opted out.
                        enemyDamageable.antiInfinite.CheckRetaliationByHP(nDamageAmount);
                    }
                }
                

                // Retaliation may request a block. The request is consumed here and turns
                // IsBlocking on for this hit.
                if (enemyDamageable.antiInfinite._doBlocking)
                {
                    IsBlocking = true;
                    enemyDamageable.antiInfinite._doBlocking = false;
                }
            }

            if(this is EnemyEnitity)
            {
                EnemyEnitity enemyEntity = this as EnemyEnitity;

                // The enemy's own block and dodge logic runs first. IsBlocking is then forced off
                // in any state EnemyEntity_CanBlock rejects.
                enemyEntity.ValidateHit_CheckForBlockAndDodge(attackCollider, defenseCollider, attacker, damagerable);
                if(!EnemyEntity_CanBlock(enemyEntity))
                {
                    IsBlocking = false;
                }

                if (!bIsAttackerUnblockable)
                {
                    if (IsBlocking)
                    {
                        // An enemy blocks regardless of facing and turns toward the attacker: an
                        // attacker at a smaller x makes it face left, otherwise right.
                        float attackerToVictimdirection = attackerTeam.transform.position.x - victimTeam.transform.position.x;
                        if (attackerToVictimdirection < 0)
                        {
                            this.Facing.FaceLeft();
                        }
                        else
                        {
                            this.Facing.FaceRight();
                        }

                        
                        BlockEvent(damageInfo);
                        DebugLog("Blocked");
                        return false;
                    }
                }
            }
            else
            { 
                if (!bIsAttackerUnblockable)
                {
                    if(IsBlocking)
                    {
                        // Non-enemies block only when facing the attacker. Example: an attacker at
                        // x 3 and a victim at x 5 give sign -1, so a victim with facing sign -1
                        // blocks and one with sign 1 is hit. Mathf.Sign returns 1 for 0, so equal
                        // x is treated like an attacker on the positive side.
                        float attackerToVictimdirection = Mathf.Sign(attackerTeam.transform.position.x - victimTeam.transform.position.x);
                        //If attacking toward victim then the direction sign will be opposite
                        if (Mathf.Abs(attackerToVictimdirection - this.Facing.FacingSign) < kFloatEpislon)
                        {
                            BlockEvent(damageInfo);
                            DebugLog("Blocked");
                            return false;
                        }
                    }
                }
            }
        }

        // With DoNotHurtPlayerInHitState set, the hit is dropped while the current or queued state
        // is any player hit, knockdown, bounce, blownback, lie, groundhit or getup state.
        if(damageInfo != null && damageInfo.DoNotHurtPlayerInHitState)
        {
            if(
                Fsm.IsCurrentState<PlayerGetHit>() || 
                Fsm.IsCurrentState<PlayerKnockdown>() ||
                Fsm.IsCurrentState<PlayerKnockdownBounce>() ||
                Fsm.IsCurrentState<PlayerBlownback>() ||
                Fsm.IsCurrentState<PlayerLie>() ||
                Fsm.IsCurrentState<PlayerGroundhit>() ||
                Fsm.IsCurrentState<PlayerGetup>() ||
                
                Fsm.IsNextState<PlayerGetHit>() ||
                Fsm.IsNextState<PlayerKnockdown>() ||
                Fsm.IsNextState<PlayerKnockdownBounce>() ||
                Fsm.IsNextState<PlayerBlownback>() ||
                Fsm.IsNextState<PlayerLie>() ||
                Fsm.IsNextState<PlayerGroundhit>() ||
                Fsm.IsNextState<PlayerGetup>() 
               )
            {
                DebugLog("DoNotHurtPlayerInHitState");
                return false;
            }
			else
			{
				DamageEvent(damageInfo);
			}
        }
        else
		{
			DamageEvent(damageInfo);
        }

        // Recorded only for hits that went through; null when the attacker was not a CombatEntity.
        LastHitBy_NonKnockdown = attackerCombatEntity;

        return true;
    }

    /// <summary>
    /// Blocking is refused while attacking, in any knockdown, bounce, blownback, lie, groundhit or
    /// getup state, while carrying a pickup, and while airborne. A Misuzu adds its tackle, meteor,
    /// lie, taunt and pillar states. The Misuzu check reads this, which is the same entity as
    /// myEnemy when called from ValidateHit.
    /// </summary>
    bool EnemyEntity_CanBlock(EnemyEnitity myEnemy)
    {
        if(myEnemy.Fsm.IsCurrentState<EnemyAttack>())
        {
            return false;
        }
        if (myEnemy.Fsm.IsCurrentState<EnemyGroundhit>())
        {
            return false;
        }
        if (myEnemy.Fsm.IsCurrentState<EnemyLie>())
        {
            return false;
        }
        if (myEnemy.Fsm.IsCurrentState<EnemyGetup>())
        {
            return false;
        }
        if (myEnemy.Fsm.IsCurrentState<EnemyKnockdownBounce>())
        {
            return false;
        }
        if (myEnemy.Fsm.IsCurrentState<EnemyKnockdown>())
        {
            return false;
        }
        if (myEnemy.Fsm.IsCurrentState<EnemyBlownback>())
        {
            return false;
        }
        if(myEnemy.IsCarryingPickupObject())
        {
            return false;
        }
        if(!myEnemy.IsGrounded)
        {
            return false;
        }
        if(this is MisuzuEntity)
        {
            MisuzuEntity misuzu = this as MisuzuEntity;
            if(misuzu.mbCurrentlyTackle)
            {
                return false;
            }

            if (misuzu.mbMeteorAttack)
            {
                return false;
            }

            if (misuzu.IsCurrentlyLieState())
            {
                return false;
            }

            if (misuzu.Fsm.IsCurrentState<Misuzu_Taunt>())
            {
                return false;
            }

            if (misuzu.Fsm.IsCurrentState<Misuzu_ShoulderTackle_CollideWithPillarLie>())
            {
                return false;
            }


        }

        return true;
    }



    /// <summary>
    /// Computes the base damage with attack overrides and puppet rules, then runs the full damage
    /// pipeline with it.
    /// </summary>
    public virtual void DamageEvent(DamageInfo damageInfo)
    {
        int _Damage = DamageEvent_GetDamage(damageInfo);

        DamageEvent(
            damageInfo, 
            _Damage
        );
    }

    /// <summary>
    /// Base damage before multipliers. A grabbing attacker deals 0 unless its current move is a
    /// throw with GrabHit. Otherwise the damage info's override index is looked up on the attacker,
    /// and a value above zero replaces DamageAmount. Example: index 2 with slot 1 holding 35 turns
    /// 20 into 35, while index 0 returns -1 and keeps 20. Attackers that are not entities keep
    /// DamageAmount.
    /// </summary>
    public int DamageEvent_GetDamage(DamageInfo damageInfo)
    {
        int _Damage = damageInfo.DamageAmount;
        CombatEntity attackerCombatEntity = damageInfo.Attacker as CombatEntity;
        if (attackerCombatEntity != null && attackerCombatEntity.Puppet != null)
        {
            bool bMasterInputOverride = false;
            if (attackerCombatEntity.Puppet.IsMaster)
            {
                bMasterInputOverride = true;
                ThrowMoveDescription tMD = attackerCombatEntity.CurrentMove as ThrowMoveDescription;
                if (tMD != null)
                {
                    if (tMD.GrabHit)
                    {
                        bMasterInputOverride = false;
                    }
                }
            }

            if (!bMasterInputOverride)
            {
                int nAttackIndex = damageInfo._DamageAmountOverrideIndex;
                int nAttackValue = attackerCombatEntity.GetOverrideAttackValue(nAttackIndex);
                if (nAttackValue > 0)
                {
                    _Damage = nAttackValue;
                }
            }
            else
            {
                _Damage = 0;
            }
        }

        return _Damage;
    }

    /// <summary>
    /// Damage to the thrown slave at launch. The throw's DamageInfo is built for the master, and
    /// the base is the throw's launch damage. The master's attack override replaces it when one
    /// above zero exists. The grabbing master is not zeroed here, unlike in DamageEvent_GetDamage.
    /// </summary>
    public virtual void DamageEvent_ThrowPuppet(ThrowMoveDescription inThrowMoveDescription)
    {
        DamageInfo damageInfo = inThrowMoveDescription.DamageInfo.Get(Puppet.Master);
        int _Damage = inThrowMoveDescription._DamageToSlaveOnThrowLaunch;

        CombatEntity attackerCombatEntity = damageInfo.Attacker as CombatEntity;
        if(attackerCombatEntity != null)
        {
            int nAttackIndex = damageInfo._DamageAmountOverrideIndex;
            int nAttackValue = attackerCombatEntity.GetOverrideAttackValue(nAttackIndex);
            if (nAttackValue > 0)
            {
                _Damage = nAttackValue;
            }
        }

        DamageEvent(damageInfo, _Damage);
    }
    /// <summary>
    /// Main damage pipeline. Armor may absorb the hit first. Otherwise raw_dmgCalc starts at the
    /// base and is adjusted by attacker multipliers, debug and difficulty factors, weapon breaking,
    /// enemy difficulty, thrown-weapon bonuses and equipment effects, then rounded up and taken off
    /// Stamina. Stun, forced stun, the puppet break and the death-or-hit reaction follow, and then
    /// the attacker is notified.
    /// </summary>
    protected void DamageEvent(DamageInfo damageInfo, int inBaseDamage)
    {
        if(damageInfo == null)
        {
            return;
        }

        IAttacking attacker = damageInfo.Attacker;
        DamageInfo currentDamageInfo = damageInfo;
        float damageScale = 1.0f;


        if (attacker == null)
        {
            UnityEngine.Debug.LogError("No attacker for this damageInfo");
        }

        // The HitId is recorded before armor is checked, so an armored hit still counts as this
        // move's hit and cannot repeat.
        this.VictimReaction.SetHitId(attacker.HitId);


        // When armor absorbs the hit there is no stamina loss, stun or reaction; the attacker
        // still gets HitSomething from DamageEvent_HitArmor.
        bool bHitArmorPoint = DamageEvent_HitArmor(attacker, currentDamageInfo);
        if (bHitArmorPoint)
        {
            return;
        }

        CombatEntity attackerCombatEntity = (attacker as CombatEntity);
        // damageScale is fixed at 1, so both values start as the base damage. dmgCalc stays the
        // unscaled base used by later bonuses, while raw_dmgCalc is the running total.
        float dmgCalc = inBaseDamage * damageScale;
        float raw_dmgCalc = inBaseDamage * damageScale;
        bool bSkipWeaponDamage = false;

        Player player0 = attackerCombatEntity as Player;
        if (attackerCombatEntity != null)
        {
            // Replaces the running total with base × the attacker's multiplier. Example: base 20
            // with a carried weapon and a WeaponDamageMultiplier of 1.5 gives 30.
            raw_dmgCalc = inBaseDamage * (attackerCombatEntity.IsCarryingPickupObject() ? attackerCombatEntity.WeaponDamageMultiplier : attackerCombatEntity.DamageMultiplier);

            


            // A player attacker deals ten times the damage under the debug switch or the matching
            // equipment effect, e.g. 30 becomes 300.
            if(attackerCombatEntity as Player)
            {
                if ( 
                    Singleton<GameplayTweaks>.instance.X10PlayerDamage
                    || VALLARIA.PlayerEquipEffectManager.Instance.IsInEffect(PlayerManager.Instance.Players[player0.PlayerID].ClassNameToPlayerCharacter, EquipEffect.Damage10x_15PercSpeed)
                    )
                {
                    raw_dmgCalc *= 10;
                }
            }
            // A player victim on Hard multiplies the damage it takes by the difficulty's increase
            // factor.
            if (this as Player && GlobalSettings.instance.GameDifficulty == GameDifficulties.Hard)
            {
                raw_dmgCalc *= DifficultySettings.PlayerDamageIncreasePct;
            }

            Weapon tWeapon = attackerCombatEntity.PickupObject as Weapon;
            Weapon_EnemyBody tWeapon_EnemyBody = attackerCombatEntity.PickupObject as Weapon_EnemyBody;

            
            // Should not break any weapon breaking event since the player is not getting hurt
            if (tWeapon_EnemyBody != null && tWeapon_EnemyBody.CombatEntity_TheWeapon == this)
            {
                bSkipWeaponDamage = true;
            }

            // Damaging the weapon.
            if (!bSkipWeaponDamage)
            {
                if(tWeapon != null)
                {
                    Data_WeaponItem tWeaponData = tWeapon.GetWeaponData();
                    if (!string.IsNullOrEmpty(tWeaponData.Weapon_sfx_HitSomething))
                    {
                        RCGAudio.instance.PlayOneShot(tWeaponData.Weapon_sfx_HitSomething, transform.position);
                    }
                }

                if(attackerCombatEntity as Player && tWeapon != null)
                {
                    // C# binds && before ||, so WeaponBreakOnOneHit breaks any weapon, unbreakable
                    // ones included. Otherwise a breakable weapon breaks once its uses left fall
                    // to the multi-tool threshold.
                    if(!tWeapon.IsUnbreakable() && tWeapon.GetWeaponUsesLeft() <= VALLARIA.PlayerEquipEffectManager.Instance.MultiToolEffect(tWeapon) || GameplayTweaks.instance.WeaponBreakOnOneHit)
                    {
                        // The breaking swing adds the base damage once more, e.g. base 20 scaled
                        // to 30 lands 50.
                        raw_dmgCalc += dmgCalc;
                        tWeapon.BreakWeapon();

                        tWeapon.PlayVFXOnBreak(LastHitPosition.Get());
                        tWeapon.PlaySFXOnBreak(LastHitPosition.Get());
                    }
                }
            }

            EnemyEnitity enemy0 = attackerCombatEntity as EnemyEnitity;
            if (enemy0 != null)
            {
                int nIncreaseEnemyDamage = 0;
                // Tough enemies add half the base, truncated, and Nightmare enemies add the full
                // base: base 15 gives +7 or +15.
                if(enemy0._DifficultyType == EnemyEnitity.enumDifficultyType.Tough)
                {
                    nIncreaseEnemyDamage += (int)(inBaseDamage * 0.5f);
                }
                else if(enemy0._DifficultyType == EnemyEnitity.enumDifficultyType.Nightmare)
                {
                    nIncreaseEnemyDamage += (int)(inBaseDamage * 1f);
                }

                //Heart Earings
                if (enemy0.IsRecruitAssistEntity() 
                    && enemy0.mPlayerRecruit != null
                    && enemy0.mPlayerRecruit._Player != null)
                {

                    // For a recruit assist tied to a player, the heart earrings bonus is computed
                    // from the base plus the difficulty bonus so far.
                    nIncreaseEnemyDamage += VALLARIA.PlayerEquipEffectManager.Instance.HeartEarringsEffect(
                        PlayerManager.Instance.Players[enemy0.mPlayerRecruit._Player.PlayerID].ClassNameToPlayerCharacter, 
                        (inBaseDamage + nIncreaseEnemyDamage)
                        );

                }



                
                raw_dmgCalc += nIncreaseEnemyDamage;
            }


        }
        // For thrown-weapon hits the attacker is the weapon itself, so no entity multiplier
        // applied and raw_dmgCalc is still the base here.
        Weapon attackerWeapon = attacker as Weapon;
        if(attackerWeapon != null)
        {
            //FOR SMALE KNIFE THROWN DAMAGE X2
            if(attackerWeapon._DoubleDamageOnThrown)
            {
                // Adds 1.5 × base, so base 10 lands 25 in total.
                raw_dmgCalc += dmgCalc * 1.5f;
            }

            // The int(10% dmg) bonus effect // The large knife effect 
            raw_dmgCalc += VALLARIA.PlayerEquipEffectManager.Instance.KnifeEarringsEffect_Thrown(attackerWeapon, (int)dmgCalc);


            // Only weapons last thrown by a player team wear out or break on a thrown hit.
            TeamType weaponLastThrower = attackerWeapon.GetLastTeamOwner();
            bool bCheckForBreakablePlayerWeapon = !attackerWeapon.IsUnbreakable() &&
                (
                    weaponLastThrower == TeamType.Player ||
                    weaponLastThrower == TeamType.Player2
                );
            if (bCheckForBreakablePlayerWeapon)
            {
                if (attackerWeapon.GetWeaponUsesLeft() <= VALLARIA.PlayerEquipEffectManager.Instance.MultiToolEffect(attackerWeapon) || GameplayTweaks.instance.WeaponBreakOnOneHit)
                {
                    attackerWeapon.BreakWeapon();

                    attackerWeapon.PlayVFXOnBreak(LastHitPosition.Get());
                    attackerWeapon.PlaySFXOnBreak(LastHitPosition.Get());
                }
            }

            Data_WeaponItem weaponData = attackerWeapon.GetWeaponData();
            if (!string.IsNullOrEmpty(weaponData.Weapon_sfx_HitSomething))
            {
                RCGAudio.instance.PlayOneShot(weaponData.Weapon_sfx_HitSomething, transform.position);
            }
            if (weaponData.Weapon_vfx_HitSpeckOnThrow != null)
            {
                // The hit speck VFX spawns at the recorded hit position with its sort proxy set to
                // int.MinValue.
                quaveLia.VfxObject vfxObject = quaveLia.VfxManager.Get.PlayInWorld(
                    weaponData.Weapon_vfx_HitSpeckOnThrow,
                    quaveLia.VfxManager.Flags.FireAndForget,
                    LastHitPosition.Get(),
                    raiseSort: true);

                VfxHelper.SetSortProxy(vfxObject, int.MinValue);
            }
        }

        // Equipment of a player attacker. The bomb bra effect replaces the total with the victim's
        // whole stamina, e.g. 340 remaining makes raw_dmgCalc 340. Otherwise each listed effect
        // adds a bonus computed from the base damage.
        if (player0 != null)
        {
            bool bBombBraEffect = VALLARIA.PlayerEquipEffectManager.Instance.BombBraEffect(PlayerManager.Instance.Players[player0.PlayerID].ClassNameToPlayerCharacter, this);
            if (bBombBraEffect)
            {
                raw_dmgCalc = this.Stamina;
            }
            else
            {
                //The throwing choker effect
                //The injury from supporting knee pads increased from 50% of the original damage to about 150%
                int bonusDmg = 0;
                bonusDmg += VALLARIA.PlayerEquipEffectManager.Instance.ChokerEffect(PlayerManager.Instance.Players[player0.PlayerID].ClassNameToPlayerCharacter, (CombatEntity)(this), inBaseDamage);
                //Helper functions for health equipment green watch
                bonusDmg += VALLARIA.PlayerEquipEffectManager.Instance.SmartWatchEffect(PlayerManager.Instance.Players[player0.PlayerID].ClassNameToPlayerCharacter, this, inBaseDamage);

                //Helper functions for thigh bandage equipment
                bonusDmg += VALLARIA.PlayerEquipEffectManager.Instance.GarterEffect(player0, inBaseDamage);
                bonusDmg += VALLARIA.PlayerEquipEffectManager.Instance.KnifeEarringsEffect_Swing(player0, inBaseDamage);
                bonusDmg += VALLARIA.PlayerEquipEffectManager.Instance.LoveLetterEffect(
                    PlayerManager.Instance.Players[player0.PlayerID].ClassNameToPlayerCharacter,
                    (CombatEntity)(this),
                    inBaseDamage
                    );

                bonusDmg += VALLARIA.PlayerEquipEffectManager.Instance.MakeupKitEffect(PlayerManager.Instance.Players[player0.PlayerID].ClassNameToPlayerCharacter, (CombatEntity)(this), inBaseDamage);

                //check and add bonus damage to the final damages
                bonusDmg += VALLARIA.PlayerEquipEffectManager.Instance.FishnetTopEffect(player0, inBaseDamage);

                //check and add bonus damage to the final damages
                bonusDmg += VALLARIA.PlayerEquipEffectManager.Instance.MusicPlayerEffect(PlayerManager.Instance.Players[player0.PlayerID].ClassNameToPlayerCharacter, inBaseDamage);

                raw_dmgCalc = raw_dmgCalc + bonusDmg;
            }
        }

		// Equipment of a player victim. False eyelashes subtract from the total, eyeshadow may
		// change the reaction, and bomb bottom cancels the damage entirely.
		if (this as Player)
        {
            int subtractBy = 0;

            subtractBy = VALLARIA.PlayerEquipEffectManager.Instance.FalseEyelashesEffect(
                PlayerManager.Instance.Players[(this as Player).PlayerID].ClassNameToPlayerCharacter,
                attackerCombatEntity,
                inBaseDamage
                );
            
            // Eyeshadow only applies while the player is neither grabbing nor grabbed. It edits a
            // clone of the damage info, which the rest of this method then uses. Any reaction
            // other than Normal, Medium, Heavy or Whiff becomes Heavy with no push.
            if (!this.Puppet.IsMaster && !this.Puppet.IsSlave)
            {
                // Eyeshadow Power
                bool bEffectApplied = VALLARIA.PlayerEquipEffectManager.Instance.EyeshadowEffect(PlayerManager.Instance.Players[(this as Player).PlayerID].ClassNameToPlayerCharacter);
                if (bEffectApplied)
                {
                    currentDamageInfo = damageInfo.Clone();

                    switch (currentDamageInfo.StandReaction.ReactionType)
                    {
                        case ReactionType.Normal:
                        case ReactionType.Medium:
                        case ReactionType.Heavy:
                        case ReactionType.Whiff:
                            // Don't change
                            break;
                        default:
                            currentDamageInfo.StandReaction.PushImpulse = new Vector2(0.0f, 0.0f);
                            currentDamageInfo.StandReaction.ReactionType = ReactionType.Heavy;
                            break;
                    }
                }
                // Eyeshadow Power END
            }

            //Subtract including Madeup Kit and False Eyelashes
            raw_dmgCalc = raw_dmgCalc - subtractBy;


            if (VALLARIA.PlayerEquipEffectManager.Instance.BombBottomEffect(PlayerManager.Instance.Players[(this as Player).PlayerID].ClassNameToPlayerCharacter))
            {
                raw_dmgCalc = 0;
            }
        }
      

        //round up since reaching 0 stamina ends an encounter
        Stamina -= Mathf.CeilToInt(raw_dmgCalc);

        // Stamina has just dropped by raw_dmgCalc rounded up: 12.2 removes 13. A negative total
        // such as -3.5 rounds to -3 and adds 3 stamina, still capped by the Stamina setter. Bosses
        // are then told so they can react to the new value.
        BossBaseEntity bossBaseEntity = this as BossBaseEntity;
        if (bossBaseEntity != null)
        {
            bossBaseEntity.CheckForHealthChange();
        }
        
        // Stun comes from the possibly cloned damage info. For a player attacker, the deco nails
        // effect can change it by reference before Stun.Reduce.
        float inStun = currentDamageInfo.StunAmount;
        if (player0 != null)
        {
            VALLARIA.PlayerEquipEffectManager.Instance.DecoNailsEffect(PlayerManager.Instance.Players[player0.PlayerID].ClassNameToPlayerCharacter, ref inStun);
        }
        this.Stun.Reduce(inStun);

        // Debug readout: final damage rounded up, the base in brackets, remaining HP, then the
        // stun dealt and the current stun.
        if (GameplayTweaks.instance.DamageText || GameplayTweaks.instance.DamageText_B)
        {
            if (CharacterSprite != null)
            {
                DisplayTextAbove(string.Format("{0}({1}) HP:{2}\nStun = {3} / {4}", 
                    Mathf.CeilToInt(raw_dmgCalc), 
                    inBaseDamage, 
                    Stamina, 
                    inStun, 
                    Stun.CurrentStun.ToString("0")),
                    false
                    );
            }
        }
        // The force-stun flag is passed on every damaging hit, including false.
        if (currentDamageInfo.ForceStun)
        {
            this.Stun.ForceStun(true);
        }
        else
        {
            this.Stun.ForceStun(false);
        }

        // Tell someone that I took damage
        if (OnEntityDamaged != null)
        {
            OnEntityDamaged.Invoke();
        }

        // Taking damage while holding someone breaks the grab.
        if(this.Puppet.IsMaster)
        {
            this.Puppet.Break(true);
        }


        bool bSabukoChangePhase = false;
        if(this is SabukoEntity)
        {
            SabukoEntity sab = this as SabukoEntity;
            if(sab.m_HealthPhase == 2)
            {
                // In health phase 2, a Sabuko whose stamina falls to or below the last entry of
                // healthByValue gets its hit sound suppressed in GetHit.
                int futureZeroHP = sab.healthByValue[sab.healthByValue.Length - 1];
                if (Stamina <= futureZeroHP)
                {
                    bSabukoChangePhase = true;
                }
            }
        }
        

        // Death takes priority over the hit reaction. A player already in PlayerDeathLie_Down
        // falls through to the hit reaction instead of dying again. The reaction is skipped when
        // an enemy-body weapon hits itself. The attacker is told through KilledSomething or
        // HitSomething.
        if (CanDie() && !Fsm.IsCurrentState<PlayerDeathLie_Down>())
        {
            DeathEvent(currentDamageInfo);
            if (attacker != null)
            {
                attacker.KilledSomething(this, currentDamageInfo);
            }
        }
        else if(!bSkipWeaponDamage)
        {
            GetHit(
                currentDamageInfo,
                false,
                bSabukoChangePhase
                );

            if (attacker != null)
            {
                attacker.HitSomething(this, currentDamageInfo);
            }
        }
    }

    /// <summary>
    /// Looks up Avatar/Sprite under this transform only when no sprite is assigned; if that child
    /// is missing the field stays null.
    /// </summary>
    public void FindCharacterSprite()
    {
        if (CharacterSprite == null)
        {
            Transform sprite = transform.Find("Avatar/Sprite");
            if (sprite != null)
            {
                CharacterSprite = sprite.GetComponent<RalleLio.SpriteComponent>();
            }
        }
    }
    /// <summary>
    /// Spawns the shared damage-text prefab 1.8 units above the sprite's renderer position. Passing
    /// false turns _useUnscaleTime off on the floating text. With no sprite found, an error is
    /// logged and nothing spawns.
    /// </summary>
    public void DisplayTextAbove(string szText, bool bUseUnscaleTime = true)
    {
        FindCharacterSprite();
        if (CharacterSprite != null)
        {
            Vector2 spritePosition = CharacterSprite.RendererPosition;
            spritePosition.y += 1.8f;
            GameObject tempObject = (GameObject)GameObject.Instantiate(_damageTextPrefab, spritePosition, Quaternion.identity);
            DamageText damageText = tempObject.GetComponent<DamageText>();

            damageText.SetText(szText);

            if(!bUseUnscaleTime)
            {
                UI2DFloatyText ui2dFloatyText = tempObject.GetComponentInChildren<UI2DFloatyText>();
                ui2dFloatyText._useUnscaleTime = false;
            }
        
        }
        else
        {
            UnityEngine.Debug.LogError("Missing CharacterSprite");
        }

    }

    [BoxGroup("Variations")]
    [SerializeField]
    public Variations Variations;

    protected Coroutine Coroutine_ArmorFlash;
    /// <summary>
    /// Armor feedback: tints the sprite cyan and freezes the Animator for about a frame, then
    /// restores the color and speed. The handle is cleared at the end so the next armor hit can
    /// start a new flash. Without a sprite, it only clears the handle.
    /// </summary>
    IEnumerator ArmorFlash()
    {
        if (CharacterSprite != null)
        {
            Color OldColor = CharacterSprite.color;
            CharacterSprite.color = Color.cyan;
            Animator.speed = 0f;
            yield return new WaitForEndOfFrame();
            yield return null; //hit stop
            yield return new WaitForEndOfFrame();
            CharacterSprite.color = OldColor;
            Animator.speed = 1f;
            yield return null;
        }
        Coroutine_ArmorFlash = null;
    }

    [BoxGroup("Unity Events")]
    public UnityEngine.Events.UnityEvent OnDeathUnityEvent;
    /// <summary>
    /// Fires OnDeathEvent, then OnDeathUnityEvent. It plays the death sounds and VFX, records the
    /// death with the test bed, and drops any carried pickup after nudging it out of walls. Unlike
    /// GetHit, it leaves PickupObject assigned.
    /// </summary>
    public virtual void DeathEvent(DamageInfo damageInfo)
    {
        if(OnDeathEvent != null)
        {
            OnDeathEvent();
        }

        OnDeathUnityEvent.Invoke();

        if (!string.IsNullOrEmpty(GetHitOnDeath))
        {
            RCGAudio.instance.PlayOneShot(GetHitOnDeath, this.transform.position);
        }

        UI_TestBed.Instance.AddDeath(ClassName);

        if(DeathVfx != null)
        {
            quaveLia.VfxObject vfxObject = quaveLia.VfxManager.Get.Play(DeathVfx,
                transform,
                quaveLia.VfxManager.Flags.InheritParentPosition,
                Vector3.zero,
                parentAnimator: Animator);

            VfxHelper.SetSortProxy(vfxObject, int.MinValue);
        }

        if (!String.IsNullOrEmpty(VOSfx_Death))
        {
            RCGAudio.instance.PlayOneShot(VOSfx_Death, transform.position);
        }

        if (this.PickupObject != null)
        {
            MovePickupObjectIfTooCloseToWallAtThrow();
            MovePickupObjectIfTooCloseToWallAtThrow_BackAndFront();
            this.PickupObject.DropOnHit();
        }
    }

    public virtual void CatchWeapon(Weapon inWeapon)
    {

    }
    /// <summary>
    /// The attacker gets HitBlockingVictim, which pauses a CombatEntity attacker. The HitId is
    /// recorded so the blocked move cannot hit again. Block VFX play at the last hit position.
    /// </summary>
    public virtual void BlockEvent(DamageInfo damageInfo)
    {
        IAttacking attacker = damageInfo.Attacker;
        if (attacker != null)
        {
            attacker.HitBlockingVictim(this, damageInfo);
            this.VictimReaction.SetHitId(attacker.HitId);
        }

        quaveLia.VfxManager.Get.PlayInWorld(VfxBlockPrefab, shape: CollisionShape, position: LastHitPosition.Get(), raiseSort: true);
    }

    /// <summary>
    /// Do whatever we should do to react to being hit
    /// </summary>
    public void GetHit(DamageInfo damageInfo, bool IsKnockdownAttemp = false)
    {
        GetHit(damageInfo, IsKnockdownAttemp, false);
    }

    /// <summary>
    /// Plays the reaction through VictimReaction, muting the hit sound for knockdown attempts and
    /// Sabuko phase changes. It then drops any carried pickup after nudging it off walls.
    /// PickupObject is cleared only when DropOnHit reports a drop.
    /// </summary>
    public void GetHit(DamageInfo damageInfo, bool IsKnockdownAttemp, bool SabukoChangePhase)
    {

        bool doHitSound = !IsKnockdownAttemp;
        if(SabukoChangePhase)
        {
            doHitSound = false;
        }
        bool bCanPlayRumble = true;
        this.VictimReaction.DoReaction(damageInfo, doHitSound, bCanPlayRumble);

        if (this.PickupObject != null)
        {            
            MovePickupObjectIfTooCloseToWallAtThrow();
            MovePickupObjectIfTooCloseToWallAtThrow_BackAndFront();

            if(this.PickupObject.DropOnHit())
            {
                this.PickupObject = null;
            }
        }
    }

    /// <summary>
    /// Nudges the carried object away from walls before Drop, then clears PickupObject; nothing
    /// happens when empty-handed.
    /// </summary>
    public void DropPickupObject()
    {
        if (IsCarryingPickupObject())
        {
            MovePickupObjectIfTooCloseToWallAtThrow();
            MovePickupObjectIfTooCloseToWallAtThrow_BackAndFront();

            this.PickupObject.Drop();
            this.PickupObject = null;
        }
    }

    public virtual void AfterDrop()
    {

    }

    bool mUnblockableValue = false;
    /// <summary>
    /// Carrying anything makes this entity's attacks unblockable, whatever value is stored.
    /// </summary>
    public bool Unblockable {
        get
        {
            if(IsCarryingPickupObject())
            {
                return true;
            }

            return mUnblockableValue;
        }
        set
        {
            mUnblockableValue = value;
        }
    }
    /// <summary>
    /// Id of the current hit window, drawn again by PlayAnimation and AnimEvent_NewHitID; victims
    /// compare it to reject repeat hits.
    /// </summary>
    public int HitId { get; set; }
    public virtual bool CheckZPosition { get { return true; } }

    /// <summary>
    /// A held one-handed or two-handed overhead weapon supplies the damage info instead of the
    /// move. Without a move, or without move damage info, it returns null with a warning. Moves
    /// whose name contains "ObjectSwing" return null silently. ValidateHit rejects the hit in all
    /// of these cases.
    /// </summary>
    public DamageInfo GetDamageInfo(Transform _victim)
    {
        if(PickupObject != null)
        {
            if(PickupObject as Weapon_OneHanded)
            {
                Weapon_OneHanded tWeapon_OneHanded = PickupObject as Weapon_OneHanded;
                Data_WeaponItem_OOS tOOS = tWeapon_OneHanded.GetWeaponDataAsOOS();
                return tOOS._DamageInfo.Get(this);
            }
            else if (PickupObject as Weapon_TwoHandedOverhead)
            {
                Weapon_TwoHandedOverhead tWeapon_TwoHandedOverhead = PickupObject as Weapon_TwoHandedOverhead;
                Data_WeaponItem_THS tTHS = tWeapon_TwoHandedOverhead.GetWeaponDataAsTHS();
                return tTHS._DamageInfo.Get(this);
            }
        }

        if (CurrentMove == null)
        {
            UnityEngine.Debug.LogWarning("This has no Curent move");
            return null;
        }

        if (CurrentMove.name.Contains("ObjectSwing"))
        {
            return null;
        }

        if (CurrentMove.DamageInfo == null)
        {
            UnityEngine.Debug.LogWarning("This has no Current move damageInfo");
            return null;
        }

        return CurrentMove.DamageInfo.Get(this);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    // The object that I hit
    public virtual void HitSomething(IDamageable victim, DamageInfo damageInfo) 
    {
        // HitThisMove is set even when CurrentMove is null. With a move, the attacker enters hit
        // pause, possibly pausing the victim too, and gets on-hit velocity. For an entity victim,
        // the move's first victim is recorded, the victim may be dragged along, and the move may
        // shake the camera when the setting allows it.
        CombatEntity victimCombatEntity = victim as CombatEntity;
        HitTrack.HitThisMove = true;
        
        if(CurrentMove == null)
        {
            return;
        }

        PauseOnHit.Pause(CurrentMove.PauseOnHitTime, victimCombatEntity, CurrentMove.VictimShouldPause);
        MoveOnHit.ApplyVelocityOnHit();

        if (victimCombatEntity == null)
        {
            return;
        }
        
        if (HitTrack.HitVictim == null)
        {
            HitTrack.HitVictim = victimCombatEntity;
        }
        

        if (victimCombatEntity.VictimReaction.ShouldMoveWithAttacker())
        {
            MoveOnHit.ApplyVelocityOnHitVictim(victimCombatEntity);
        }    

        if (CurrentMove.ScreenShake && Singleton<GameplayCamera>.HasInstance() && Singleton<GameplayTweaks>.instance.CombatScreenShake)
        {
            Singleton<GameplayCamera>.instance.Shake(new CameraShakeDesc(0.05f, 0.1f, 0.1f, 0.025f, false, new Vector2(0.0f, 1.0f)));
        }
    }

    /// <summary>
    /// Animation-event camera shake with the same parameters as the on-hit shake.
    /// </summary>
    public void _ANIMATION_Screenshake_Small()
    {
        Singleton<GameplayCamera>.instance.Shake(new CameraShakeDesc(0.05f, 0.1f, 0.1f, 0.025f, false, new Vector2(0.0f, 1.0f)));
    }

    public void _ANIMATION_Screenshake_Default()
    {
        Singleton<GameplayCamera>.instance.Shake(0.15f);
    }


    // The object that I killed
    public virtual void KilledSomething(IDamageable victim, DamageInfo damageInfo) { }

    // The object that I hit but didn't damage because they're blocking
    public virtual void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
    {
        // A blocked hit still pauses the attacker but never the victim; CurrentMove must be set.
        PauseOnHit.Pause(CurrentMove.PauseOnHitTime, null, false);
    }

    public GameObject HitVfx()
    {
        if (CurrentMove != null)
        {
            return CurrentMove.HitVfx;
        }
        UnityEngine.Debug.LogWarning("Missing CurrentMove Not sure if needed. CombatEntity.HitVfx()");
        return null;
    }

    public bool HasHitDuringCurrentMove()
    {
        return HitTrack.HitThisMove;
    }

    /// <summary>
    /// Reaction types index the character's reaction list. An index past the end is clamped to the
    /// last entry with a warning, e.g. type 6 on a list of 4 uses entry 3. A missing description or
    /// an empty list returns null.
    /// </summary>
    public ReactionDescription GetReactionDescription(ReactionType reactionType)
    {
        if (CharacterDescription == null)
        {
            UnityEngine.Debug.LogWarningFormat("Cannot Find Character description for {0}", this.name);
            return null;
        }

        if (CharacterDescription.ReactionsList == null || CharacterDescription.ReactionsList.Count == 0)
        {
            UnityEngine.Debug.LogErrorFormat("Cannot Find Character description.ReactionList for {0}", this.name);
            return null;
        }

        if (CharacterDescription.ReactionsList.Count <= (int)reactionType)
        {
            UnityEngine.Debug.LogWarning("Reaction type out of range.  Using one within range.");
        }

        return CharacterDescription.ReactionsList[Mathf.Min((int)reactionType, CharacterDescription.ReactionsList.Count - 1)];
    }

    #region  IAttacking  methods

    /// <summary>
    /// Only the first contact is used. A normal pointing more than 0.8 downward means a ceiling was
    /// hit, so upward velocity is cut to zero while downward velocity is kept.
    /// </summary>
    protected virtual void OnCollisionEnter(Collision other)
    {
        if(other.contacts[0].normal.y < -0.8f)
        {
            EntityPhysics.SetVelocityY(Mathf.Min(EntityPhysics.Velocity.y, 0.0f));
        }

        SideCollision.Normal = other.contacts[0].normal;

        if (_doCounterWallSlide)
        {
        }
    }
    protected virtual void OnCollisionStay(Collision other)
    {
        // Evaluated again on every stay callback from the first contact: a contact normal with |x|
        // above 0.2 counts as a side wall.
        SideCollision.IsColliding = false;

        if (!(Mathf.Abs(other.contacts[0].normal.x) > 0.20f))
        {
            return;
        }

        SideCollision.IsColliding = true;
        // A held slave pushed into a wall asks its master to move away by the gap from its pivot
        // to the far collider edge, plus 0.05. Example: normal.x -1, pivot x 5 and bounds.max.x
        // 5.4 give 0.45.
        if (Puppet.IsSlave)
        {
            float fAwayFromWallAmountToMove = 0;

            if (other.contacts[0].normal.x < 0f)
            {
                fAwayFromWallAmountToMove = Mathf.Abs(this.transform.position.x - Collider.bounds.max.x);
            }
            else
            {
                fAwayFromWallAmountToMove = Mathf.Abs(this.transform.position.x - Collider.bounds.min.x);
            }

            fAwayFromWallAmountToMove += 0.05f;

            Puppet.Master_MoveAwayFromWall(fAwayFromWallAmountToMove, other.contacts[0].normal.x);
        }

        SideCollision.Normal = other.contacts[0].normal;
        // Walls tagged NoWallJump disable wall jumping.
        SideCollision.IsWallJump = !other.collider.CompareTag("NoWallJump");

        if (_doCounterWallSlide)
        {
        }
    }

    private void OnCollisionExit(Collision other)
    {
        // Leaving any collision clears the side-wall flag.
        SideCollision.IsColliding = false;
        if (_doCounterWallSlide)
        {
        }
    }
    #endregion 

    private bool _LastRaycastShadowHit = false;
    RaycastHit _raycastHit_Shadow = new RaycastHit();
    private Vector3 _BoxExtent;

    [BoxGroup("Misc")]
    [SerializeField]
    private bool _HaltUpdateShadow = false;
    /// <summary>
    /// Places the shadow each LateUpdate. While time is frozen, recruit-assist enemies update it
    /// only in the listed jump, fall and knockdown states. In the air, a box cast straight down up
    /// to 20 units on the Default layer puts the shadow at the hit height. With no hit the shadow
    /// is hidden unless PermanentShadow is set.
    /// </summary>
    private void TempShadow()
    {
        #region Enemy Temp Code
        if (Time.timeScale == 0.0f && this is EnemyEnitity)
        {
            EnemyEnitity en = this as EnemyEnitity;
            if(en.IsRecruitAssistEntity() && en.Fsm != null)
            {
                if (
                    en.Fsm.IsCurrentState<VALLARIA.EnemyKnockdown>() ||
                    en.Fsm.IsCurrentState<VALLARIA.EnemyJump>() ||
                    en.Fsm.IsCurrentState<VALLARIA.EnemyFall>() ||
                    en.Fsm.IsCurrentState<VALLARIA.EnemyRecruitJumpOffScreen>() ||
                    en.Fsm.IsCurrentState<VALLARIA.EnemyRecruitJumpOffScreen_Legacy>() ||
                    en.Fsm.IsCurrentState<VALLARIA.Enemy_Assist_Jumpin>()
                    )
                {
                    //do it
                }
                else
                {
                    return;
                }
            }
        }
        #endregion

        int halfShadowHardCodeWidth = 20;
        if (_HaltUpdateShadow)
        {
            return;
        }

        if (Collider == null)
        {
            Collider = GetComponent<Collider>();
        }
        if(Collider == null)
        {
            return;
        }

        Vector3 center = Collider.bounds.center;
        
        // Box extents are cached from the first non-zero collider bounds, shrunk by 0.01 per axis,
        // and never refreshed.
        if(_BoxExtent == Vector3.zero)
        {
            if(Collider.bounds.extents != Vector3.zero)
            {
                _BoxExtent = Collider.bounds.extents;
                //Reduction needed since the box cast won't hit another object on other end of box. Before was on edge and would not hit the platform shader
                _BoxExtent.x -= 0.01f;
                _BoxExtent.y -= 0.01f;
                _BoxExtent.z -= 0.01f;
            }
        }

        Vector3 halfExtents = _BoxExtent;

        // ShadowObject must be assigned. While grounded, the shadow sits at the entity's own
        // position.
        if (IsGrounded)
        {
            ShadowObject.SetActive( true );
            ShadowObject.transform.position = transform.position;
        }
        else 
        {
            // The cast starts at the collider center with the cached half extents, uses the
            // entity's rotation and ignores triggers.
            _LastRaycastShadowHit = Physics.BoxCast(center, 
                halfExtents, 
                Vector3.down, 
                out _raycastHit_Shadow, 
                transform.rotation, 
                halfShadowHardCodeWidth, 
                (1 << LayerMask.NameToLayer("Default")), 
                QueryTriggerInteraction.Ignore
                );

            if (_raycastHit_Shadow.collider == null)
            {
                if(!PermanentShadow)
                {
                    ShadowObject.SetActive(false);
                }
            }
            else
            {
                ShadowObject.SetActive(true);

                ShadowObject.transform.position = transform.position;
                ShadowObject.transform.SetY(_raycastHit_Shadow.point.y);
            }
        }
    }

    [BoxGroup("Misc")]
    [SerializeField]
    protected bool PermanentShadow;

    [BoxGroup("References")]
    [SerializeField]
    protected GameObject AvatarObject;
    [BoxGroup("References")]
    [SerializeField]
    public GameObject ShadowObject;

    #region Grab & Thrown
    /// <summary>
    /// Passed to the AnimMover constructor in CallAwake.
    /// </summary>
    [BoxGroup("References")]
    [SerializeField]
    protected AnimMoverTag AnimMoverTag;

    [BoxGroup("References")]
    public Transform PickupAttach;

    /// <summary>
    /// Passed to Puppet.SuccessfulGrab; nothing in this class sets it.
    /// </summary>
    protected bool _SuccessGrab_FromBehind;

    /// <summary>
    /// Closest registered entity whose team differs from this one, as reported by the manager.
    /// </summary>
    public CombatEntity GetEnemyTarget()
    {
        return CombatEnitityMainManager.GetInstance(true).GetCombatEnitityByClosest_Excluding(this.transform.position, false, this.Team.TeamType);
    }

    /// <summary>
    /// A grab succeeds only when all of these hold: the victim is groggy, grounded, standing and
    /// not already in a grab, and within the Z tolerance; the grabber is not in hit pause or a grab
    /// itself; and the two have opposite facing signs. The victim is then stored as
    /// LastHitBy_NonKnockdown before the grab starts.
    /// </summary>
    public virtual void AttemptGrab(CombatEntity victim)
    {
        if (!victim.IsGroggy)
        {
            return;
        }

        if (!victim.IsGrounded)
        {
            return;
        }
        if (victim.IsLying)
        {
            return;
        }
        if (victim.Puppet.InPuppet)
        {
            return;
        }
        
        if (!(Mathf.Abs(this.transform.position.z - victim.transform.position.z) <= ZDiffHitTolerance))
        {
            return;
        }

        if(PauseOnHit.IsPaused)
        {
            return;
        }

        if(Puppet.IsMaster || Puppet.IsSlave)
        {
            return;
        }

        if (Facing.FacingSign == victim.Facing.FacingSign)
        {
            return;
        }

        LastHitBy_NonKnockdown = victim;
        SuccessfulGrab(victim);
    }

    /// <summary>
    /// This entity is the one sent flying, and victim is whoever it collides with. The victim is
    /// knocked down only if this entity can be hit and the victim is standing and free. The victim
    /// must also not be mid hit, throw, blownback or knockdown, must not be domino-hit already, and
    /// must be on a different team from LastHitBy_NonKnockdown, with CanCauseKnockdownDomino set.
    /// </summary>
    public virtual bool AttemptKnockDownDomino(CombatEntity victim)
    {
        bool bCanKnockDown = false;
        if(victim == null)
        {
            return false;
        }

        if(!CanGetHit())
        {
            return false;
        }

        if (
            !victim.IsLying &&
            victim != this &&
            !victim.Fsm.IsCurrentState<EnemyGetHit>() &&
            !victim.Fsm.IsCurrentState<PlayerGetHit>() &&
            !victim.Fsm.IsCurrentState<PlayerMasterThrow>() &&
            !victim.Fsm.IsCurrentState<EnemyMasterThrow>() &&
            !victim.Puppet.IsSlave &&
            this != null && 
            LastHitBy_NonKnockdown != null &&
            LastHitBy_NonKnockdown != victim && 
            LastHitBy_NonKnockdown.Team != null && 
            victim.Team != null && 
            LastHitBy_NonKnockdown.Team.TeamType != victim.Team.TeamType && 
            CanCauseKnockdownDomino &&
            !victim._CanNotGetHit &&
            !victim._HasBeenHitByKnockDownDomino
            )
        {
            bCanKnockDown = true;
        }

        if(
            victim.Fsm.IsCurrentState<EnemyBlownback>() ||
            victim.Fsm.IsCurrentState<PlayerBlownback >()
            )
        {
            bCanKnockDown = false;
        }

        if (
            victim.Fsm.IsCurrentState<EnemyKnockdown>() ||
            victim.Fsm.IsCurrentState<PlayerKnockdown>()
            )
        {
            bCanKnockDown = false;
        }

        {
            // Any hit id recorded by both entities cancels the knockdown, so two entities hit by
            // the same attack cannot topple each other.
            List<int> victimHitIdList = victim.VictimReaction.GetListHitID();
            if(victimHitIdList != null && victimHitIdList.Count > 0)
            {
                List<int> myHitIdList = this.VictimReaction.GetListHitID();
                if(myHitIdList != null && myHitIdList.Count > 0)
                {
                    for(int i=0; i<victimHitIdList.Count; i++)
                    {
                        int curVictimHitId = victimHitIdList[i];
                        if(myHitIdList.Contains(curVictimHitId))
                        {
                            Debug.LogFormat("Contain Same Hit ID for knockdown . {0}", curVictimHitId);
                            bCanKnockDown = false;
                            break;
                        }
                    }
                }
            }
        }

        if (bCanKnockDown)
        {
            SuccessfulKnockDownDomino(victim);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Plays the grab sound, links master and slave through Puppet, then calls the victim's Grabbed
    /// hook.
    /// </summary>
    protected virtual void SuccessfulGrab(CombatEntity victim)
    {
        RCGAudio.instance.PlayOneShot("event:/SFX/player/global/grab", transform.position);

        Puppet.SuccessfulGrab(this, victim, _SuccessGrab_FromBehind);
        victim.Grabbed();
    }

    public bool _HasBeenHitByKnockDownDomino { get; set; }

    /// <summary>
    /// Builds a zero-damage, zero-stun hit. NPCs take it through DamageEvent, which still runs
    /// armor and the normal reaction. Everyone else gets a knockdown with a push of (20, 9) in the
    /// stand, air and puppet slots and a whiff when grounded. That hit goes through GetHit and
    /// leaves stamina untouched.
    /// </summary>
    protected virtual void SuccessfulKnockDownDomino(CombatEntity victim)
    {
        DamageInfo _DamageInfo = new DamageInfo(this, 0, 0f);
        _DamageInfo.DamageAmount = 0;
        _DamageInfo.StunAmount = 0f;

        NPCEntity npcEntity = victim as NPCEntity;
        if (npcEntity != null)
        {
            victim.DamageEvent(_DamageInfo);
            return;
        }


        Vector2 _KnockdownForce = new Vector2(20, 9);
        _DamageInfo.StandReaction.ReactionType = ReactionType.Knockdown;
        _DamageInfo.StandReaction.PushImpulse = _KnockdownForce;
        _DamageInfo.StandReaction.HorizontalDrag = -1f;
        _DamageInfo.StandReaction.ForceFacing = true;
        _DamageInfo.StandReaction.FlippedFacing = false;
        _DamageInfo.StandReaction.FacingTargetObject = null;
        _DamageInfo.StandReaction.VFXPlayAtVictim = null;
        _DamageInfo.StandReaction.HitSFX = null;

        _DamageInfo.InAirReaction.ReactionType = ReactionType.Knockdown;
        _DamageInfo.InAirReaction.PushImpulse = _KnockdownForce;
        _DamageInfo.InAirReaction.HorizontalDrag = -1f;
        _DamageInfo.InAirReaction.ForceFacing = true;
        _DamageInfo.InAirReaction.FlippedFacing = false;
        _DamageInfo.InAirReaction.FacingTargetObject = null;
        _DamageInfo.InAirReaction.VFXPlayAtVictim = null;
        _DamageInfo.InAirReaction.HitSFX = null;

        _DamageInfo.GroundedReaction.ReactionType = ReactionType.Whiff;
        _DamageInfo.GroundedReaction.PushImpulse = _KnockdownForce;
        _DamageInfo.GroundedReaction.HorizontalDrag = -1f;
        _DamageInfo.GroundedReaction.ForceFacing = true;
        _DamageInfo.GroundedReaction.FlippedFacing = false;
        _DamageInfo.GroundedReaction.FacingTargetObject = null;
        _DamageInfo.GroundedReaction.VFXPlayAtVictim = null;
        _DamageInfo.GroundedReaction.HitSFX = null;

        _DamageInfo.InPuppetReaction.ReactionType = ReactionType.Knockdown;
        _DamageInfo.InPuppetReaction.PushImpulse = _KnockdownForce;
        _DamageInfo.InPuppetReaction.HorizontalDrag = -1f;
        _DamageInfo.InPuppetReaction.ForceFacing = true;
        _DamageInfo.InPuppetReaction.FlippedFacing = false;
        _DamageInfo.InPuppetReaction.FacingTargetObject = null;
        _DamageInfo.InPuppetReaction.VFXPlayAtVictim = null;
        _DamageInfo.InPuppetReaction.HitSFX = null;

        // The victim's previous domino flag becomes the knockdown-attempt argument, which mutes
        // the hit sound in GetHit when set. The flag is then set, and AttemptKnockDownDomino
        // refuses this victim until something clears it.
        bool bIsKnockDownAttemp = _HasBeenHitByKnockDownDomino;
        victim.GetHit(_DamageInfo, bIsKnockDownAttemp);
        victim._HasBeenHitByKnockDownDomino = true;
    }

    protected virtual void Grabbed()
    {
    }

    public virtual void Thrown()
    {
    }
    /// <summary>
    /// Ends the grab with Break(false); DamageEvent uses Break(true) when a holder is hit.
    /// </summary>
    public virtual void ThrowBreak()
    {
        Puppet.Break(false);
    }
    /// <summary>
    /// Called on the slave at launch, and the master's current move must be a throw. The slave is
    /// swept to the animation tag position, then takes throw damage while Puppet.Master is still
    /// linked for the DamageInfo lookup. It stores the throw's ground-hit screen-shake setting and
    /// only then breaks the puppet link.
    /// </summary>
    public virtual void ThrowLaunch()
    {
        ThrowMoveDescription m = Puppet.Master.CurrentMove as ThrowMoveDescription;
        if (m == null)
        {
            UnityEngine.Debug.LogError("Missing ThrowMoveDescription");
            return;
        }

        if (!m.SlaveMoveName.Contains("SlaveKickToss") && m.SlaveMoveName.Contains("SlaveKyokoAirThrow"))
        {
        }

        Sweep(this.AnimMover.TagPostion() - transform.position);
        DamageEvent_ThrowPuppet(m);
        _ScreenShakeOnBlownbackBounce = m._SlaveScreenShakeWhenHitGround;
        Puppet.Break(false);
    }

    #endregion
    #region Interaction
    public bool _Groggy_DoNotGoToBeg { get; set; }

    void Fire_IsLyingChanged()
    {
        if (this is EnemyEnitity)
        {
            (this as EnemyEnitity).SetDebugText(12, true);
        }

        if (mAction_IsLyingChange != null)
        {
            // Listeners receive the new IsLying value.
            mAction_IsLyingChange(IsLying);

            if (this is EnemyEnitity)
            {
                (this as EnemyEnitity).SetDebugText(9, true);
            }
        }
    }


    public System.Action<bool> mAction_IsLyingChange;

    /// <summary>
    /// With a Rigidbody, a sweep test shortens the move to the first hit, and MovePosition applies
    /// it: a move of 2 along x with a hit at 0.5 moves only 0.5. Without a Rigidbody,
    /// Transform.Translate moves in local space.
    /// </summary>
    public void Sweep(Vector3 vector)
    {
        if (Rigidbody)
        {
            RaycastHit hit;
            if (Rigidbody.SweepTest(vector, out hit, vector.magnitude, QueryTriggerInteraction.Ignore))
            {
                vector = vector.normalized * hit.distance;
            }
            Rigidbody.MovePosition(transform.position + vector);
        }
        else
        {
            transform.Translate(vector);
        }
    }

    public void SetNavigationBreakout(NavigationBreakout.BreakoutType breakoutType)
    {
        NavigationBreakout.AllowBreakout(breakoutType);
    }

    public void AnimationEventSetLying()
    {
        SetIsLying(true);
    }

    public bool DoesAnimNameMatchAnimatorStateInfo()
    {
        // These animator queries all read CurrentAnimLayer, the layer PlayAnimation last chose.
        AnimatorStateInfo currentState = Animator.GetCurrentAnimatorStateInfo(CurrentAnimLayer);

        return currentState.IsName(CurrentAnimName);
    }

    public bool IsAnimFinished()
    {
        return Animator.IsAnimFinished(CurrentAnimLayer);
    }

    public float GetPercentIntoTheAnimation()
    {
        return Animator.CurrentNormalizeTime(CurrentAnimLayer);
    }

    public float GetAnimDuration()
    {
        return Animator.CurrentTime(CurrentAnimLayer);
    }

    public void SetToAnimTagPosition()
    {
        // Snaps to the animation tag position only while AnimMover is active.
        if (AnimMover.IsActive)
        {
            Sweep(AnimMover.TagPostion() - transform.position);
        }
    }

    public void SetToAnimTagPositionIgnoreActive()
    {
        // Snaps regardless of AnimMover being active and stores the new old position, so the next
        // GetOffset starts from here.
        Sweep(AnimMover.TagPostion() - transform.position);
        AnimMover.UpdateOldPosition();
    }

    public void SetToNewPosition(Vector3 newPositionOffset)
    {
        // The X offset is mirrored by facing: (1, 0, 0) with a facing sign of -1 becomes (-1, 0,
        // 0).
        newPositionOffset.x *= Facing.FacingSign;
        Sweep(newPositionOffset);
    }

    /// <summary>
    /// The default int.MaxValue makes the current animation absorb every hit until the value is set
    /// again.
    /// </summary>
    public void SetToAnimArmorHitPoint(int inArmorHitPoint = int.MaxValue)
    {
        ArmorHitPoint_DuringAnimation = inArmorHitPoint;
    }
    public void SetArmorHitPointOverall(int inArmorHitPoint)
    {
        ArmorHitPoint_Overall = inArmorHitPoint;
    }

    /// <summary>
    /// Sets the overall armor cap and restarts the regen countdown. When asked, it also refills
    /// overall armor to the new cap.
    /// </summary>
    public void SetArmorHitPoint_Max(int inArmorHitPoint, bool bSetToMax = false)
    {
        ArmorPoint_Max = inArmorHitPoint;
        AddOneArmorPointAtIntervalCountdown = AddOneArmorPointAtInterval;
        if (bSetToMax)
        {
            ArmorHitPoint_Overall = ArmorPoint_Max;
        }
    }

    /// <summary>
    /// Spends one armor point per hit, from the animation pool first. Example: 1 animation point
    /// and 2 overall points absorb three hits, and the fourth reaches stamina. An absorbed hit
    /// still notifies the attacker, flashes the sprite unless a flash is running, plays the armor
    /// sound and restarts the regen countdown. A true return tells DamageEvent to stop.
    /// </summary>
    public bool DamageEvent_HitArmor(IAttacking attacker, DamageInfo damageInfo)
    {
        bool bWeGiveDamageToAttacker = false;
        if (ArmorHitPoint_DuringAnimation > 0)
        {
            ArmorHitPoint_DuringAnimation--;
            bWeGiveDamageToAttacker = true;
        }
        else if (ArmorHitPoint_Overall > 0)
        {
            ArmorHitPoint_Overall--;
            bWeGiveDamageToAttacker = true;
        }

        if (bWeGiveDamageToAttacker)
        {
            attacker.HitSomething(this, damageInfo);

            if (Coroutine_ArmorFlash == null)
            {
                Coroutine_ArmorFlash = StartCoroutine(ArmorFlash());
            }

            if (!string.IsNullOrEmpty(GetHit_Armor))
            {
                RCGAudio.instance.PlayOneShot(GetHit_Armor, this.transform.position);
            }

            AddOneArmorPointAtIntervalCountdown = AddOneArmorPointAtInterval;
            return true;
        }
        else
        {
            return false;
        }
    }

    IEnumerator CoArmorRegen()
    {
        while (true)
        {
            if (ArmorHitPoint_Overall < ArmorPoint_Max)
            {
                AddOneArmorPointAtIntervalCountdown -= Time.deltaTime;

                if (AddOneArmorPointAtIntervalCountdown <= 0)
                {
                    ArmorHitPoint_Overall++;
                    AddOneArmorPointAtIntervalCountdown = AddOneArmorPointAtInterval;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Off unless CheckForNearbyOtherTeams is set. Looks only at the closest other-team entity and
    /// tests a box of 2 units per axis with strict bounds: an offset of (1.5, 0, 1.9) is near,
    /// while 2.0 on any axis is not.
    /// </summary>
    public virtual bool IsNearOtherTeam()
    {
        if (!CheckForNearbyOtherTeams)
        {
            return false;
        }

        Vector3 thisPosition = this.transform.position;
        CombatEntity en = CombatEnitityMainManager.GetInstance(true).GetCombatEnitityByClosest_Excluding(thisPosition, false, this.Team.TeamType);
        if (en != null)
        {
            Vector3 otherPosition = en.transform.position;
            
            float xThreshold = 2.0f;
            float yThreshold = 2.0f;
            float zThreshold = 2.0f;

            Vector3 dif = otherPosition - thisPosition;
            if(Mathf.Abs(dif.x) < xThreshold && Mathf.Abs(dif.y) < yThreshold && Mathf.Abs(dif.z) < zThreshold)
            {
                return true;
            }
        }

        
        return false;
    }
    /// <summary>
    /// No interaction while entering or leaving a door, dead, lying, airborne, or in a grab.
    /// </summary>
    public virtual bool CanInteract()
    {
        if(Fsm != null)
        {
            if(Fsm.IsCurrentState<VALLARIA.PlayerEnterDoor>())
            {
                return false; 
            }
            if (Fsm.IsCurrentState<VALLARIA.PlayerLeaveDoor>())
            {
                return false;
            }
        }

        return !(IsDead || IsLying || !IsGrounded || Puppet.InPuppet);
    }

    /// <summary>
    /// Used often by interactables which attach the object to this entity.
    /// </summary>
    /// <param name="pickupObject">The object to attach</param>
    public virtual void OnCatchObject(PickupObject pickupObject)
    {
        // The catch sound plays at the world origin; the pickup is then assigned through the
        // PickupObject setter.
        if (!string.IsNullOrEmpty(CatchObjectSfx))
        {
            RCGAudio.instance.PlayOneShot(CatchObjectSfx, new Vector3());
        }

        PickupObject = pickupObject;
    }

    public virtual void OnPickupObject(PickupObject pickupObject)
    {
        PickupObject = pickupObject;
    }

    public virtual void SceneTransitionPickup(PickupObject pickupObject)
    {
        PickupObject = pickupObject;
    }

    public virtual void AttachPickup()
    {
        PickupObject.Attach();
    }

    public virtual void ThrowPickup()
    {
        ThrowPickup(false);
    }

    /// <summary>
    /// Requires a carried object. The object is pulled out of walls before Throw, so it does not
    /// start inside geometry, and is then cleared. isGroggy is always false on this path.
    /// </summary>
    public virtual void ThrowPickup(bool fromBlockPushedByPlayer)
    {
        //the false value is if it's groggy caused by throwing an item
        bool isGroggy = false;

        MovePickupObjectIfTooCloseToWallAtThrow();
        MovePickupObjectIfTooCloseToWallAtThrow_BackAndFront();

        PickupObject.Throw(fromBlockPushedByPlayer, isGroggy);

        PickupObject = null;
    }

    /// <summary>
    /// Keeps a thrown or dropped object out of walls along X. If a Default-layer wall lies between
    /// the carrier's X and the object, the object is first pulled back to the carrier's X. Then it
    /// probes past each side by half its width plus AwayFromWallAtThrow and, on a hit, sits that
    /// far from the wall, checking the forward side first.
    /// </summary>
    private void MovePickupObjectIfTooCloseToWallAtThrow()
    {

        Vector3 newPosition = PickupObject.transform.position;
        Vector3 thisPosition = newPosition;
        thisPosition.x = transform.position.x;
        int mask = (1 << LayerMask.NameToLayer("Default"));


        Bounds mBounds = PickupObject.Collider.bounds;
        Vector3 mExtents;
        {
            Vector3 dif0 = mBounds.max - PickupObject.transform.position;
            Vector3 dif1 = mBounds.min - PickupObject.transform.position;
            // Half size measured from the pivot rather than the center, taking the larger side, so
            // an off-center pivot is covered: bounds from x -0.3 to 0.5 around a pivot at 0 give
            // 0.5.
            mExtents = new Vector3(Mathf.Max(Mathf.Abs(dif0.x), Mathf.Abs(dif1.x)), Mathf.Max(Mathf.Abs(dif0.y), Mathf.Abs(dif1.y)), Mathf.Max(Mathf.Abs(dif0.z), Mathf.Abs(dif1.z)));
        }
        if (Physics.Linecast(thisPosition, newPosition, mask))
        {
            PickupObject.transform.position = thisPosition;
        }

        float fAwayFromWallAtThrow = PickupObject.AwayFromWallAtThrow;
        Vector3 _Forward = PickupObject.transform.position;
        _Forward.x += mExtents.x + fAwayFromWallAtThrow;
        Vector3 _Backward = PickupObject.transform.position;
        _Backward.x -= mExtents.x + fAwayFromWallAtThrow;

        RaycastHit hit;
        // Example: a wall hit at x 10 with half width 0.5 and margin 0.2 places the object at x
        // 9.3. The new position also takes its Y and Z from the hit point.
        if (Physics.Linecast(PickupObject.transform.position, _Forward, out hit, mask))
        {
            Vector3 randPose = hit.point;
            randPose.x -= mExtents.x + fAwayFromWallAtThrow;
            PickupObject.transform.position = randPose;
        }
        else if (Physics.Linecast(PickupObject.transform.position, _Backward, out hit, mask))
        {
            Vector3 randPose = hit.point;
            randPose.x += mExtents.x + fAwayFromWallAtThrow;
            PickupObject.transform.position = randPose;
        }
    }

    /// <summary>
    /// Shared hit buffer for the Z wall checks; hits beyond 32 are not reported.
    /// </summary>
    private RaycastHit[] _WallCheck_hitResult = new RaycastHit[32];

    /// <summary>
    /// Same idea along Z. One box cast goes from the back face toward +Z, then one from the front
    /// face toward -Z, each reaching half the depth plus 0.1. A wall hit moves the object to sit
    /// half its depth plus 0.05 short of the wall, but only when it is past that point now. The new
    /// position also takes X and Y from the hit point.
    /// </summary>
    private void MovePickupObjectIfTooCloseToWallAtThrow_BackAndFront()
    {
        Bounds bounds = PickupObject.Collider.bounds;
        Vector3 _Center = bounds.center;
        Vector3 _Front = _Center;
        _Front.z -= bounds.extents.z;
        int rayCastHitCount = 0;
        rayCastHitCount = Physics.BoxCastNonAlloc
            (
            _Front,
            bounds.extents,
            Vector3.forward,
            _WallCheck_hitResult,
            Quaternion.identity,
            bounds.extents.z + 0.1f,
            LayerMask.GetMask("Default")
            );
        for (int i = 0; i < rayCastHitCount; i++)
        {
            // A zero distance with a zero point is how Unity reports a shape that already
            // overlapped at the start of the cast; such hits are skipped.
            if (_WallCheck_hitResult[i].distance <= 0 && _WallCheck_hitResult[i].point == Vector3.zero)
            {
                continue;
            }
            else
            {
                Vector3 finalPosition = _WallCheck_hitResult[i].point;
                finalPosition.z -= bounds.extents.z + 0.05f;

                // Example: a hit at z 4 with half depth 0.3 gives 3.65, so an object at z 3.8
                // moves there while one at 3.5 stays.
                if (PickupObject.transform.position.z > finalPosition.z)
                {
                    PickupObject.transform.position = finalPosition;
                }
            }
        }

        _Front = _Center;
        _Front.z += bounds.extents.z;
        rayCastHitCount = Physics.BoxCastNonAlloc
            (
            _Front,
            bounds.extents,
            Vector3.back,
            _WallCheck_hitResult,
            Quaternion.identity,
            bounds.extents.z + 0.1f,
            LayerMask.GetMask("Default")
            );
        for (int i = 0; i < rayCastHitCount; i++)
        {
            if (_WallCheck_hitResult[i].distance <= 0 && _WallCheck_hitResult[i].point == Vector3.zero)
            {
                continue;
            }
            else
            {
                Vector3 finalPosition = _WallCheck_hitResult[i].point;
                finalPosition.z += bounds.extents.z + 0.05f;

                if (PickupObject.transform.position.z < finalPosition.z)
                {
                    PickupObject.transform.position = finalPosition;
                }
            }
        }
    }

    public bool IsCarryingPickupObject()
    {
        return this.PickupObject != null;
    }

    public bool IsCarryingHeavyPickupObject()
    {
        // Heavy only counts while something is carried.
        return IsCarryingPickupObject() && PickupObject.IsHeavy;
    }

    public virtual void RemovePickup()
    {
        if (this.PickupObject != null)
        {
            this.PickupObject.OnCombatEntityRemove();
        }
    }

    public virtual bool CanSwingPickup()
    {
        return IsCarryingPickupObject() && PickupObject.CanSwing;
    }

    public virtual bool QuickHeavySpecialPerformThrow()
    {
        return IsCarryingHeavyPickupObject() && this.PickupObject.QuickHeavySpecialPerformThrow;
    }

    #endregion

    #region Invincible
    /// <summary>
    /// Each call restarts the invincibility window: hits are refused, the timer resets, and the
    /// flash timer starts full so the first running frame toggles at once. For players, the frill
    /// bra effect can change the duration. A running blink coroutine is reused rather than
    /// restarted.
    /// </summary>
    public void StartInvincible()
    {
        _CanNotGetHit = true;
        mInvincibleTime = 0f;
        mInvincibleFlashTime = Invincible_FlashDuration;
        _Invincible_Duration_ToUse = Invincible_Duration;

        //Change Training here for frillybra
        Player player = this as Player;
        if (player != null)
        {
            PlayerEquipEffectManager.Instance.FrillBraEffect(PlayerManager.Instance.Players[player.PlayerID].ClassNameToPlayerCharacter, ref _Invincible_Duration_ToUse);
        }
        if (_Co_Invincible == null)
        {
            _Co_Invincible = StartCoroutine(Invincible());
        }
    }
    private Coroutine _Co_Invincible;
    private float mInvincibleTime;
    [BoxGroup("Invincible")]
    [SerializeField]
    private float Invincible_Duration = 1f;
    private float _Invincible_Duration_ToUse = 1f;

    [BoxGroup("Invincible")]
    [SerializeField]
    private float Invincible_FlashDuration = 0.1f;

    private float mInvincibleFlashTime;
    /// <summary>
    /// Waits one frame and captures the sprite color, then toggles between clear and that color
    /// every flash interval until the duration has passed and the sprite is visible again. Example:
    /// a 1 s duration with a 0.1 s interval gives about ten toggles. Entering a door ends it early;
    /// either way hits are allowed again and the color restored.
    /// </summary>
    private IEnumerator Invincible()
    {
        yield return null;
        Color startColor = CharacterSprite.color;

        while (mInvincibleTime <= _Invincible_Duration_ToUse || CharacterSprite.color == Color.clear)
        {
            if (this is Player && Fsm.IsCurrentState<PlayerEnterDoor>())
            {
                break;
            }

            mInvincibleTime += Time.deltaTime;
            mInvincibleFlashTime += Time.deltaTime;

            if (mInvincibleFlashTime >= Invincible_FlashDuration)
            {
                if (CharacterSprite.color == Color.clear)
                {
                    SetAllSpriteColor(startColor);
                }
                else
                {
                    SetAllSpriteColor(Color.clear);
                }

                // Subtracting rather than zeroing keeps the leftover time, so toggles stay on the
                // interval despite uneven frames.
                mInvincibleFlashTime -= Invincible_FlashDuration;
            }

            yield return null;
        }

        _CanNotGetHit = false;
        SetAllSpriteColor(startColor);
        _Co_Invincible = null;
    }

    /// <summary>
    /// Applies the color to the body, hand and weapon sprites so they blink together.
    /// </summary>
    void SetAllSpriteColor(Color inColor)
    {
        if(CharacterSprite != null)
        {
            CharacterSprite.color = inColor;
        }
        if(_SpriteHand != null)
        {
            _SpriteHand.color = inColor;
        }
        if(_SpriteWeapon != null)
        {
            _SpriteWeapon.color = inColor;
        }
    }

    /// <summary>
    /// DOTween fades of the body, weapon, hand and shadow sprites over the same time. The callback
    /// is attached only to the body tween. ShadowObject needs a SpriteComponent.
    /// </summary>
    public void Fade(float endValue, float time, DG.Tweening.TweenCallback callback = null)
    {
        DG.Tweening.Tweener tween = CharacterSprite.DOFade(endValue, time);
        if(callback != null)
        {
            tween.OnComplete(callback);
        }
        if(_SpriteWeapon !=null)
        {
            _SpriteWeapon.DOFade(endValue, time);
        }
        if (_SpriteHand != null)
        {
            _SpriteHand.DOFade(endValue, time);
        }

        //shadow Object
        ShadowObject.GetComponent<RalleLio.SpriteComponent>().DOFade(endValue, time);
    }
    #endregion

    #region Weapon
    [BoxGroup("Weapons")]
    [SerializeField]
    protected RalleLio.SpriteComponent _SpriteWeapon;
    [BoxGroup("Weapons")]
    [SerializeField]
    protected RalleLio.SpriteComponent _SpriteHand;
    [BoxGroup("Weapons")]
    [SerializeField]
    private VALLARIA.SpriteFlashOnWeaponOnLastHit _SpriteFlashOnWeaponOnLastHit;

    /// <summary>
    /// Static and shared by every entity; CallAwake loads it once.
    /// </summary>
    private static GameObject _damageTextPrefab;
    private Material _defaultWeaponSpriteMaterial;

    /// <summary>
    /// Batches weapon hits. The first hit in a frame schedules one OnHitOthers call at the end of
    /// the frame, and further hits that frame are ignored. Only a carried Weapon counts.
    /// </summary>
    protected void WeaponHitThisFrame()
    {
        if(!_WeaponHitThisFrame)
        {
            StartCoroutine(CoWaitTilEndOfFrameThenDoHit());
        }
    }

    bool _WeaponHitThisFrame = false;
    IEnumerator CoWaitTilEndOfFrameThenDoHit()
    {
        
        Weapon weapon = this.PickupObject as Weapon;
        if (weapon != null)
        {
            _WeaponHitThisFrame = true;
            
            yield return new WaitForEndOfFrame();
            _WeaponHitThisFrame = false;

            bool bWeaponBreak = weapon.OnHitOthers();
            yield break;
        }
        yield break;
    }
    #endregion


    #region Falling Into the Pits
    public Vector3 _FallIntoPit_LastKnownOnGroundLocation;

    private float PitCheckX = 1f;
    private float PitCheckZ = 0.2f;

    public float _Screenlock_OutsideTimer;
    public float _TimeInFallState;


    // Player should look at this
    public virtual void FallIntoPit(float fDelayBeforeRespawning = 0f, int nDamage = 0)
    {
        // Teleports back to the last known ground point, then starts invincibility.
        transform.position = _FallIntoPit_LastKnownOnGroundLocation;
        StartInvincible();
    }


    /// <summary>
    /// Runs in LateUpdate. Besides drawing the respawn point in the Scene view, it counts down the
    /// three VFX cooldowns, never below zero.
    /// </summary>
    void Update_LastStandingLocation()
    {
        UnityEngine.Debug.DrawRay(_FallIntoPit_LastKnownOnGroundLocation, Vector3.up, UnityEngine.Color.magenta);

        if (this as Player && IsGrounded)
        {
        }

        _jumpTimer = Mathf.Max(_jumpTimer - Time.deltaTime, 0f);
        _dashTimer = Mathf.Max(_dashTimer - Time.deltaTime, 0f);
        _landTimer = Mathf.Max(_landTimer - Time.deltaTime, 0f);
    }

    bool Helper_DetectAroundForPits()
    {
        if (
            !Fsm.IsCurrentState<PlayerIdle>() &&
            !Fsm.IsCurrentState<PlayerWalk>() &&
            !Fsm.IsCurrentState<PlayerRun>() &&
            !Fsm.IsCurrentState<PlayerObjectCarryIdle>() &&
            !Fsm.IsCurrentState<PlayerObjectCarryWalk>() &&
            !Fsm.IsCurrentState<PlayerObjectCarryRun>()
           )
        {
            return true;
        }


        Vector3 _Velocity = this.EntityPhysics.Velocity;

        if (Helper_PitCheck(this.transform.position, 0, 0))
        {
            return true;
        }
        if (Helper_PitCheck(this.transform.position, _Velocity.x, 0))
        {
            return true;
        }
        if (Helper_PitCheck(this.transform.position, 0, _Velocity.z))
        {
            return true;
        }
        if (Helper_PitCheck(this.transform.position, _Velocity.x, _Velocity.z))
        {
            return true;
        }

        return false;
    }
    bool Helper_PitCheck(Vector3 originalPosition, float fDirectionX, float fDirectionZ)
    {
        float megaSphereCheck = 9999f;
        originalPosition.y += 0.5f;
        RaycastHit hit;
        hit = new RaycastHit();

        if (Mathf.Abs(fDirectionX) > 0.05f)
        {
            float sign = 1;
            if(fDirectionX < 0.0f)
            {
                sign = -1;
            }
            originalPosition.x += PitCheckX * 2 * sign;
        }

        if (Mathf.Abs(fDirectionZ) > 0.05f)
        {
            float sign = 1;
            if (fDirectionZ < 0.0f)
            {
                sign = -1;
            }
            originalPosition.z += PitCheckZ * 2 * sign;
        }

        Physics.Raycast(originalPosition, Vector3.down, out hit, megaSphereCheck, 1 << UnityEngine.LayerMask.NameToLayer("DetectEntity") | 1 << UnityEngine.LayerMask.NameToLayer("Default"));
        if (hit.collider != null)
        {

            VALLARIA.Pit sobj = hit.collider.gameObject.GetComponent<VALLARIA.Pit>();
            if (sobj != null)
            {
                return true;
            }

            VALLARIA.DoorTrigger_Normal sobj2 = hit.collider.gameObject.GetComponent<VALLARIA.DoorTrigger_Normal>();
            if (sobj2 != null)
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    #region Weapon Anims

    /// <summary>
    /// Subclass hook; returns null here.
    /// </summary>
    public virtual GameObject GetVFX_HitSpeckAtVictim_Override()
    {
        return null;
    }

    #region Weapon Animator
    string _lastSetWeaponActionType = string.Empty;
    public string GetAnimationForWeaponLast()
    {
        return _lastSetWeaponActionType;
    }
    /// <summary>
    /// Drives animator layer 1. It records the action, restores the default weapon material, and
    /// for an empty action turns the layer off and plays EmptyStartState. Otherwise the held
    /// weapon's data sets the OneHandedWeaponAttack blend value, and the state ClassName +
    /// "SingleWeapon" + action plays: action "Swing" plays "&lt;ClassName&gt;SingleWeaponSwing".
    /// Without a weapon sprite only the action is recorded.
    /// </summary>
    public void SetAnimationForWeapon(string szActionType = "")
    {
        _lastSetWeaponActionType = szActionType;

        if (_SpriteWeapon == null)
        {
            return;
        }

        _SpriteWeapon.material = _defaultWeaponSpriteMaterial;

        if (string.IsNullOrEmpty(szActionType))
        {
            Animator.SetLayerWeight(1, 0.0f);
            Animator.Play("EmptyStartState", 1);
            RefreshAnimator();
        }
        else
        {
            VALLARIA.Weapon_OneHanded _Weapon_OOS = this.PickupObject as VALLARIA.Weapon_OneHanded;
            if (_Weapon_OOS != null)
            {
                VALLARIA.Data_WeaponItem_OOS dataOOS = _Weapon_OOS.GetWeaponDataAsOOS();
                if (dataOOS != null)
                {
                    float fBlendValue = dataOOS.GetBlendTreeNumber();

                    Animator.SetLayerWeight(1, 1.0f);
                    Animator.SetFloat("OneHandedWeaponAttack", fBlendValue);

                    Animator.Play(string.Format("{0}SingleWeapon{1}", this.ClassName, szActionType), 1);
                }
            }


            VALLARIA.Weapon_TwoHandedOverhead _Weaopn_THS = PickupObject as VALLARIA.Weapon_TwoHandedOverhead;
            if (_Weaopn_THS != null)
            {
                VALLARIA.Data_WeaponItem_THS dataTHS = _Weaopn_THS.GetWeaponDataAsTHS();

                if (dataTHS != null)
                {
                    float fBlendValue = dataTHS.GetBlendTreeNumber();

                    Animator.SetLayerWeight(1, 1.0f);
                    Animator.SetFloat("OneHandedWeaponAttack", fBlendValue);

                    Animator.Play(string.Format("{0}SingleWeapon{1}", this.ClassName, szActionType), 1);
                }


                //Extra for enemy body weapon
                {
                    // An enemy used as a weapon lends its sprite material to the weapon sprite.
                    if(_Weaopn_THS as Weapon_EnemyBody)
                    {
                        Weapon_EnemyBody meat = (Weapon_EnemyBody)_Weaopn_THS;
                        _SpriteWeapon.material = meat.CombatEntity_TheWeapon.CharacterSprite.material;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Animation event: a swing with an enemy-body weapon damages the enemy being held.
    /// </summary>
    public void _ANIMATION_Weapon_EnemyBody_Damage()
    {
        Weapon_EnemyBody CE_WeaponEnemyBody = PickupObject as Weapon_EnemyBody;
        if(CE_WeaponEnemyBody != null)
        {
            CE_WeaponEnemyBody.DamageEnemyOnSwing();
        }
    }
    #endregion

    private bool _CanBeUseAsWeapon = true;
    private VALLARIA.Weapon_EnemyBody_Controller _WeaponEnemybodyController;

    /// <summary>
    /// Setting false also switches the enemy-body controller off. Setting true leaves it off until
    /// EnableWeaponEnemybodyController is called.
    /// </summary>
    public bool CanBeUseAsWeapon
    {
        set
        {
            _CanBeUseAsWeapon = value;
            if (!_CanBeUseAsWeapon)
            {
                EnableWeaponEnemybodyController(false);
            }
        }
        get
        {
            return _CanBeUseAsWeapon;
        }
    }
    /// <summary>
    /// Enabling is refused while this entity cannot be used as a weapon; disabling goes through
    /// whenever a controller exists.
    /// </summary>
    public void EnableWeaponEnemybodyController(bool bEnable)
    {
        if (bEnable && !_CanBeUseAsWeapon)
        {
            return;
        }

        if (_WeaponEnemybodyController != null)
        {
            _WeaponEnemybodyController.gameObject.SetActive(bEnable);
        }
    }

    #endregion

    #region WallSlide

    public bool _CanWallBounce = true;
    public bool _HighBounceAtWallHit;
    private VALLARIA.WallHit_VFX _WallHit_VFX;

    /// <summary>
    /// When a bounce is allowed, pauses the wall crusher if one is found, then lets the subclass
    /// change state.
    /// </summary>
    public void CheckForWallBounce()
    {
        if (CanWallBounce())
        {
            WallCrusher wallCrusher = this.CounterWallSlide.GetWallCrusher();
            if(wallCrusher!=null)
            {
                wallCrusher.WallHitPause();
            }
            ChangeStateForWallbounce();
        }
    }

    /// <summary>
    /// Requires stamina left and the bounce flag. A facing sign of 1 needs a wall touching on the
    /// left and any other sign a wall on the right; without a Facing, any side counts.
    /// </summary>
    protected virtual bool CanWallBounce()
    {
        if (Stamina <= 0)
        {
            return false;
        }
        if (!_CanWallBounce)
        {
            return false;
        }

        if (Facing != null)
        {

            if (Facing.FacingSign == 1)
            {
                return CounterWallSlide.IsTouchingLeft();
            }
            else
            {
                return CounterWallSlide.IsTouchingRight();
            }
        }

        return CounterWallSlide.IsTouchingSide();
    }

    /// <summary>
    /// Subclasses that use wall bounce must override this; the base only logs an error.
    /// </summary>
    protected virtual void ChangeStateForWallbounce()
    {
        UnityEngine.Debug.LogError("ChangeStateForWallbounce not implemented. please put under child");
    }

    /// <summary>
    /// Push impulses for DoWallKnockdown, the normal one and the high-bounce one.
    /// </summary>
    public Vector2 WallKnockdown = new Vector2(3, 9);
    public Vector2 WallKnockdown_High = new Vector2(3, 15);
    /// <summary>
    /// Turns the entity by the wall normal, builds a zero-damage knockdown and plays it through
    /// VictimReaction. On a high bounce the horizontal push is the X distance from the last
    /// attacker, at least 1: an attacker at x 2 and self at 6.5 give 4.5, while a distance of 0.3
    /// gives 1. Afterwards wall bouncing stays off until something sets _CanWallBounce again.
    /// </summary>
    public virtual void DoWallKnockdown(bool CheckForLastHitBy = true)
    {
        // Facing becomes the negated sign of the wall normal's X, e.g. a normal X of 0.9 gives a
        // facing sign of -1.
        this.Facing.SetFacingFromSign(-(int)(Mathf.Sign(this.SideCollision.Normal.x)));
        DamageInfo _DamageInfo = new DamageInfo(this, 0, 0f);

        _DamageInfo.InAirReaction.ReactionType = ReactionType.Knockdown;

        bool _MakePushImpulseHigher = false;
        DamageInfo finalDamageInfo = this.VictimReaction.GetAttackDamageInfo();
        if(CheckForLastHitBy)
        {
            _MakePushImpulseHigher = WallHit_AreWeUsingHighBounce();
        }
        

        if(!_MakePushImpulseHigher)
        {
            _DamageInfo.InAirReaction.PushImpulse = WallKnockdown;
        }
        else
        {
            _DamageInfo.InAirReaction.PushImpulse = WallKnockdown_High;

            float prevVictimPoz = finalDamageInfo.Attacker.GetGameObject().transform.position.x;
            float nextVictimpoz = transform.position.x;

            float dif = nextVictimpoz - prevVictimPoz;
            _DamageInfo.InAirReaction.PushImpulse.x = Mathf.Abs(dif);
            _DamageInfo.InAirReaction.PushImpulse.x = Mathf.Max(1, _DamageInfo.InAirReaction.PushImpulse.x);
        }

        _DamageInfo.InAirReaction.HorizontalDrag = 0;
        _DamageInfo.InAirReaction.GravityScale = 3;
        _DamageInfo.InAirReaction.ForceFacing = false;
        _DamageInfo.InAirReaction.FlippedFacing = false;


        // All four reaction slots take the in-air reaction, so the knockdown plays the same
        // whatever state the entity is in.
        _DamageInfo.GroundedReaction = _DamageInfo.InAirReaction;
        _DamageInfo.InPuppetReaction = _DamageInfo.InAirReaction;
        _DamageInfo.StandReaction = _DamageInfo.InAirReaction;

        this.VictimReaction.DoReaction(_DamageInfo);


        _CanWallBounce = false;
    }

    /// <summary>
    /// High bounce applies only when the last recorded hit came from another entity and its
    /// reaction type was Blownback_WallBounceHigh.
    /// </summary>
    bool WallHit_AreWeUsingHighBounce()
    {
        
        DamageInfo attackerDamageInfo = this.VictimReaction.GetAttackDamageInfo();
        if (attackerDamageInfo != null)
        {
            if (attackerDamageInfo.Attacker != this)
            {
                ReactionType _eReactionType = this.VictimReaction.GetReactionType(true);
                if (_eReactionType == ReactionType.Blownback_WallBounceHigh)
                {
                    return true;
                }
            }
        }
        
        return false;
    }
        
    [BoxGroup("Vfx")]
    [SerializeField]
    protected GameObject VfxBlockPrefab;

    /// <summary>
    /// VFX and shake size follow the same high-bounce test as DoWallKnockdown.
    /// </summary>
    public void PlayWallHitVFX()
    {
        if(_WallHit_VFX != null)
        {
            bool _HighBounce = this.WallHit_AreWeUsingHighBounce();
            _WallHit_VFX.PlayVFXAndShake(_HighBounce);
        }
    }

    #endregion

    #region Puppet
    /// <summary>
    /// True unless the grab is from behind.
    /// </summary>
    public bool IsMasterIdleFront()
    {
        return !(Puppet.GrabBehind);
    }


    #endregion

    /// <summary>
    /// ThrowLaunch sets this from the throw move.
    /// </summary>
    bool _ScreenShakeOnBlownbackBounce_Hidden;
    public bool _ScreenShakeOnBlownbackBounce
    {
        set
        {
            _ScreenShakeOnBlownbackBounce_Hidden = value;
        }
        get
        {
            return _ScreenShakeOnBlownbackBounce_Hidden;
        }
    }

    /// <summary>
    /// Animation name and layer last chosen by PlayAnimation; combo lookup and the animator queries
    /// read them.
    /// </summary>
    protected string CurrentAnimName;
    protected int CurrentAnimLayer;
    /// <summary>
    /// Velocity contributions for the current physics step; FixedUpdate zeroes it and Move consumes
    /// it.
    /// </summary>
    protected Vector3 FrameVelocity;
    protected CombatMoveOnHit MoveOnHit;
    /// <summary>
    /// While true, LateUpdate clears CounterWallSlide's stored touches every frame.
    /// </summary>
    public bool _doCounterWallSlide = true;

    protected BufferedMove BufferedMove;
    protected GroundCheck GroundCheck;
    public CounterWallSlide CounterWallSlide;
    private MoveDescription _CurrentMove;
    private MoveDescription _PreviousMove;

    /// <summary>
    /// Discards its message; the calls in ValidateHit only label rejection reasons.
    /// </summary>
    private void DebugLog(string szMessage)
    {
    }

    /// <summary>
    /// Animation event whose object parameter must be a GameObject carrying RumbleAttachmentData.
    /// Target All rumbles every controller. Target Self rumbles only this entity's controller, and
    /// only when it has a Player component.
    /// </summary>
    public void RumbleAttachment(AnimationEvent animEvent)
    {
        if (animEvent != null && animEvent.objectReferenceParameter != null)
        {
            RumbleAttachmentData rumbleData = ((GameObject)animEvent.objectReferenceParameter).GetComponent<RumbleAttachmentData>();
            if (rumbleData == null)
            {
                Debug.LogError("No RumbleData for: " + animEvent.animationState.name);
                return;
            }

            if (rumbleData.target == RumbleAttachmentTarget.All)
            {
                Rumble.RumbleAllControllers(rumbleData);
            }
            else if (rumbleData.target == RumbleAttachmentTarget.Self)
            {
                Player player = GetComponent<Player>();
                if (player != null)
                {
                    Rumble.RumbleController(player.PlayerID, rumbleData);
                }
            }
        }
    }

    /// <summary>
    /// True in either knockdown or blownback state, for players and enemies.
    /// </summary>
    public bool IsFlyingDueToKnockDownDockback()
    {
        if (Fsm.IsCurrentState<PlayerKnockdown>())
        {
            return true;
        }
        if (Fsm.IsCurrentState<PlayerBlownback>())
        {
            return true;
        }
        if (Fsm.IsCurrentState<EnemyKnockdown>())
        {
            return true;
        }
        if (Fsm.IsCurrentState<EnemyBlownback>())
        {
            return true;
        }
        return false;
    }

    #region Freeze Time Scale
    private Coroutine _Co_FreezeTimerCheck;
    private Coroutine _Co_FreezeUntilTimeMove;
    private bool _AtPause;

    /// <summary>
    /// Starts the watcher that pins this entity in place while Time.timeScale is zero.
    /// </summary>
    void OnEnable_FreezeTimeScale()
    {
        _Co_FreezeTimerCheck = StartCoroutine(Co_FreezeTimerCheck());
    }

    void OnDisable_FreezeTimeScale()
    {
        if (_Co_FreezeTimerCheck != null)
        {
            StopCoroutine(_Co_FreezeTimerCheck);
            _Co_FreezeTimerCheck = null;
        }
        if (_Co_FreezeUntilTimeMove != null)
        {
            StopCoroutine(_Co_FreezeUntilTimeMove);
            _Co_FreezeUntilTimeMove = null;
        }
    }

    IEnumerator Co_FreezeTimerCheck()
    {
        // Each entity picks one interval of 1 to 5 seconds and polls at it in real time, which
        // keeps running while time is frozen. A freeze coroutine starts only if none is running.
        float fWaitTime = UnityEngine.Random.Range(1f, 5f);
        while (true)
        {
            yield return new WaitForSecondsRealtime(fWaitTime);
            if (Time.timeScale <= 0f && _Co_FreezeUntilTimeMove == null)
            {
                _Co_FreezeUntilTimeMove = StartCoroutine(Co_FreezeUntilTimeMove());
            }
        }
    }

    /// <summary>
    /// Each frame while time is frozen, the position is reset to where the freeze began, and ground
    /// check and physics run with zero delta. Physics state therefore stays current without the
    /// entity moving. The handle is cleared once time resumes.
    /// </summary>
    IEnumerator Co_FreezeUntilTimeMove()
    {
        Vector3 positionToStay = transform.position;
        while (Time.timeScale <= 0f)
        {
            transform.position = positionToStay;
            GroundCheck.Check();
            EntityPhysics.UpdatePhysics2(0f);
            yield return null;
        }
        _Co_FreezeUntilTimeMove = null;
    }
    #endregion
}
