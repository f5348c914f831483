/*
 * Result of playing a level: completed or failed, first play or replay.
 */
namespace Assets.Scripts
{
    public enum LevelProgressAction
    {
        Completed,
        Failed,
        ReplayedCompleted,
        ReplayedFailed
    }
}
