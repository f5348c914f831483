/*
 * Ids of the four extra weapons, matching the sprites of ExtraWeaponIcons.
 */
namespace Assets.Scripts
{
    public enum ExtraWeaponId
    {
        Freeze,
        ImpulseBomb,
        Boost,
        TimeWarp
    }
}
