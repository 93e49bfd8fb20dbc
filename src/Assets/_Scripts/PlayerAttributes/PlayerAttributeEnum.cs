/*
 * Six player attributes, whose order matches the short names in PlayerAttributeEnumAbrev.
 */
namespace VALLARIA
{
    public enum PlayerAttributeEnum
    {
        Stamina,
        Special,
        Agility,
        Weapons,
        Attack,
        Luck
    }
}
