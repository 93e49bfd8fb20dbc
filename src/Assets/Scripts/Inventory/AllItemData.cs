/*
 * Flat serializable record that holds every column any item kind may need (inventory, quest, quest
 * requirement, move, weapon), so one row format can feed the Init(AllItemData) overloads of
 * Data_Item and its subclasses. Many values come in pairs: a string form and a typed form with an
 * E or D suffix (enum or asset reference), and those Init overloads read the typed forms. The
 * sprite isn't serialized with the row; it is set only through SetSprite, and Data_Item.Init reads
 * it via Sprite, so it must be set before Init to carry over.
 */
using UnityEngine;

[System.Serializable]
public class AllItemData
{

    /// <summary>
    /// Data_Item.Init maps Item to the English name and Name to ItemName.
    /// </summary>
    public string Item;
    public string ItemType;
    public InventoryItemTypes ItemTypeE;
    public string Name;
    public int ItemPrice;
    public string Description;
    public string DescriptionBonus;
    public string SpriteName;
    public string SpritePath;
    public int StaminaRegen;
    public int Stat_ST;
    public int Stat_SP;
    public int Stat_AG;
    public int Stat_WP;
    public int Stat_AT;
    public int Stat_LK;
    public string SpecialEffect;
    public UseableSpecialEffect SpecialEffectE;
    public string HeldEffect;
    public UseableHeldEffect HeldEffectE;
    public string EquipType;
    public EquipTypes EquipTypeE;
    public string EquipEffect;
    public EquipEffect EquipEffectE;

    public string QuestSuperType;
    public QuestSuperTypes QuestSuperTypeE;
    public string QuestSubType;
    public QuestSubTypes QuestSubTypeE;

    public int CollectAmount;
    public string[] CollectItem;
    public QuestRequirement[] QuestRequirements;


    public string Location;
    public int QuestXPReward;
    public int QuestMoneyReward;
    public string QuestItemReward;
    public Data_Item QuestItemRewardD;
    public string AssociatedQuest;
    public Data_QuestItem AssociatedQuestD;
    public string AssociatedUseable;
    public Data_InventoryItem AssociatedUseableD;
    public string FullCompleteEventString;

    public string MoveType;
    public MoveTypes MoveTypeE;
    public string BelongsTo;
    public PlayerCharacters BelongsToE;
    public string[] Inputs;
    public MoveInputs[] InputsE;
    public string Condition;
    public int AutoUnlockLevel;
    public int AvailableInStoreLevel;
    public int Damage;
    public int Stun;
    public int SPCost;
    public bool EdgeFall;


    public string WeaponCategory;
    public string WeaponType;
    public int WeaponUses;
    public bool WeaponPassthrough;
    public int WeaponAttackDamage;
    public int WeaponThrowDamage;
    public int WeaponStunDamage;
    public int WeaponVelocity;
    public int WeaponGravityScale;


    /// <summary>
    /// Protected without SerializeField, so it is left out when the row is serialized.
    /// </summary>
    protected Sprite _sprite;


    public Sprite Sprite
    {
        get { return _sprite; }
    }

    public void SetSprite(Sprite _sprite)
    {
        this._sprite = _sprite;
    }
}
