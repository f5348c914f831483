/*
 * The action an issue feedback entry names: stars or levels.
 */
namespace Assets.Scripts.Helpers
{
	public enum IssueFeedbackActionId
	{
		Stars,
		Levels
	}
}
