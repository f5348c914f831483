/*
 * Kinds of ad reward: stars, or continuing the level.
 */
namespace Assets.Scripts.AppServices
{
	public enum RewardId
	{
		StarsReward,
		ContinueReward
	}
}
