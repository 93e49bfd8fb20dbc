/*
 * A move as an item: move type, owning character, input sequence, condition, unlock and store
 * levels, damage, stun, SP cost, and the display info for its cell. It is filled from an
 * AllItemData row, which marks it previously locked, or copied from another move asset, which
 * resets acquired. Acquired becomes true once AcquireMove runs, or on the first read when the
 * auto-unlock level is zero. AutoAcquired and AvailableInStore compare a given player level with
 * those two thresholds. UnlockItem sets PreviouslyLocked, and FullDisplayUnlock clears it.
 */
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "MoveItem", menuName = "Assets/Moves/Move", order = 1)]
public class Data_MovesItem : Data_Item {

    [SerializeField]
    private Data_MovesDisplayInfo _displayInfo;
	
	[SerializeField]
	private MoveTypes _moveType;
	
	[SerializeField]
	private PlayerCharacters _belongsTo;
	
	[ReorderableList]
	[SerializeField]
	private MoveInputs[] _inputs;

	[SerializeField]
	private string _condition;

    [SerializeField]
    private string _displayInfoPath = "Assets/Resources/Inventory/Moves/CellUI_MovesDisplayData.asset";

    [SerializeField]
    private bool _unlocked;

    [SerializeField]
    private int _autoUnlockLevel;

    [SerializeField]
    private int _availableInStoreLevel;

    [SerializeField]
    private int _damage;

    [SerializeField]
    private int _stun;

    [SerializeField]
    private int _spcost;

    [SerializeField]
    private bool _edgeFall;
    /// <summary>
    /// Not serialized, so these two flags live only in memory and reset when the asset reloads.
    /// </summary>
    private bool _previouslyLocked;

    private bool _acquired;



    public MoveTypes MoveType {
		get { return _moveType; }
	}

    public string MoveTypeKey {
        get { return GetMoveTypeKey(); }
    }
	
	public PlayerCharacters BelongsTo {
		get { return _belongsTo; }
	}
	
	public Data_MovesDisplayInfo DisplayInfo {
		get { return _displayInfo; }
	}

	public MoveInputs[] Inputs {
		get { return _inputs; }
	}
	
	public string Condition {
		get { return _condition; }
	}

    public int AutoUnlockLevel
    {
        get { return _autoUnlockLevel; }
    }

    public int AvailableInStoreLevel
    {
        get { return _availableInStoreLevel; }
    }

    public int Damage
    {
        get { return _damage; }
    }

    public int Stun
    {
        get { return _stun; }
    }

    public int SPCost
    {
        get { return _spcost; }
    }

    public bool EdgeFall
    {
        get { return _edgeFall; }
    }

    public bool PreviouslyLocked
    {
        get { return _previouslyLocked; }
    }

    /// <summary>
    /// Reading this has a side effect. With AutoUnlockLevel 0, the first read latches _acquired to
    /// true for good. With AutoUnlockLevel 5, it stays false until AcquireMove.
    /// </summary>
    public bool Acquired
    {
        get {
            if(!_acquired && AutoUnlockLevel == 0)
            {
                _acquired = true;
            }
            return _acquired;
        }
    }

    /// <summary>
    /// Returns a fresh, empty Data_MovesItem; nothing is copied from this one, so Init must follow
    /// to fill it.
    /// </summary>
    public Data_MovesItem CreateInstance() => CreateInstance<Data_MovesItem>();

    /// <summary>
    /// Inclusive: player level 3 against threshold 3 gives true, and a threshold of 0 is met at any
    /// non-negative level.
    /// </summary>
    public bool AutoAcquired(int _playerLevel)
    {
        return _playerLevel >= _autoUnlockLevel;
    }

    public bool AvailableInStore(int _playerLevel)
    {
        return _playerLevel >= _availableInStoreLevel;
    }

    public void AcquireMove()
    {
        _acquired = true;
    }

	/// <summary>
	/// Leaves _displayInfo as the asset already has it, so GetBackgroundSprite depends on it being
	/// assigned elsewhere.
	/// </summary>
	public override void Init(AllItemData _item)
	{
		base.Init(_item);
		_moveType = _item.MoveTypeE;
		_belongsTo = _item.BelongsToE;
		_inputs = _item.InputsE;
		_condition = _item.Condition;
        _autoUnlockLevel = _item.AutoUnlockLevel;
        _availableInStoreLevel = _item.AvailableInStoreLevel;
        _damage = _item.Damage;
        _stun = _item.Stun;
        _spcost = _item.SPCost;
        _edgeFall = _item.EdgeFall;

        _previouslyLocked = true;
    }

    /// <summary>
    /// Expects _item to be a Data_MovesItem; otherwise the as-cast gives null and the first
    /// property read throws. The inputs array is shared with the source, _unlocked isn't copied,
    /// and acquisition starts over.
    /// </summary>
    public override void Init(Data_Item _item)
    {
        base.Init(_item);
        Data_MovesItem move = _item as Data_MovesItem;
        _moveType = move.MoveType;
        _belongsTo = move.BelongsTo;
        _displayInfo = move.DisplayInfo;
        _inputs = move.Inputs;
        _condition = move.Condition;
        _previouslyLocked = move.PreviouslyLocked;
        _autoUnlockLevel = move.AutoUnlockLevel;
        _availableInStoreLevel = move.AvailableInStoreLevel;
        _damage = move.Damage;
        _stun = move.Stun;
        _spcost = move.SPCost;
        _edgeFall = move.EdgeFall;
        _acquired = false;
    }

    /// <summary>
    /// Scans whichever array BackgroundSprites returns under the inspector toggle and gives the
    /// first entry of that type, or null.
    /// </summary>
    public Sprite GetBackgroundSprite(MoveTypes _type)
    {
        for(int i = 0; i < _displayInfo.BackgroundSprites.Length; i++)
        {
            if(_displayInfo.BackgroundSprites[i].Type.Equals(_type))
            {
                return _displayInfo.BackgroundSprites[i].Background;
            }
        }
        return null;
    }

    /// <summary>
    /// PreviouslyLocked stays true after unlocking until FullDisplayUnlock clears it.
    /// </summary>
    public void UnlockItem() {
        _unlocked = true;
        _previouslyLocked = true;
    }

    public void FullDisplayUnlock()
    {
        _previouslyLocked = false;
    }

    protected string GetMoveTypeKey()
    {
        // The enum member name upper-cased: a member Foo gives MOVE_TYPE_FOO.
        string type = _moveType.ToString().ToUpper();
        return "MOVE_TYPE_" + type;
    }
}
