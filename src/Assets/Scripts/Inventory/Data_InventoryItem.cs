/*
 * Holds an inventory item's asset data: bonus text, UI sprite, stamina regen, six stat bonuses and
 * two effect values. Each Init overload runs base.Init first and then fills every field, one from
 * an AllItemData record and one by copying another Data_InventoryItem. GetAddedAttributes reads
 * the stat properties by reflection and reports only the positive bonuses.
 */
using System.Collections.Generic;
using VALLARIA;
using UnityEngine;

[CreateAssetMenu(fileName = "InventoryItem", menuName = "Assets/Inventory/Item", order = 1)]
public class Data_InventoryItem : Data_Item
{
    [SerializeField]
    protected string _descBonus;

    [SerializeField]
    protected Sprite _itemSpriteUI;

    [SerializeField]
    protected int _staminaRegen;

    [SerializeField]
    protected int _stat_ST;

    [SerializeField]
    protected int _stat_SP;

    [SerializeField]
    protected int _stat_AG;

    [SerializeField]
    protected int _stat_WP;

    [SerializeField]
    protected int _stat_AT;

    [SerializeField]
    protected int _stat_LK;

    [SerializeField]
    protected UseableSpecialEffect _specialEffect;

    [SerializeField]
    protected UseableHeldEffect _useableHelfEffect;



    public string DescBonus {
        get { return _descBonus; }
    }

    public Sprite ItemSpriteUI {
        get { return _itemSpriteUI; }
    }

    public int StaminaRegen {
        get { return _staminaRegen; }
    }

    public int Stat_ST {
        get { return _stat_ST; }
    }

    public int Stat_SP {
        get { return _stat_SP; }
    }

    public int Stat_AG {
        get { return _stat_AG; }
    }

    public int Stat_WP {
        get { return _stat_WP; }
    }

    public int Stat_AT {
        get { return _stat_AT; }
    }

    public int Stat_LK {
        get { return _stat_LK; }
    }

    public UseableSpecialEffect SpecialEffect {
        get { return _specialEffect; }
    }

    public UseableHeldEffect HeldEffect
    {
        get { return _useableHelfEffect; }
    }


    public override void Init(AllItemData _item)
	{
		base.Init(_item);
        _descBonus = _item.DescriptionBonus;
        _itemSpriteUI = _item.Sprite;
		_staminaRegen = _item.StaminaRegen;
		_stat_ST = _item.Stat_ST;
		_stat_SP = _item.Stat_SP;
		_stat_AG = _item.Stat_AG;
		_stat_WP = _item.Stat_WP;
		_stat_AT = _item.Stat_AT;
		_stat_LK = _item.Stat_LK;
		_specialEffect = _item.SpecialEffectE;
        _useableHelfEffect = _item.HeldEffectE;
    }

    /// <summary>
    /// _item must be a Data_InventoryItem; for any other Data_Item subtype the as-cast gives null
    /// and the first property read throws a NullReferenceException.
    /// </summary>
    public override void Init(Data_Item _item)
    {
        base.Init(_item);
        Data_InventoryItem item = _item as Data_InventoryItem;
        _descBonus = item.DescBonus;
        _itemSpriteUI = item.ItemSpriteUI;
        _staminaRegen = item.StaminaRegen;
        _stat_ST = item.Stat_ST;
        _stat_SP = item.Stat_SP;
        _stat_AG = item.Stat_AG;
        _stat_WP = item.Stat_WP;
        _stat_AT = item.Stat_AT;
        _stat_LK = item.Stat_LK;
        _specialEffect = item.SpecialEffect;
        _useableHelfEffect = item.HeldEffect;
    }

    /// <summary>
    /// Returns a map from attribute to bonus for each stat above zero, so zero or negative stats
    /// are left out and an item with no bonuses yields an empty dictionary.
    /// </summary>
    public Dictionary<PlayerAttributeEnumAbrev, int> GetAddedAttributes() {
        Dictionary<PlayerAttributeEnumAbrev, int> attr = new Dictionary<PlayerAttributeEnumAbrev, int>();
        // Each of the first six enum values is turned into its name and looked up as the property
        // "Stat_" plus that name, e.g. "Stat_AG". A name with no matching property makes
        // GetProperty return null, and the GetValue call then throws.
        for(int i = 0; i < 6; i++) {
            if((int)GetType().GetProperty("Stat_" + ((PlayerAttributeEnumAbrev)i).ToString()).GetValue(this, null) > 0) {
                attr.Add((PlayerAttributeEnumAbrev)i, (int)GetType().GetProperty("Stat_" + ((PlayerAttributeEnumAbrev)i).ToString()).GetValue(this, null));
            }
        }
        return attr;
    }

}
