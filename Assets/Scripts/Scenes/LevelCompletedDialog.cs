/*
 * Displays the end-of-level results panel and handles the player's choice after it. Show stores
 * the level's action and data, localizes the texts, slides the dialog in, stops the level music
 * and starts three concurrent coroutines that animate the stars, the score bar and the enemies
 * bar. A button click goes through Close, which hides the dialog and then either completes the
 * level or reloads it. A finished rewarded video only sets a flag, and Update later acts on it by
 * hiding the dialog and calling the data's ContinueLevel. Show must run before any of this,
 * because every other path reads the stored data and action.
 */
using Assets.Scripts.UI;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Extensions;
using UnityFramework.Helpers;

namespace Assets.Scripts.Scenes
{
	public class LevelCompletedDialog : ApplicationScript<GameApplication, GameManager>
	{
		/// <summary>
		/// Multiplies deltaTime, so each bar fills in about 1 / 2.0 = 0.5 seconds.
		/// </summary>
		private const float BarLoadingSpeed = 2.0f;
		private LevelProgressData _data;
		private LevelProgressAction _action;
		/// <summary>
		/// Set by the rewarded video callback and consumed once in Update.
		/// </summary>
		private bool _continueRequested;

		public GameObject Viewer;
		public SlideController Dialog;
		public Text TitleText;
		public Text StarsText;
		public Text ScoreText;
		public Text BestText;
		public Text EarnedText;
		public Text StarsBestText;
		public Text StarsEarnedText;
		public Text ScoreBestText;
		public Text ScoreEarnedText;
		public Button ButtonRestart;
		public Button ButtonNext;
		public Button ButtonContinue;
		public LevelCompletedStar[] Stars;
		public BarController Score;
		public BarController Enemies;
		public AudioSource ASScoreBar;
		public AudioSource ASEnemiesBar;

		public bool IsVisible
		{
			get { return Viewer.activeSelf; }
		}

		public void Show(LevelProgressAction action, LevelProgressData data)
		{
			_data = data;
			_action = action;
			// Localize throws for a mode other than Campaign or Survival, so in that case the
			// viewer is never activated.
			Localize();
			Viewer.SetActive(true);
			Dialog.Show();
			Application.SoundManager.Play(Sound.DialogSwishIn);
			Application.SoundManager.Stop(Music.Level);
			// Stars start hidden, and ShowStarsCoroutine reveals only as many as the level earned.
			Stars.ForEach(s => s.gameObject.SetActive(false));
			StartCoroutine(ShowStarsCoroutine());
			StartCoroutine(ShowScoreCoroutine());
			StartCoroutine(ShowEnemiesCoroutine());
			StarsBestText.text = _data.BestStars.ToString();
			StarsEarnedText.text = _data.EarnedStars.ToString();
			ScoreBestText.text = _data.BestScore.ToString();
			ScoreEarnedText.text = _data.EarnedScore.ToString();

			// Continue is offered only for a failed campaign level with a connection; in every
			// other case the button is hidden.
			if (GameManager.GameMode == GameMode.Campaign && _action == LevelProgressAction.Failed &&
				InternetConnectionChecker.IsAvailable)
			{
				var c = ButtonContinue.GetComponent<ContinueButton>();
				c.TryActivate();
			}
			else
			{
				ButtonContinue.SetActive(false);
			}

			// Star totals are shown only in campaign mode.
			StarsText.SetActive(GameManager.GameMode == GameMode.Campaign);
			StarsBestText.SetActive(GameManager.GameMode == GameMode.Campaign);
			StarsEarnedText.SetActive(GameManager.GameMode == GameMode.Campaign);
		}

		public void OnButtonClick(int id)
		{
			Application.SoundManager.Play(Sound.ButtonClick);
			// An id that is not in the enum falls back to Back; for example, id 99 completes the
			// level as Back does.
			LevelCompletedDialoggButton button = Enum.IsDefined(typeof(LevelCompletedDialoggButton), id) ?
				(LevelCompletedDialoggButton) id : LevelCompletedDialoggButton.Back;
			Close(button);
		}

