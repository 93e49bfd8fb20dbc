/*
 * Base ScriptableObject for every item kind, holding type, a name and an English name, price,
 * description and sprite behind read-only properties; only the sprite can be set. The two virtual
 * Init overloads fill it by copying another Data_Item or from an AllItemData row. The subclasses
 * here override one or both, call the base first, then add their own fields.
 */
using UnityEngine;

public class Data_Item : ScriptableObject
{
	[SerializeField]
	protected InventoryItemTypes _itemType;
	
	[SerializeField]
	protected string _itemName;

	[SerializeField]
	protected string _itemNameEnglish;

	[SerializeField]
	protected int _itemPrice;

	[SerializeField]
	protected string _itemDescription;

	[SerializeField]
	protected Sprite _sprite;



	public InventoryItemTypes ItemType {
		get { return _itemType; }
	}

	public string ItemName {
		get { return _itemName; }
	}

	public string ItemNameEnglish {
		get { return _itemNameEnglish; }
	}

	public int ItemPrice {
		get { return _itemPrice; }
	}

	public string ItemDescription {
		get { return _itemDescription; }
	}

	public Sprite Sprite {
		get { return _sprite; }
		set { _sprite = value; }
	}

	/// <summary>
	/// Sprite is copied as a reference, so the copy shares the source's sprite asset.
	/// </summary>
	public virtual void Init(Data_Item _item) {
		_itemType = _item.ItemType;
		_itemName = _item.ItemName;
		_itemNameEnglish = _item.ItemNameEnglish;
		_itemPrice = _item.ItemPrice;
		_itemDescription = _item.ItemDescription;
		_sprite = _item.Sprite;
	}

	public virtual void Init(AllItemData _item) {
		_itemType = _item.ItemTypeE;
        _itemName = _item.Name;
        _itemNameEnglish = _item.Item;
		_itemPrice = _item.ItemPrice;
		_itemDescription = _item.Description;
        _sprite = _item.Sprite;
    }
}
