/*
 * Weapon item data assets hold inspector-edited settings for category, uses, damage, throwing
 * physics and bounce behaviour. Two Init overloads fill these fields, either from an AllItemData
 * record whose category and type arrive as strings, or by copying from another Data_Item when it
 * is a weapon. GetBlendTreeNumber turns enumWeapon into a fraction for an animation blend tree.
 * The subclasses run the base Init and then overwrite WeaponType with a fixed one-handed or
 * two-handed value.
 */
using UnityEngine;
using NaughtyAttributes;

[CreateAssetMenu(fileName = "WeaponItem", menuName = "Assets/Weapons/Weapon", order = 1)]
public class Data_WeaponItem : Data_Item
{
    [BoxGroup("General")]
    public WeaponCategory WeaponCategory;
    [BoxGroup("General")]
    public WeaponType WeaponType;
    [BoxGroup("General")]
    public int WeaponUses = 5;
    [BoxGroup("General")]
    public bool WeaponPassthrough;
    [BoxGroup("General")]
    public string WeaponAnimationNamePrefix = string.Empty;
    [BoxGroup("General")]
    public bool _IsMetalOrBladed;

    [BoxGroup("DamageInfo_Melee")]
    public DamageInfo _DamageInfo;
    [BoxGroup("DamageInfo_Thrown")]
    public DamageInfo _DamageInfo_Thrown;

    [BoxGroup("Damage")]
    public float WeaponAttackDamage = 10;
    [BoxGroup("Damage")]
    public float WeaponThrowDamage = 10;
    [BoxGroup("Damage")]
    public float WeaponStunDamage = 10;
    [BoxGroup("Damage")]
    public GameObject Weapon_vfx_HitSpeckOnThrow;
    [BoxGroup("Damage")]
    [FMODUnity.EventRef]
    public string Weapon_sfx_HitSomething;

    [BoxGroup("Throw")]
    public float WeaponVelocity = 10;
    [BoxGroup("Throw")]
    public float WeaponVelocityStart_Y;

    [BoxGroup("Throw")]
    [Range(0,100)]
    public float WeaponGravityScale;
    [BoxGroup("Throw")]
    [Range(0, 100)]
    public float WeaponGravityScale_Downward = -1f;

    [BoxGroup("Throw")]
    public int Weapon_Bounce_Amount;
    [BoxGroup("Throw")]
    public float Weapon_Bounce_UpVelocityMultiply = 0.1f;
    [BoxGroup("Throw")]
    [FMODUnity.EventRef]
    public string Weapon_sfx_Bounce;

    [BoxGroup("Weapon Type")]
    public VALLARIA.enumWeapon enumWeapon;

    /// <summary>
    /// Turn this into a blendtree readable number!
    /// </summary>
    /// <returns></returns>
    public float GetBlendTreeNumber()
    {
        // The enum value is shifted down by one and divided by a fixed 32. For example, an
        // enumWeapon value of 5 gives 4 / 32 = 0.125, and a value of 1 gives 0.
        int _totalWeapons = (int)enumWeapon - 1;
        int _totalWeaponsAvailable = 32;
        return (float)_totalWeapons / (float)_totalWeaponsAvailable;
    }

    public override void Init(AllItemData _item)
    {
        base.Init(_item);
        // Enum.Parse is case-sensitive and throws if the string names no member of WeaponCategory
        // or WeaponType, so the record's text must match an enum name exactly.
        this.WeaponCategory = (WeaponCategory)System.Enum.Parse(typeof(WeaponCategory), _item.WeaponCategory);
        this.WeaponType = (WeaponType)System.Enum.Parse(typeof(WeaponType), _item.WeaponType);
        // Only these fields come from the record. Downward gravity, bounce settings, sounds,
        // effects and DamageInfo values keep whatever the asset already held.
        WeaponUses = _item.WeaponUses;
        WeaponPassthrough = _item.WeaponPassthrough;
        WeaponAttackDamage = _item.WeaponAttackDamage;
        WeaponThrowDamage = _item.WeaponThrowDamage;
        WeaponStunDamage = _item.WeaponStunDamage;
        WeaponVelocity = _item.WeaponVelocity;
        WeaponGravityScale = _item.WeaponGravityScale;
    }