		private void Start()
		{
			Viewer.SetActive(false);
			Stars.ForEach(s => s.gameObject.SetActive(false));
			var c = ButtonContinue.GetComponent<ContinueButton>();
			c.SetVideoFinishedCallback(OnRewardedVideoFinished);
		}

		private void Update()
		{
			// The flag is cleared before Hide, so one video callback triggers only one hide and
			// one ContinueLevel call.
			if (_continueRequested)
			{
				_continueRequested = false;
				Dialog.Hide(() =>
				{
					Viewer.SetActive(false);
					if (Application.PauseDialog.IsVisible)
					{
						Application.PauseDialog.Close();
					}
					_data.ContinueLevel();
				});
				Application.SoundManager.Play(Sound.DialogSwishOut);
			}
		}

		private void Localize()
		{
			Language language = GameManager.Settings.Language;
			ResourceString resourceString;

			switch (GameManager.GameMode)
			{
				case GameMode.Campaign:
					resourceString = _action == LevelProgressAction.Completed
						? ResourceStrings.LevelCompleted : ResourceStrings.LevelFailed;
					break;
				case GameMode.Survival:
					resourceString = ResourceStrings.LevelCompleted;
					break;
				default:
					throw new ArgumentOutOfRangeException("GameMode");
			}

			Localization.Localize(language, resourceString, TitleText);
			Localization.Localize(language, ResourceStrings.Restart, ButtonRestart);
			Localization.Localize(language, ResourceStrings.Next, ButtonNext);
			Localization.Localize(language, ResourceStrings.Continue, ButtonContinue);
			Localization.Localize(language, ResourceStrings.Stars, StarsText);
			Localization.Localize(language, ResourceStrings.Score, ScoreText);
			Localization.Localize(language, ResourceStrings.BestResult, BestText);
			Localization.Localize(language, ResourceStrings.Earned, EarnedText);
		}

		/// <summary>
		/// The follow-up runs only after the hide animation ends. Only Back and Restart have
		/// follow-up actions; any other enum value just hides the viewer.
		/// </summary>
		private void Close(LevelCompletedDialoggButton button)
		{
			Dialog.Hide(() =>
			{
				Viewer.SetActive(false);
				if (button == LevelCompletedDialoggButton.Back)
				{
					GameManager.CompleteLevel(_action, _data);
				}
				if (button == LevelCompletedDialoggButton.Restart)
				{
					// Analytics gets the replay variant: Completed becomes ReplayedCompleted and
					// anything else becomes ReplayedFailed.
					var action = _action == LevelProgressAction.Completed
						? LevelProgressAction.ReplayedCompleted : LevelProgressAction.ReplayedFailed;
					Application.Analytics.SendLevelProgress(action, _data);
					GameManager.ReloadLevel();
				}
			});
			Application.SoundManager.Play(Sound.DialogSwishOut);
		}

		private IEnumerator ShowScoreCoroutine()
		{
			ASScoreBar.volume = 0.7f;
			Application.SoundManager.PlaySound(ASScoreBar, true);

			// At 60 fps each frame adds about 0.033, so the loop runs about 30 frames and exits
			// once time passes 1.
			for (var time = 0.0f; time <= 1.0f; )
			{
				// For example, with LevelScore 1000 and time 0.5 the bar shows 500, with the
				// fraction floored away.
				var score = Mathf.Lerp(0, (int) _data.LevelScore, time);
				Score.Set(Mathf.FloorToInt(score), (int) _data.MaxScore);
				time += Time.deltaTime * BarLoadingSpeed;
				yield return new WaitForEndOfFrame();
			}

			// The last value set inside the loop can fall short of the score, so the bar is
			// snapped to the exact value here.
			Score.Set((int) _data.LevelScore, (int) _data.MaxScore);
			Application.SoundManager.StopSound(ASScoreBar);
		}

		private IEnumerator ShowEnemiesCoroutine()
		{
			ASEnemiesBar.volume = 0.7f;
			Application.SoundManager.PlaySound(ASEnemiesBar, true);

			// Uses the same pacing and final snap as the score bar.
			for (var time = 0.0f; time <= 1.0f; )
			{
				var enemies = Mathf.Lerp(0, _data.LevelEnemies, time);
				Enemies.Set(Mathf.FloorToInt(enemies), _data.MaxEnemies);
				time += Time.deltaTime * BarLoadingSpeed;
				yield return new WaitForEndOfFrame();
			}

			Enemies.Set(_data.LevelEnemies, _data.MaxEnemies);
			Application.SoundManager.StopSound(ASEnemiesBar);
		}

