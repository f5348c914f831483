/*
 * Returns to the scene that fits the current game mode, loaded additively after the click sound;
 * any other mode throws.
 */
using System;
using UnityFramework;

namespace Assets.Scripts.Scenes.Upgrades
{
	public class BackButton : ApplicationScript<GameApplication, GameManager>
	{
		public void OnClick()
		{
			Application.SoundManager.Play(Sound.ButtonClick);

			switch (GameManager.GameMode)
			{
				case GameMode.Campaign:
					Application.Scenes.LoadAdditive(Scene.SceneSelect);
					break;

				case GameMode.Survival:
					Application.Scenes.LoadAdditive(Scene.Survival);
					break;

				default:
					throw new ArgumentOutOfRangeException("GameMode");
			}
		}
	}
}
