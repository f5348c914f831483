/*
 * Plays the click sound and loads the Mode scene additively.
 */
using UnityFramework;

namespace Assets.Scripts.Scenes.Levels
{
	public class BackButton : ApplicationScript<GameApplication>
	{
		public BackButton()
		{
		}

		public void OnClick()
		{
			Application.SoundManager.Play(Sound.ButtonClick);
			Application.Scenes.LoadAdditive(Scene.Mode);
		}
	}
}