		private IEnumerator ShowStarsCoroutine()
		{
			// Each star starts 0.3 seconds after the previous one, without waiting for it to land.
			// Any LevelStars above 3 throws once index 3 reaches the position helpers.
			for (var i = 0; i < _data.LevelStars; i++)
			{
				yield return new WaitForSeconds(0.3f);
				StartCoroutine(ShowStarCoroutine(i));
			}
		}

		/// <summary>
		/// The star starts at ten times its size, fully transparent and below its slot. It then
		/// eases into place with SmoothStep over about 0.25 seconds, since time advances at
		/// deltaTime * 4.
		/// </summary>
		private IEnumerator ShowStarCoroutine(int star)
		{
			var image = Stars[star].GetComponent<Image>();
			var initPosition = GetStarInitPosition(star);
			var targetPosition = GetStarTargetPosition(star);
			var time = 0.0f;

			Stars[star].transform.localPosition = initPosition;
			Stars[star].transform.localScale = new Vector2(10.0f, 10.0f);
			Stars[star].gameObject.SetActive(true);

			if (Specification.Graphics.LevelCompletedStarSmokeEnabled)
			{
				// Single throws unless there is exactly one child named Smoke.
				Stars[star].transform.FindChildrenByName("Smoke").Single()
					.GetComponent<ParticleSystem>().Play();
			}

			Stars[star].ASFlight.volume = 0.7f;
			Application.SoundManager.PlaySound(Stars[star].ASFlight);

			while (time <= 1.0f)
			{
				var x = Mathf.SmoothStep(initPosition.x, targetPosition.x, time);
				var y = Mathf.SmoothStep(initPosition.y, targetPosition.y, time);
				var scale = Mathf.SmoothStep(10.0f, 1.0f, time);
				var alpha = Mathf.SmoothStep(0.0f, 1.0f, time);
				Stars[star].transform.localPosition = new Vector2(x, y);
				Stars[star].transform.localScale = new Vector3(scale, scale, 1.0f);
				image.color = new Color(1.0f, 1.0f, 1.0f, alpha);
				time += Time.deltaTime * 4.0f;
				yield return new WaitForEndOfFrame();
			}

			// The shower starts only after landing, and the smoke is stopped at the same moment.
			if (Specification.Graphics.LevelCompletedStarShowerEnabled)
			{
				Stars[star].transform.FindChildrenByName("Shower").Single()
					.GetComponent<ParticleSystem>().Play();
			}

			if (Specification.Graphics.LevelCompletedStarSmokeEnabled)
			{
				Stars[star].transform.FindChildrenByName("Smoke").Single()
					.GetComponent<ParticleSystem>().Stop();
			}

			// The loop exits on a frame where time was just below 1, so the position, scale and
			// alpha are snapped to their end values.
			Stars[star].transform.localPosition = new Vector2(targetPosition.x, targetPosition.y);
			Stars[star].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			Stars[star].ASHit.volume = 0.4f;
			Application.SoundManager.PlaySound(Stars[star].ASHit);
		}

		/// <summary>
		/// Only indices 0 to 2 have slots; the middle star sits higher than the outer two.
		/// </summary>
		private Vector2 GetStarTargetPosition(int star)
		{
			switch (star)
			{
				case 0: return new Vector2(-100.0f, -15.0f);
				case 1: return new Vector2(0.0f, 0.0f);
				case 2: return new Vector2(100.0f, -15.0f);
				default: throw new IndexOutOfRangeException();
			}
		}

		private Vector2 GetStarInitPosition(int star)
		{
			switch (star)
			{
				case 0: return new Vector2(-500.0f, -400.0f);
				case 1: return new Vector2(0.0f, -400.0f);
				case 2: return new Vector2(500.0f, -400.0f);
				default: throw new IndexOutOfRangeException();
			}
		}

		private void OnRewardedVideoFinished()
		{
			_continueRequested = true;
		}
	}
}
