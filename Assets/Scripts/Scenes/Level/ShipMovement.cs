/*
 * Sideways movement state of the ship: none, left or right.
 */
namespace Assets.Scripts.Scenes.Level
{
    public enum ShipMovement
    {
        None,
        Left,
        Right
    }
}
