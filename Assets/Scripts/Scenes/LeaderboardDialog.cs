/*
 * Shows a leaderboard dialog that loads Google Play Games scores for the current game mode and
 * fills a fixed array of score rows. Show resets the rows, selects the public collection and
 * starts LoadScoreCoroutine. The mode slider restarts that coroutine whenever it switches between
 * the social and public collections. The coroutine shows a spinner, requests the top ten scores,
 * then picks one of three layouts depending on whether the local player has a score and appears in
 * that list. The layouts report success or failure through HideProgressBar, which reveals either
 * the table or the network error text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes
{
	public class LeaderboardDialog : ApplicationScript<GameApplication, GameManager>
	{
		/// <summary>
		/// OnEnable and OnDisable keep this flag current. The asynchronous score and profile
		/// callbacks check it, so a reply that arrives after the object is disabled leaves the UI
		/// untouched.
		/// </summary>
		private bool _disabled;
		/// <summary>
		/// OnModeChanged compares the slider against this value, so a slider event that keeps the
		/// same collection does not reload.
		/// </summary>
		private LeaderboardCollection _mode = LeaderboardCollection.Social;

		public GameObject Viewer;
		public UI.SlideController Dialog;
		public GameObject ScoreTable;
		public Text TitleText;
		public Text ModeText;
		public Text SocialText;
		public Text AllText;
		public Text ProgressText;
		public Slider ModeSlider;
		public Image ProgressOverlay;
		public Image ProgressImage;
		/// <summary>
		/// ShowTop10Score fills indices 0 to 9, so the array needs at least ten rows.
		/// ShowTop3AndLocalUserScore fills 0 to 2 and 4 onward, leaving index 3 empty as a gap.
		/// </summary>
		public LeaderboardScoreData[] ScoreData;

		#region Properties

		public bool IsVisible
		{
			get { return Viewer.activeSelf; }
		}

		#endregion

		#region Methods

		#region UI Actions

		public void OnScreenOverlayClick()
		{
			Close();
		}

		public void OnCloseButtonClick()
		{
			Application.SoundManager.Play(Sound.ButtonClick);
			Close();
		}

		public void OnModeChanged()
		{
			// Any value above zero means public, so 1 gives Public and 0 gives Social.
			var mode = ModeSlider.value > 0f ? LeaderboardCollection.Public : LeaderboardCollection.Social;

			if (mode == _mode)
			{
				return;
			}

			_mode = mode;

			StartCoroutine(LoadScoreCoroutine());
		}

		#endregion

		#region General Methods

		public void Show()
		{
			Localize();

			ScoreData.ForEach(sd => sd.Hide());
			ScoreTable.SetActive(false);
			ProgressImage.SetActive(false);
			ProgressOverlay.SetActive(false);
			ProgressText.SetActive(false);
			// The mode is set before the slider value, so if the slider's change event reaches
			// OnModeChanged, the mode already matches and no second load starts.
			_mode = LeaderboardCollection.Public;
			ModeSlider.value = 1f;
			Viewer.SetActive(true);
			Dialog.Show();
			Application.SoundManager.Play(Sound.DialogSwishIn);
			Application.Analytics.SendLeaderboardScreenShown();
			StartCoroutine(LoadScoreCoroutine());
		}

		public void Close()
		{
			// The viewer is deactivated only once the slide-out animation invokes its completion
			// callback.
			Dialog.Hide(() => { Viewer.SetActive(false); });
			Application.SoundManager.Play(Sound.DialogSwishOut);
		}

		#endregion

		#region Event Methods

		private void OnEnable()
		{
			_disabled = false;
		}

		private void OnDisable()
		{
			_disabled = true;
		}

		private void Start()
		{
			Viewer.SetActive(false);
		}

		#endregion

		#region Private Methods

		private void Localize()
		{
			Language language = GameManager.Settings.Language;
			ResourceString mode;

			// Only campaign and survival are handled; any other mode throws before any text is
			// localized.
			switch (GameManager.GameMode)
			{
				case GameMode.Campaign:
					mode = ResourceStrings.Campaign;
					break;
				case GameMode.Survival:
					mode = ResourceStrings.Survival;
					break;
				default:
					throw new ArgumentOutOfRangeException("GameMode");
			}

			Localization.Localize(language, ResourceStrings.Leaderboard, TitleText);
			Localization.Localize(language, mode, ModeText);
			Localization.Localize(language, ResourceStrings.Social, SocialText);
			Localization.Localize(language, ResourceStrings.All, AllText);
			// ProgressText holds the network error message and is shown only by
			// HideProgressBar(false).
			Localization.Localize(language, ResourceStrings.NetworkError, ProgressText);
		}

		private IEnumerator LoadScoreCoroutine()
		{
			ShowProgressBar();

			yield return new WaitForSeconds(0.5f);

			try
			{
				// Up to ten top all-time scores are requested for the current collection, and the
				// callback chooses the layout.
				Application.GooglePlay.LoadScores(GameManager.GetLeaderboardScoreId(), LeaderboardStart.TopScores, 10, _mode, LeaderboardTimeSpan.AllTime, scoreData =>
				{
					try
					{
						if (_disabled)
						{
							return;
						}

						if (!scoreData.Valid)
						{
							Log.Warning("Load score failed: valid: {0}, status: {1}", scoreData.Valid, scoreData.Status);
							HideProgressBar(false);

							return;
						}

						// A missing or zero player score counts as no score, so the top list is
						// shown without a highlighted row.
						if (scoreData.PlayerScore == null || scoreData.PlayerScore.value == 0)
						{
							ShowTop10Score(scoreData.Scores, null, HideProgressBar);
						}
						else
						{
							var localUser = Application.GooglePlay.GetLocalUser();

							// The player has a score but the top list is empty, so only the player
							// is shown, as position 1.
							if (scoreData.Scores.Length == 0)
							{
								ShowLocalUserScoreOnly(localUser, scoreData.PlayerScore, HideProgressBar);
							}
							else if (scoreData.Scores.Any(score => score.userID == localUser.id))
							{
								ShowTop10Score(scoreData.Scores, scoreData.PlayerScore, HideProgressBar);
							}
							else
							{
								// The player is outside the top list, so the top three are shown
								// together with a window of scores around the player.
								ShowTop3AndLocalUserScore(scoreData.Scores, localUser, HideProgressBar);
							}
						}
					}
					catch (Exception ex)
					{
						Log.Error(ex, "LoadScoreCoroutine: LoadScores callback");
						HideProgressBar(false);
					}
				});
			}
			catch (Exception ex)
			{
				Log.Error(ex, "LoadScoreCoroutine");
				HideProgressBar(false);
			}
		}

		private void ShowProgressBar()
		{
			try
			{
				ScoreTable.SetActive(false);
				ScoreData.ForEach(score => score.Hide());
				ProgressImage.SetActive(true);
				ProgressOverlay.SetActive(true);
				ProgressText.SetActive(false);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "ShowProgressBar");
				HideProgressBar(false);
			}
		}

		private void HideProgressBar(bool success)
		{
			try
			{
				ProgressImage.SetActive(false);
				ProgressOverlay.SetActive(false);

				if (success)
				{
					ScoreTable.SetActive(true);
				}
				else
				{
					ProgressText.SetActive(true);
				}
			}
			catch (Exception ex)
			{
				// If toggling the progress widgets fails, the dialog closes instead of staying in
				// a half-updated state.
				Log.Error(ex, "HideProgressBar");
				Close();
			}
		}

		private void ShowLocalUserScoreOnly(IUserProfile user, IScore score, Action<bool> callback)
		{
			try
			{
				ScoreData[0].Show(1, user.userName, score.value, false);
				callback(true);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "ShowLocalUserScoreOnly");
				callback(false);
			}
		}

		private void ShowTop10Score(ICollection<IScore> scores, IScore localUserScore, Action<bool> callback)
		{
			try
			{
				// An empty list counts as success, which shows the table with every row hidden.
				if (scores.Count == 0)
				{
					callback(true);

					return;
				}

				var userIds = scores.Select(score => score.userID).ToArray();

				Application.GooglePlay.LoadUsers(userIds, profiles =>
				{
					if (_disabled)
					{
						return;
					}

					var userProfiles = profiles.ToList();

					// Every requested id must have a loaded profile, otherwise the whole table
					// fails rather than showing partial rows.
					if (userProfiles.Count == 0 || userIds.Any(userId => userProfiles.All(profile => profile.id != userId)))
					{
						Log.Warning("Show top 10 score failed: not all user profiles loaded");
						callback(false);

						return;
					}

					var position = 1;

					// Positions come from the order by descending value, not from each score's
					// server rank.
					foreach (var score in scores.OrderByDescending(i => i.value))
					{
						if (position > 10)
						{
							return;
						}

						var profile = userProfiles.First(p => p.id == score.userID);
						// A row is highlighted only when the list has more than one score, so a
						// table holding just the player's entry shows no highlight.
						var isLocalUser = (localUserScore != null) && (scores.Count > 1) && (localUserScore.userID == profile.id);

						ScoreData[position-1].Show(position, profile.userName, score.value, isLocalUser);

						position++;
					}

					callback(true);
				});
			}
			catch (Exception ex)
			{
				Log.Error(ex, "ShowTop10Score");
				callback(false);
			}
		}

		private void ShowTop3AndLocalUserScore(IScore[] scores, IUserProfile localUser, Action<bool> callback)
		{
			try
			{
				// The top three by rank are taken from the first response before the second,
				// player-centered request.
				var top3Scores = scores.OrderBy(score => score.rank).Take(3).ToArray();

				Application.GooglePlay.LoadScores(GameManager.GetLeaderboardScoreId(), LeaderboardStart.PlayerCentered, 5, _mode, LeaderboardTimeSpan.AllTime, scoreData =>
				{
					if (_disabled)
					{
						return;
					}

					if (!scoreData.Valid)
					{
						Log.Warning("Show top 3 and local user score failed: valid: {0}, status: {1}", scoreData.Valid, scoreData.Status);
						callback(false);

						return;
					}

					if (scoreData.Scores.All(score => score.userID != localUser.id))
					{
						Log.Warning("Show top 3 and local user score failed: local user score not loaded");
						callback(false);

						return;
					}

					// Group rows start at index 4, so five scores fill indices 4 to 8; a larger
					// reply is rejected.
					if (scoreData.Scores.Length > 5)
					{
						Log.Warning("Show top 3 and local user score failed: loaded more then 5 scores");
						callback(false);

						return;
					}

					var groupScores = scoreData.Scores.OrderBy(score => score.rank).ToArray();
					// Union drops duplicate ids, for example when a top-three player also appears
					// in the player-centered window.
					var userIds = top3Scores.Select(score => score.userID).Union(groupScores.Select(score => score.userID)).ToArray();

					Application.GooglePlay.LoadUsers(userIds, profiles =>
					{
						if (_disabled)
						{
							return;
						}

						var userProfiles = profiles.ToList();

						if (userProfiles.Count == 0 || userIds.Any(userId => userProfiles.All(profile => profile.id != userId)))
						{
							Log.Warning("Show top 3 and local user score failed: not all user profiles loaded");
							callback(false);

							return;
						}

						for (var i = 0; i < top3Scores.Length; i++)
						{
							var score = top3Scores[i];
							var profile = userProfiles.First(p => p.id == score.userID);

							ScoreData[i].Show(i + 1, profile.userName, score.value, false);
						}

						for (var i = 0; i < groupScores.Length; i++)
						{
							var score = groupScores[i];
							var profile = userProfiles.First(p => p.id == score.userID);
							var isLocalUser = (localUser.id == profile.id);

							// This row shows the server rank rather than its position, e.g. rank
							// 57 for the player.
							ScoreData[i + 4].Show(score.rank, profile.userName, score.value, isLocalUser);
						}

						callback(true);
					});
				});
			}
			catch (Exception ex)
			{
				Log.Error(ex, "ShowTop3AndLocalUserScore");
				callback(false);
			}
		}

		#endregion

		#endregion
	}
}
