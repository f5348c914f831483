/*
 * Fills one leaderboard row with a position followed by a dot, a player name cut by Truncate(15)
 * and a score, with the background shown only when highlighted; Hide turns the row off and clears
 * the highlight.
 */
using Assets.Scripts.Scenes.Level;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes
{
	public class LeaderboardScoreData : ApplicationScript
	{
		public Image Background;
		public Text PositionText;
		public Text PlayerText;
		public Text ScoreText;

		public void Show(int position, string player, long score, bool highlight)
		{
			PositionText.text = position + ".";
			PlayerText.text = player.Truncate(15);
			ScoreText.text = score.ToString();
			Background.SetActive(highlight);
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
			Background.SetActive(false);
		}
	}
}
