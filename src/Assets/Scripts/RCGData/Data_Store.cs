/*
 * Asset that holds one store's setup: its name, type, art, purchasable items with optional
 * purchase events, music and voice lines. LoadItems builds the items in the editor by resolving a
 * list of names against an inventory database. The voice line properties pick a random entry on
 * every read, and GetCharacterArt maps a character to its portrait.
 */
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "Store", menuName = "Assets/Store", order = 1)]
public class Data_Store : ScriptableObject
{
	[System.Serializable]
	public class StoreDataItem
	{
		/// <summary>
		/// Filled by LoadItems from the item asset's name.
		/// </summary>
		[ReadOnly]
		public string			Name;
		public Data_Item		Item;
		public RCG_Event		EventOnPurchase;
	}

	public StoreDataItem[]		Items					{ get { return _items; } }
	public string				StoreName				{ get { return _storeName; } }
	public StoreTypes           StoreType				{ get { return _storeType; } }
	public int					CounterArtSiblingIndex	{ get { return _counterArtSiblingIndex; } }
	public int					StoreNPCSiblingIndex	{ get { return _storeNPCSiblingIndex; } }
	public Sprite				StoreBackgroundArt		{ get { return _storeBackgroundArt; } }
	public Sprite				StoreCounterArt			{ get { return _storeCounterArt; } }
	public Sprite				StoreNPCArt				{ get { return _storeNPCArt; } }
	/// <summary>
	/// Player0Art and Player1Art return the Misako and Kyoko sprites.
	/// </summary>
	public Sprite				Player0Art				{ get { return _misakoArt; } }
	public Sprite				Player1Art				{ get { return _kyokoArt; } }
	public string               StoreMusic              { get { return _storeMusic; } }
	/// <summary>
	/// Integer Random.Range excludes its upper bound, so an array of 3 yields index 0, 1 or 2, and
	/// each read can return a different line.
	/// </summary>
	public string               VOOnEnter               { get { return _voOnEnter[Random.Range(0, _voOnEnter.Length)]; } }
	public string               VOOnPurchase            { get { return _voOnPurchase[Random.Range(0, _voOnPurchase.Length)]; } }
	public string               VOOnExit                { get { return _voOnExit[Random.Range(0, _voOnExit.Length)]; } }


	[SerializeField]
    protected string			_storeName;
    [SerializeField]
    protected StoreTypes        _storeType;
    [SerializeField]
	protected int               _counterArtSiblingIndex;
    [SerializeField]
	protected int               _storeNPCSiblingIndex;
    [BoxGroup("Art")]
    [SerializeField]
    protected Sprite			_storeBackgroundArt;
    [BoxGroup("Art")]
    [SerializeField]
    protected Sprite			_storeCounterArt;
    [BoxGroup("Art")]
    [SerializeField]
    protected Sprite			_storeNPCArt;
    [BoxGroup("Art")]
    [SerializeField]
    protected Sprite			_misakoArt;
    [BoxGroup("Art")]
    [SerializeField]
    protected Sprite			_kyokoArt;
    [BoxGroup("Art")]
    [SerializeField]
    protected Sprite			_kunioArt;
    [BoxGroup("Art")]
    [SerializeField]
    protected Sprite			_rikiArt;
	[SerializeField]
	private Data_AllInventoryDatabases _allItems;
	[ReorderableList]
	[SerializeField]
	private string[]			_itemNames;
	[SerializeField]
	private StoreDataItem[]		_items;
	[SerializeField, FMODUnity.EventRef]
	private string				_storeMusic;
	[SerializeField, FMODUnity.EventRef]
	private string[]			_voOnEnter;
	[SerializeField, FMODUnity.EventRef]
	private string[]			_voOnPurchase;
	[SerializeField, FMODUnity.EventRef]
	private string[]			_voOnExit;

	[SerializeField] 
	private Data_Item[]			DEBUG_LoadItems;

	/// <summary>
	/// Inspector button that rebuilds _items from _itemNames. Purchase events carry over by
	/// position only when the count is unchanged: 3 old items and 3 names keep all three events,
	/// while 4 names drop them all.
	/// </summary>
	[Button("Load Items")]
	public void LoadItems()
	{
		StoreDataItem[] prevItems = _items;
		_items = new StoreDataItem[_itemNames.Length];

		for (int i = 0; i < _itemNames.Length; ++i)
		{
			_items[i] = new StoreDataItem();
			_items[i].Item = _allItems.GetItem(_itemNames[i]);
			_items[i].Name = _items[i].Item.name;

			if (prevItems.Length == _items.Length)
			{
				_items[i].EventOnPurchase = prevItems[i].EventOnPurchase;
			}
		}
	}

	/// <summary>
	/// Copies the name, type, background, counter and NPC art, plus the Misako and Kyoko sprites,
	/// from another store. Items, music, voice lines, sibling indices and the Kunio and Riki
	/// sprites keep their current values.
	/// </summary>
	public virtual void Init(Data_Store _store) {
		this._storeName = _store.StoreName;
		this._storeType = _store.StoreType;
		this._storeBackgroundArt = _store._storeBackgroundArt;
		this._storeCounterArt = _store._storeCounterArt;
		this._storeNPCArt = _store.StoreNPCArt;
		this._misakoArt = _store._misakoArt;
		this._kyokoArt = _store._kyokoArt;
	}

	public Sprite GetCharacterArt(PlayerCharacters _char)
	{
		switch (_char)
		{
			case PlayerCharacters.Misako:
				return _misakoArt;
			case PlayerCharacters.Kyoko:
				return _kyokoArt;
			case PlayerCharacters.Kunio:
				return _kunioArt;
			case PlayerCharacters.Riki:
				return _rikiArt;
		}

		// Any character not handled by the switch gets null.
		return null;
	}
}
