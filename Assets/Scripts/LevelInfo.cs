/*
 * Carries the number of the level GameManager.InitLevel sets up.
 */
namespace Assets.Scripts
{
    public class LevelInfo
    {
        public int Level { get; set; }
    }
}
