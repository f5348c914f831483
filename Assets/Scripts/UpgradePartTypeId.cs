/*
 * Seven upgrade part kinds, numbered 0 (Engine) to 6 (Magnet) in declaration order.
 */
namespace Assets.Scripts
{
    public enum UpgradePartTypeId
    {
        Engine,
        Armor,
        Armory,
        Repair,
        Shield,
        MegaBomb,
        Magnet
    }
}
