/*
 * Fish kinds by size: five small, two medium, one big.
 */
namespace Assets.Scripts.Scenes.Level.Fishes
{
    public enum FishId
    {
        Small1,
        Small2,
        Small3,
        Small4,
        Small5,
        Medium1,
        Medium2,
        Big1
    }
}
