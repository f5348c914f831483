/*
 * Buttons of the level completed dialog: back or restart.
 */
namespace Assets.Scripts.Scenes
{
	public enum LevelCompletedDialoggButton
	{
		Back,
		Restart
	}
}