    public override void Init(Data_Item _item)
    {
        base.Init(_item);
        // The 'as' cast yields null for a non-weapon item, so only the base fields are copied in
        // that case.
        var _convert = _item as Data_WeaponItem;
        if (_convert == null) { return; }

        this.WeaponCategory = _convert.WeaponCategory;
        this.WeaponType = _convert.WeaponType;
        WeaponUses = _convert.WeaponUses;
        WeaponPassthrough = _convert.WeaponPassthrough;
        WeaponAttackDamage = _convert.WeaponAttackDamage;
        WeaponThrowDamage = _convert.WeaponThrowDamage;
        WeaponStunDamage = _convert.WeaponStunDamage;
        WeaponVelocity = _convert.WeaponVelocity;
        WeaponGravityScale = _convert.WeaponGravityScale;
        // Unlike the record path, this path also copies downward gravity and the bounce settings.
        // The metal flag, animation prefix, DamageInfo values, hit effect and sound, start Y
        // velocity and enumWeapon are not copied.
        WeaponGravityScale_Downward = _convert.WeaponGravityScale_Downward;

        Weapon_Bounce_UpVelocityMultiply = _convert.Weapon_Bounce_UpVelocityMultiply;
        Weapon_Bounce_Amount = _convert.Weapon_Bounce_Amount;
        Weapon_sfx_Bounce = _convert.Weapon_sfx_Bounce;
    }
}

namespace VALLARIA
{
    /// <summary>
    /// Each subclass registers its own asset-menu entry, so designers pick the handedness when they
    /// create the asset.
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponItem_OOS", menuName = "Assets/Weapons/Weapon_OOS", order = 1)]
    public class Data_WeaponItem_OOS : Data_WeaponItem
    {
        [BoxGroup("Weapon OOS")]
        public float _AnimationBlendTreeValue;

        public override void Init(AllItemData _item)
        {
            base.Init(_item);
            // This assignment runs after base.Init, so the fixed one-handed type replaces whatever
            // the record or source item supplied.
            this.WeaponType = global::WeaponType.OneHanded;
        }
        public override void Init(Data_Item _item)
        {
            base.Init(_item);
            this.WeaponType = global::WeaponType.OneHanded;
        }
    }

    [CreateAssetMenu(fileName = "WeaponItem_THS", menuName = "Assets/Weapons/Weapon_THS", order = 1)]
    public class Data_WeaponItem_THS : Data_WeaponItem
    {
        [BoxGroup("Weapon THS")]
        public float _AnimationBlendTreeValue;

        public override void Init(AllItemData _item)
        {
            base.Init(_item);
            // As with the one-handed variant, this is set after the base copy, so two-handed
            // always wins over the source data.
            this.WeaponType = global::WeaponType.TwoHanded;
        }

        public override void Init(Data_Item _item)
        {
            base.Init(_item);
            this.WeaponType = global::WeaponType.TwoHanded;
        }
    }

    [CreateAssetMenu(fileName = "WeaponItem_THS_Human", menuName = "Assets/Weapons/Weapon_THS_Human", order = 1)]
    public class Data_WeaponItem_THS_Human : Data_WeaponItem_THS
    {
        /// <summary>
        /// The human two-handed variant inherits the forced two-handed type and adds separate
        /// damage settings for being thrown, knocked out, dropped or slammed into.
        /// </summary>
        [BoxGroup("WeaponItem_THS_Human")]
        public DamageInfo _DamageInfoWhenThrown;
        [BoxGroup("WeaponItem_THS_Human")]
        public DamageInfo _DamageInfoWhenKnockOut;
        [BoxGroup("WeaponItem_THS_Human")]
        public DamageInfo _DamageInfoWhenDropped;
        [BoxGroup("WeaponItem_THS_Human")]
        public DamageInfo _DamageInfoWhenToThisObjectOnSlam;

        [BoxGroup("WeaponItem_THS_Human")]
        public float _TimeUntilJump = 5f;
    }
}
