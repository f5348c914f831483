/*
 * Carries one level's results and a continue callback from the game into the results dialog. The
 * score values are SecureNumber, and the dialog casts them to int. ContinueLevel is invoked only
 * after a rewarded video finishes.
 */
using System;
using UnityFramework;
using UnityFramework.Helpers;

namespace Assets.Scripts.Scenes
{
	public class LevelProgressData
	{
		public LevelProgressData()
		{
		}

		public GameMode GameMode { get; set; }
		public int Level { get; set; }
		public float Health { get; set; }
		public float MaxHealth { get; set; }
		public int LevelStars { get; set; }
		public SecureNumber LevelScore { get; set; }
		public int LevelEnemies { get; set; }
		public SecureNumber MaxScore { get; set; }
		public int MaxEnemies { get; set; }
		public int BestStars { get; set; }
		public SecureNumber BestScore { get; set; }
		public int EarnedStars { get; set; }
		public SecureNumber EarnedScore { get; set; }
		public Action ContinueLevel { get; set; }
	}
}
