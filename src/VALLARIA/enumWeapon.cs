/*
 * Weapon kinds. Nothing comes first, so it is the default value.
 */
namespace VALLARIA
{
    public enum enumWeapon
    {
        Nothing,
        Baseball,
        Boomerang,
        Dodgeball,
        Fish
    }
}
