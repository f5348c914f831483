/*
 * Lays out the top bar and keeps its star and score labels in step with progress events. Start
 * pins the two side panels near the canvas edges, fills the labels and, in the Game scene, shows
 * the reset button and spaces the other buttons. Subscriptions live in OnEnable and OnDisable so a
 * disabled panel receives no updates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

namespace Assets.Scripts.Scenes
{
	public class TopPanel : ApplicationScript<GameApplication, GameManager>
	{
		/// <summary>
		/// Distance of each side panel from its canvas edge; a 1280-wide canvas puts them at x =
		/// -565 and 565.
		/// </summary>
		private const float Offset = 75f;

		public Canvas Canvas;

		public RectTransform LeftPanel;
		public RectTransform RightPanel;

		public RectTransform SettingsButton;
		public RectTransform ResetButton;
		public RectTransform StoreButton;
		public RectTransform SignInButton;
		public RectTransform LeaderboardButton;
		public RectTransform GetStarsButton;

		public Text Stars;
		public Text Score;

		private void OnEnable()
		{
			GameManager.Progress.StarsChanged += OnStarsChanged;
			GameManager.Progress.ScoreChanged += OnScoreChanged;
		}

		private void OnDisable()
		{
			GameManager.Progress.StarsChanged -= OnStarsChanged;
			GameManager.Progress.ScoreChanged -= OnScoreChanged;
		}

		private void Start()
		{
			var size = ((RectTransform)Canvas.transform).sizeDelta;

			LeftPanel.localPosition = new Vector2(-size.x / 2 + Offset, 0);
			RightPanel.localPosition = new Vector2(size.x / 2 - Offset, 0);

			Stars.text = GameManager.Progress.Stars.ToString();
			RefreshScore();

			var inGame = Application.Scenes.GetActiveScene() == Scene.Game;
			// In the Game scene the buttons sit 65 units apart from -110 to -305; elsewhere the
			// scene's positions are kept.
			if (inGame)
			{
				ResetButton.gameObject.SetActive(true);

				ResetButton.localPosition = new Vector2(-110f, 0f);
				StoreButton.localPosition = new Vector2(-175f, 0f);
				SignInButton.localPosition = new Vector2(-240f, 0f);
				LeaderboardButton.localPosition = new Vector2(-305f, 0f);
			}

			// Always 65 units left of the leaderboard button, for example -370 in the Game scene.
			GetStarsButton.localPosition = new Vector2(LeaderboardButton.localPosition.x - 65f, 0f);
		}

		private void OnScoreChanged()
		{
			RefreshScore();
		}

		private void OnStarsChanged()
		{
			Stars.text = GameManager.Progress.Stars.ToString();
		}

		private void RefreshScore()
		{
			// Each mode has its own score counter; any other mode throws.
			switch (GameManager.GameMode)
			{
				case GameMode.Campaign:
					Score.text = GameManager.Progress.Score.ToString();
					break;

				case GameMode.Survival:
					Score.text = GameManager.Progress.ScoreSurvival.ToString();
					break;

				default:
					throw new ArgumentOutOfRangeException("GameMode");
			}
		}
	}
}
