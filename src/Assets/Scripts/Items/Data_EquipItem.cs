using UnityEngine;

/// <summary>
/// ScriptableObject containing data for an equipable item
/// </summary>
[CreateAssetMenu(fileName = "EquipItem", menuName = "Assets/Inventory/EquipItem", order = 1)]
public class Data_EquipItem : Data_Item
{
    #region Private Variables
    [SerializeField] //The equip type of this item
    private EquipTypes _equipType;

    [SerializeField] //The effect of using this item
    private EquipEffect _equipEffect;

    [SerializeField] //The description for this item
    private string _equipDescription;

    private bool _justNew = true;
    #endregion

    #region Public Variables
    public EquipTypes EquipType { get { return _equipType; } }

    public EquipEffect EquipEffect { get { return _equipEffect; } }

    public string EquipDescription { get { return _equipDescription; } }
    #endregion

    #region Public Functions

    /// <summary>
    /// Initialize data from an item
    /// </summary>
    /// <param name="_item"></param>
    public override void Init(AllItemData _item)
    {
        base.Init(_item);

        _equipType = _item.EquipTypeE;
        _equipEffect = _item.EquipEffectE;
        _equipDescription = _item.Description;
    }

    /// <summary>
    /// Initialize data from an item
    /// </summary>
    /// <param name="_item"></param>
    public override void Init(Data_Item _item)
    {
        base.Init(_item);
        Data_EquipItem convert = _item as Data_EquipItem;

        _equipType = convert.EquipType;
        _equipEffect = convert.EquipEffect;
        _equipDescription = convert.EquipDescription;
    }

    public void SetFullNew() {
        _justNew = false;
    }
    #endregion
}
