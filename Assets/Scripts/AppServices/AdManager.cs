/*
 * Decides when the game shows banner, interstitial and rewarded-video ads, and persists the tuning
 * values behind those decisions. AdManager.Load must run first: it loads or resets the saved
 * AdManagerConfiguration, revises the reward delays from past analytics sessions, creates the ad
 * service, and subscribes handlers to scene loads and to rewarded-video completion. Those handlers
 * and the public reward methods then read and update the shared configuration and save it after
 * each change. AdManagerConfiguration holds the values in memory and copies them to and from the
 * serializable AdManagerConfigurationXml record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Assets.Scripts.Helpers;
using Assets.Scripts.Scenes;
using UnityEngine;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Data;
using UnityFramework.Extensions;
using UnityFramework.Helpers;

namespace Assets.Scripts.AppServices
{
	public class AdManager
	{
		/// <summary>
		/// Set once in the constructor; the ad service is only assigned in Load, so members that
		/// use it depend on Load having run.
		/// </summary>
		private readonly GameApplication _application;
		private readonly GameManager _gameManager;
		private readonly AnalyticsServices _analytics;
		private readonly AdManagerConfiguration _configuration;
		private IAppodealServices _appodeal;

		/// <summary>
		/// Only one pending callback is kept; a second ShowRewardedVideo call before the video ends
		/// replaces the first.
		/// </summary>
		private Action _videoFinishedCallback;
		/// <summary>
		/// Counts successful levels toward the next interstitial; it is held in memory only, so it
		/// starts at zero each run.
		/// </summary>
		private int _successfullyFinishedLevels;

		/// <summary>
		/// Display rates (obtained / suggested) inside this band leave a reward delay unchanged.
		/// </summary>
		private readonly MinMaxValue<float> DisplayRateFixedRange = new MinMaxValue<float>(0.3f, 0.7f);
		/// <summary>
		/// Values in minutes, applied by ValidateConfiguration after every revision.
		/// </summary>
		private readonly MinMaxValue<int> ContinueRewardDelayLimit = new MinMaxValue<int>(5, 4320); // 5min to 3days
		private readonly MinMaxValue<int> ContinueRewardStartupDelayLimit = new MinMaxValue<int>(1, 5);
		private readonly MinMaxValue<int> StarsRewardDelayLimit = new MinMaxValue<int>(5, 4320); // 5min to 3days
		private readonly MinMaxValue<int> StarsRewardStartupDelayLimit = new MinMaxValue<int>(1, 5);

		/// <summary>
		/// Used twice: as the minimum total session count before any revision, and as the minimum
		/// count of filtered sessions before one reward's delay is revised.
		/// </summary>
		private const int SessionsForRevisionThreshold = 5;
		private const int DefaultInterstitialSuccessLevelsThreshold = 3;
		private const int DefaultInterstitialStarsThreshold = 60;
		private const int DefaultContinueRewardDelay = 10;
		private const int DefaultContinueRewardStartupDelay = 1;
		private const int DefaultStarsRewardDelay = 30;
		private const int DefaultStarsRewardStartupDelay = 1;

		public AdManager(GameApplication application)
		{
			_application = application;
			_gameManager = (GameManager)_application.GameManager;
			_analytics = _application.Analytics;
			_configuration = new AdManagerConfiguration();
		}

		public void Load()
		{
			// A failed load resets every value to zero or empty and saves that;
			// ReviseConfiguration then replaces the zeros with defaults or clamped values.
			if (!_configuration.Load())
			{
				_configuration.Reset();
				_configuration.Save();
			}

			// Runs before the ad service is created, so the thresholds and delays are final before
			// any handler reads them.
			ReviseConfiguration();

			if (Constants.AppodealEnabled)
			{
				// Personalized ads are used when consent was given, or, without consent, when a
				// stored country code is outside the EU set. With no consent and no known country,
				// ads are non-personalized.
				var personalizedAds = _configuration.HasGdprConsent;
				if (!personalizedAds && !string.IsNullOrEmpty(_configuration.CountryCode))
				{
					personalizedAds = !CountryInfo.IsEua(_configuration.CountryCode);
				}
				_appodeal = new AppodealServices(_analytics);
				_appodeal.Initialize(personalizedAds);
				_analytics.SendAppodealInitialized(personalizedAds);
			}
			else
			{
				_appodeal = new DisabledAppodealServices();
			}

			// The handlers run on every scene load; none of these subscriptions is removed here,
			// so Load is meant to be called once.
			_application.Scenes.SceneLoaded += HandleSceneLoadedForCountryAndGdpr;
			_application.Scenes.SceneLoaded += HandleSceneLoadedForBanner;
			_application.Scenes.SceneLoaded += HandleSceneLoadedForRewardedVideo;
			_application.Scenes.SceneLoaded += HandleSceneLoadedForInterstitial;
			_appodeal.RewardedVideoFinished += OnRewardedVideoFinished;
		}

		public void OnApplicationFocus()
		{
			// Guards against focus events that arrive before Load has created the ad service.
			if (_appodeal != null)
			{
				_appodeal.OnResume();
			}
		}

		private void HandleSceneLoadedForCountryAndGdpr(int sceneId, string sceneName, float loadingTime)
		{
			// get country
			if (string.IsNullOrEmpty(_configuration.CountryCode) && CountryDetector.CountryInfo != null)
			{
				_configuration.CountryCode = CountryDetector.CountryInfo.CountryCode;
				_configuration.Save();
			}

			// The dialog appears only on the Level scene, online, at level 5 or later, once per
			// install, and only for a known country in the EU set.
			if (sceneId != Scene.Level) return;
			if (!InternetConnectionChecker.IsAvailable) return;
			if (_gameManager.Progress.CurrentLevel < 5) return;
			if (_configuration.GdprConsentDialogShown) return;
			if (string.IsNullOrEmpty(_configuration.CountryCode)) return;
			if (!CountryInfo.IsEua(_configuration.CountryCode)) return;

			// show GDPR consent dialog
			if (sceneId == Scene.Level && _gameManager.Progress.CurrentLevel > 3)
			{
				// The shown flag is saved before the user answers, so closing the app with the
				// dialog open still counts as shown and it will not appear again.
				_configuration.GdprConsentDialogShown = true;
				_analytics.SendGdprConsentDialogAction("Shown");
				_application.GdprConsentDialog.Show(button =>
				{
					// Any answer other than Yes leaves consent false; the answer only affects ad
					// personalization on the next Load.
					if (button == MessageBoxButton.Yes)
						_configuration.HasGdprConsent = true;
					_configuration.Save();
					_analytics.SendGdprConsentDialogAction("Response:" + button);
				});
				_configuration.Save();
			}
		}

		public void HideBannerView()
		{
			_appodeal.HideBanner();
		}

		private void HandleSceneLoadedForBanner(int sceneId, string sceneName, float loadingTime)
		{
			if (sceneId == Scene.Levels)
			{
				// The banner is shown only on the Levels scene and hidden on Mode and Level; other
				// scenes leave its state unchanged.
				_application.StartCoroutine(ShowBannerCoroutine());
			}

			if (sceneId == Scene.Mode || sceneId == Scene.Level)
			{
				_appodeal.HideBanner();
			}
		}

		private IEnumerator ShowBannerCoroutine()
		{
			// Polls every half second until the loading screen is gone, so the banner does not
			// appear over it.
			while (_application.LoadingScreen.IsVisible)
			{
				yield return new WaitForSeconds(0.5f);
			}
			// do not show if another scene was loaded while waiting
			if (_application.Scenes.GetActiveScene() == Scene.Levels)
			{
				_appodeal.ShowBanner();
			}
		}

		public void ShowRewardedVideo(Action videoFinishedCallback)
		{
			// In the editor no ad is played; the reward is granted at once.
			if (Application.isEditor)
			{
				videoFinishedCallback();
				return;
			}

			_videoFinishedCallback = videoFinishedCallback;
			_appodeal.ShowRewardedVideo();
		}

		public void CacheRewardedVideo()
		{
			// Avoids starting a second download when one is in progress or a video is already
			// ready.
			if (_appodeal.IsRewardedVideoCaching() || _appodeal.IsRewardedVideoLoaded())
				return;
			_appodeal.CacheRewardedVideo();
		}

		private void HandleSceneLoadedForRewardedVideo(int sceneId, string sceneName, float loadingTime)
		{
			// Caching starts only when one of the rewards could currently be offered, so no video
			// is fetched that could not be used.
			if (ContinueRewardAllowed() || StarsRewardAllowed())
			{
				CacheRewardedVideo();
			}
		}

		private void OnRewardedVideoFinished()
		{
			if (_videoFinishedCallback != null)
			{
				// The callback is cleared after it runs, so a later finished event without a new
				// request grants nothing.
				_videoFinishedCallback();
				_videoFinishedCallback = null;
			}
		}

		public void LevelCompleted(bool success)
		{
			if (success)
			{
				// Stars are summed across all levels; until the player's total reaches the stars
				// threshold (60 by default) successful levels do not count toward interstitials.
				var totalCollectedStars = _gameManager.Progress.Levels.Sum(l => l.Stars);
				if (totalCollectedStars >= _configuration.InterstitialStarsThreshold)
				{
					_successfullyFinishedLevels++;
				}
			}
			else
			{
				// A failed level moves the counter back by one, never below zero.
				_successfullyFinishedLevels = Mathf.Max(0, _successfullyFinishedLevels - 1);
			}
		}

		private void HandleSceneLoadedForInterstitial(int sceneId, string sceneName, float loadingTime)
		{
			if (sceneId == Scene.Levels)
			{
				// Example with threshold 3: after two counted successes the counter is 2, so the
				// next Levels load caches an interstitial; after the third the counter is 3 and
				// the ad is shown if it finished loading.
				if (_successfullyFinishedLevels >= _configuration.InterstitialSuccessLevelsThreshold)
				{
					if (_appodeal.IsInterstitialLoaded())
					{
						// reset success counter only when interstitial is shown
						_successfullyFinishedLevels = 0;
						_appodeal.ShowInterstitial();
					}
					else
					{
						// did not show, changing counter to a big number to be shown almost on the next level completion
						_successfullyFinishedLevels = int.MaxValue / 2;
					}
				}
				else if (_successfullyFinishedLevels >= _configuration.InterstitialSuccessLevelsThreshold - 1)
				{
					if (_appodeal.IsInterstitialCaching() || _appodeal.IsInterstitialLoaded())
						return;
					_appodeal.CacheInterstitial();
				}
			}
		}

		public bool ContinueRewardAvailable()
		{
			// The editor skips the loaded-video check because no real ad is played there.
			if (Application.isEditor)
				return ContinueRewardAllowed();
			return ContinueRewardAllowed() && _appodeal.IsRewardedVideoLoaded();
		}

		public void ContinueRewardSuggested()
		{
			// These per-session counters feed GetDisplayRate when delays are revised in a later
			// run.
			_analytics.GetCurrentSession().AdManagerData.ContinueRewardSuggested++;
			_analytics.Save();
		}

		public void ContinueRewardObtained()
		{
			_analytics.GetCurrentSession().AdManagerData.ContinueRewardObtained++;
			_analytics.Save();

			// Stored time starts the delay before the continue reward may be offered again; it is
			// saved at minute precision.
			_configuration.ContinueRewardShown = DateTime.Now;
			_configuration.Save();
		}

		private bool ContinueRewardAllowed()
		{
			var session = _analytics.GetCurrentSession();
			var failedLevels = _analytics
				.GetLevelCompletionEvents()
				.Where(l => string.Equals(l.SessionId, session.Id))
				.Where(l => l.Action == LevelProgressAction.Failed);
			
			// The continue reward needs at least two failed-level events in the current session
			// before the timing checks are made.
			if (failedLevels.Count() < 2)
				return false;

			// check if last showing of reward was not too close and then session is not too early after starting
			var minutesFromLastView = (DateTime.Now - _configuration.ContinueRewardShown).TotalMinutes;
			var minutesFromStart = (DateTime.Now - _analytics.GetCurrentSession().GetTimeStamp()).TotalMinutes;

			// Both rules must hold: e.g. with delay 10 and startup delay 1, the reward is allowed
			// once 10 minutes have passed since the last one and 1 minute since the session began.
			return minutesFromLastView >= _configuration.ContinueRewardDelay &&
				minutesFromStart >= _configuration.ContinueRewardStartupDelay;
		}

		public bool StarsRewardAvailable()
		{
			if (Application.isEditor)
				return StarsRewardAllowed();
			return StarsRewardAllowed() && _appodeal.IsRewardedVideoLoaded();
		}

		public DateTime GetStarsRewardRemainingTime()
		{
			if (Application.isEditor)
				return _analytics.GetCurrentSession().GetTimeStamp() + TimeSpan.FromSeconds(30);

			// Returns the moment the stars reward becomes allowed: the later of the delay end
			// after the last reward and the startup delay end after session start, matching the
			// two rules in StarsRewardAllowed.
			var timeFromLastView = _configuration.StarsRewardShown + TimeSpan.FromMinutes(_configuration.StarsRewardDelay);
			var timeFromStart = _analytics.GetCurrentSession().GetTimeStamp() + TimeSpan.FromMinutes(_configuration.StarsRewardStartupDelay);
			return timeFromLastView > timeFromStart ? timeFromLastView : timeFromStart;
		}

		public void StarsRewardSuggested()
		{
			_analytics.GetCurrentSession().AdManagerData.StarsRewardSuggested++;
			_analytics.Save();
		}

		public void StarsRewardObtained()
		{
			_analytics.GetCurrentSession().AdManagerData.StarsRewardObtained++;
			_analytics.Save();

			// Restarts the stars reward delay; saved to the configuration so it survives restarts.
			_configuration.StarsRewardShown = DateTime.Now;
			_configuration.Save();
		}

		private bool StarsRewardAllowed()
		{
			// check if last showing of reward was not too close and then session is not too early after starting
			var minutesFromLastView = (DateTime.Now - _configuration.StarsRewardShown).TotalMinutes;
			var minutesFromStart = (DateTime.Now - _analytics.GetCurrentSession().GetTimeStamp()).TotalMinutes;

			return minutesFromLastView >= _configuration.StarsRewardDelay &&
				minutesFromStart >= _configuration.StarsRewardStartupDelay;
		}

		private void ReviseConfiguration()
		{
			Log("Revising configuration ...");
			try
			{
				var sessions = _analytics.GetSessions();
				// With fewer than five recorded sessions every tuned value is overwritten with the
				// defaults, including any revised delays.
				if (sessions.Count < SessionsForRevisionThreshold)
				{
					SetDefaultConfiguration();
					ResolutionCommon(ResolutionId.DefaultValuesUsed, ResolutionInfo.NoSessions);
					// This early return still runs the finally block, so the values are clamped
					// and saved on both paths; only the finished message is skipped.
					return;
				}
				else
				{
					// Only the two reward delays are revised from data; interstitial thresholds
					// and startup delays keep their stored values and are only checked in
					// ValidateConfiguration.
					ReviseStars();
					ReviseContinue();
				}
			}
			finally
			{
				// After a reset, zero delays are raised here to the lower limits (5 and 1 minutes)
				// and zero thresholds are replaced with their defaults.
				ValidateConfiguration();
				_configuration.Save();
			}
			Log("Revising configuration finished");
		}

		private void ReviseStars()
		{
			// A null result keeps the stored delay.
			var resultDelay = ReviseDelay(RewardId.StarsReward, DefaultStarsRewardDelay, StarsRewardDelayLimit);
			if (resultDelay != null)
			{
				_configuration.StarsRewardDelay = resultDelay.Value;
			}
		}

		private void ReviseContinue()
		{
			// recalculation of delay for "continue" reward
			var resultDelay = ReviseDelay(RewardId.ContinueReward, DefaultContinueRewardDelay, ContinueRewardDelayLimit);
			if (resultDelay != null)
			{
				_configuration.ContinueRewardDelay = resultDelay.Value;
			}
		}

		private int? ReviseDelay(RewardId rewardId, int defaultDelay, MinMaxValue<int> limit)
		{
			// Only sessions newer than the last revision that offered this reward are used, so
			// each session is counted in at most one revision.
			var sessions = GetSessionsForRevision(rewardId);
			if (sessions.Length < SessionsForRevisionThreshold)
			{
				ResolutionReward(ResolutionId.DelayNotChanged, rewardId, ResolutionInfo.NoSessions);
				return null;
			}

			// The newest session is recorded before the rate is checked, so these sessions are
			// consumed even when the delay is left unchanged.
			SetLastRevisedSession(sessions, rewardId);

			var displayRate = GetDisplayRate(sessions, rewardId);
			_analytics.SendAdManagerRewardDisplayRate(rewardId, displayRate);

			if (displayRate.IsWithin(DisplayRateFixedRange.Min, DisplayRateFixedRange.Max))
			{
				ResolutionReward(ResolutionId.DelayNotChanged, rewardId, ResolutionInfo.DisplayRateInFixedRange);
				return null;
			}

			// High take-up shortens the delay. Example for the stars reward: rate 0.76 gives
			// InverseLerp 0.2 and Lerp(30, 5, 0.2) = about 25 minutes.
			if (displayRate >= DisplayRateFixedRange.Max)
			{
				if (Mathf.Approximately(displayRate, 1f))
				{
					// Half the lower limit, rounded; ValidateConfiguration then clamps it back up
					// to the lower limit.
					var delay = Mathf.RoundToInt(limit.Min / 2f);
					ResolutionReward(ResolutionId.DelayReducedToMinValue, rewardId);
					return delay;
				}
				else
				{
					var normalizedRate = Mathf.InverseLerp(DisplayRateFixedRange.Max, 1f, displayRate);
					var delay = Mathf.Lerp(defaultDelay, limit.Min, normalizedRate).ToInt32();
					ResolutionReward(ResolutionId.DelayReducedToDefaultToMinValue, rewardId);
					return delay;
				}
			}
			// Low take-up lengthens the delay using the gaps between the sessions, measured in
			// minutes.
			if (displayRate <= DisplayRateFixedRange.Min)
			{
				int minPeriod, avgPeriod, maxPeriod;
				GetSessionMetrics(sessions, out minPeriod, out maxPeriod, out avgPeriod);
				if (Mathf.Approximately(displayRate, 0f))
				{
					// Example: a longest gap of 600 minutes gives 1800, well under the 4320-minute
					// cap.
					var delay = maxPeriod * 3;
					var info = GetInfoForDelay(delay);
					ResolutionReward(ResolutionId.DelayIncreasedToMaxValue, rewardId, info);
					return Mathf.Min(delay, limit.Max);
				}
				else
				{
					// Example: rate 0.15 gives InverseLerp 0.5; with longest gap 600 and average
					// 200 the delay becomes 400 minutes, reported in the 6-to-12-hour band.
					var normalizedRate = Mathf.InverseLerp(0, DisplayRateFixedRange.Min, displayRate);
					var delay = Mathf.Lerp(maxPeriod, avgPeriod, normalizedRate).ToInt32();
					var info = GetInfoForDelay(delay);
					ResolutionReward(ResolutionId.DelayIncreasedToAvgToMaxValue, rewardId, info);
					return Mathf.Min(delay, limit.Max);
				}
			}
			return null;
		}

		private void ValidateConfiguration()
		{
			_configuration.ContinueRewardDelay = Mathf.Clamp(_configuration.ContinueRewardDelay,
				ContinueRewardDelayLimit.Min, ContinueRewardDelayLimit.Max);
			_configuration.ContinueRewardStartupDelay = Mathf.Clamp(_configuration.ContinueRewardStartupDelay,
				ContinueRewardStartupDelayLimit.Min, ContinueRewardStartupDelayLimit.Max);
			_configuration.StarsRewardDelay = Mathf.Clamp(_configuration.StarsRewardDelay,
				StarsRewardDelayLimit.Min, StarsRewardDelayLimit.Max);
			_configuration.StarsRewardStartupDelay = Mathf.Clamp(_configuration.StarsRewardStartupDelay,
				StarsRewardStartupDelayLimit.Min, StarsRewardStartupDelayLimit.Max);
			// Zero or negative thresholds, such as those left by Reset, fall back to the defaults
			// 3 and 60.
			if (_configuration.InterstitialSuccessLevelsThreshold <= 0)
				_configuration.InterstitialSuccessLevelsThreshold = DefaultInterstitialSuccessLevelsThreshold;
			if (_configuration.InterstitialStarsThreshold <= 0)
				_configuration.InterstitialStarsThreshold = DefaultInterstitialStarsThreshold;
		}

		private void SetDefaultConfiguration()
		{
			_configuration.InterstitialSuccessLevelsThreshold = DefaultInterstitialSuccessLevelsThreshold;
			_configuration.InterstitialStarsThreshold = DefaultInterstitialStarsThreshold;
			_configuration.ContinueRewardDelay = DefaultContinueRewardDelay;
			_configuration.ContinueRewardStartupDelay = DefaultContinueRewardStartupDelay;
			_configuration.StarsRewardDelay = DefaultStarsRewardDelay;
			_configuration.StarsRewardStartupDelay = DefaultStarsRewardStartupDelay;
		}

		private void SetLastRevisedSession(Session[] sessionsForRevision, RewardId rewardId)
		{
			// Sessions from GetSessionsForRevision are already sorted, but sorting again keeps
			// this correct for any input order.
			var lastSession = sessionsForRevision.OrderBy(s => s.GetTimeStamp()).Last();
			switch (rewardId)
			{
				case RewardId.StarsReward:
					_configuration.LastStarsRevisedSession = lastSession.Id;
					break;
				case RewardId.ContinueReward:
					_configuration.LastContinueRevisedSession = lastSession.Id;
					break;
				default:
					throw new ArgumentOutOfRangeException("rewardId", rewardId, null);
			}
		}

		private float GetDisplayRate(Session[] sessionsForRevision, RewardId rewardId)
		{
			// Every session here has more than zero suggestions for this reward, so the total is
			// positive and the division below is defined.
			var totalSuggested = sessionsForRevision.Sum(
				s => rewardId == RewardId.StarsReward ?
					s.AdManagerData.StarsRewardSuggested :
					s.AdManagerData.ContinueRewardSuggested);
			var totalObtained = sessionsForRevision.Sum(
				s => rewardId == RewardId.StarsReward ? 
					s.AdManagerData.StarsRewardObtained : 
					s.AdManagerData.ContinueRewardObtained);

			// Clamped because a session could record more obtained rewards than suggested ones.
			return Mathf.Clamp(totalObtained / (float)totalSuggested, 0f, 1f);
		}

		private Session[] GetSessionsForRevision(RewardId rewardId)
		{
			var result = _analytics.GetSessions().AsEnumerable();
			string lastRevisedSessionId;
			
			// filtering for only those sessions with relevant total suggested
			switch (rewardId)
			{
				case RewardId.StarsReward:
					result = result
						.Where(s => s.AdManagerData.StarsRewardSuggested > 0);
					lastRevisedSessionId = _configuration.LastStarsRevisedSession;
					break;
				case RewardId.ContinueReward:
					result = result
						.Where(s => s.AdManagerData.ContinueRewardSuggested > 0);
					lastRevisedSessionId = _configuration.LastContinueRevisedSession;
					break;
				default:
					throw new ArgumentOutOfRangeException("rewardId", rewardId, null);
			}

			// filtering for only those sessions which were played later (chronologically)
			var lastRevisedSession = !string.IsNullOrEmpty(lastRevisedSessionId)
				? _analytics.GetSessions().FirstOrDefault(s => string.Equals(s.Id, lastRevisedSessionId))
				: null;
			if (lastRevisedSession != null)
			{
				result = result.Where(s => s.GetTimeStamp() > lastRevisedSession.GetTimeStamp());
			}

			// Ascending time order is required by GetSessionMetrics, which measures gaps between
			// neighbours.
			return result.OrderBy(s => s.GetTimeStamp()).ToArray();
		}

		/// <summary>
		/// Computes gaps in whole minutes between consecutive sessions; callers pass at least five
		/// sessions, so there are at least four gaps and the average never divides by zero.
		/// </summary>
		private void GetSessionMetrics(Session[] sessions, out int minPeriod, out int maxPeriod, out int avgPeriod)
		{
			minPeriod = int.MaxValue;
			maxPeriod = int.MinValue;
			avgPeriod = 0;
			for (var index = 0; index < sessions.Length - 1; index++)
			{
				var periodMinutes = (sessions[index + 1].GetTimeStamp().Subtract(sessions[index].GetTimeStamp())).TotalMinutes.ToInt32();
				minPeriod = Mathf.Min(minPeriod, periodMinutes);
				maxPeriod = Mathf.Max(maxPeriod, periodMinutes);
				avgPeriod += periodMinutes;
			}
			// Example: sessions at 0, 100, 300 and 600 minutes give gaps 100, 200, 300; min 100,
			// max 300, average 200.
			avgPeriod = (avgPeriod / (sessions.Length - 1f)).ToInt32();
		}

		private string GetInfoForDelay(int delay)
		{
			// Maps a delay in minutes to a time band label for logging and analytics.
			if (delay.IsWithin(0, 60)) return ResolutionInfo.DelayFrom0HTo1H;
			if (delay.IsWithin(60, 360)) return ResolutionInfo.DelayFrom1HTo6H;
			if (delay.IsWithin(360, 720)) return ResolutionInfo.DelayFrom6HTo12H;
			if (delay.IsWithin(720, 1440)) return ResolutionInfo.DelayFrom12HTo1D;
			if (delay.IsWithin(1440, 4320)) return ResolutionInfo.DelayFrom1DTo3D;
			return ResolutionInfo.DelayMoreThan3D;
		}

		private void Log(string message)
		{
			UnityFramework.Log.Message("AdManager: " + message);
		}

		private void ResolutionCommon(ResolutionId resolutionId, string resolutionInfo)
		{
			UnityFramework.Log.Message(
				"AdManager common resolution: {0} ({1})",
				resolutionId,
				resolutionInfo);

			_analytics.SendAdManagerCommonResolution(resolutionId, resolutionInfo);
		}

		/// <summary>
		/// Logs the decision for one reward and sends it to analytics; resolutionInfo may be null.
		/// </summary>
		private void ResolutionReward(ResolutionId resolutionId, RewardId rewardId, string resolutionInfo = null)
		{
			UnityFramework.Log.Message(
				"AdManager reward resolution: {0} ({1}) (Reward: {2})",
				resolutionId,
				resolutionInfo,
				rewardId);

			_analytics.SendAdManagerRewardResolution(resolutionId, rewardId, resolutionInfo);
		}
	}

	/// <summary>
	/// In-memory copy of the ad settings, loaded from and saved to a stored file through the base
	/// class.
	/// </summary>
	internal class AdManagerConfiguration : StateDtoWrapper<AdManagerConfigurationXml>
	{
		public AdManagerConfiguration()
		{
		}

		protected override string FileName { get { return "c5dac968-c7a6-490e-aa83-70edc933abf6"; } }

		public string LastStarsRevisedSession { get; set; }
		public string LastContinueRevisedSession { get; set; }
		public int InterstitialSuccessLevelsThreshold { get; set; }
		public int InterstitialStarsThreshold { get; set; }
		public int ContinueRewardDelay { get; set; }
		public int ContinueRewardStartupDelay { get; set; }
		public DateTime ContinueRewardShown { get; set; }
		public int StarsRewardDelay { get; set; }
		public int StarsRewardStartupDelay { get; set; }
		public DateTime StarsRewardShown { get; set; }
        public string CountryCode { get; set; }
	    public bool HasGdprConsent { get; set; }
	    public bool GdprConsentDialogShown { get; set; }

	    public override void CopyFrom(AdManagerConfigurationXml source)
		{
			LastStarsRevisedSession = source.LastStarsRevisedSession;
			LastContinueRevisedSession = source.LastContinueRevisedSession;
			InterstitialSuccessLevelsThreshold = source.InterstitialSuccessLevelsThreshold;
			InterstitialStarsThreshold = source.InterstitialStarsThreshold;
			ContinueRewardDelay = source.ContinueRewardDelay;
			ContinueRewardStartupDelay = source.ContinueRewardStartupDelay;
			// A missing or empty stored time reads as DateTime.MinValue, which counts as never
			// shown.
			ContinueRewardShown = string.IsNullOrEmpty(source.ContinueRewardShown) ? DateTime.MinValue : DateTime.Parse(source.ContinueRewardShown);
			StarsRewardDelay = source.StarsRewardDelay;
			StarsRewardStartupDelay = source.StarsRewardStartupDelay;
			StarsRewardShown = string.IsNullOrEmpty(source.StarsRewardShown) ? DateTime.MinValue : DateTime.Parse(source.StarsRewardShown);
            CountryCode = source.CountryCode;
		    HasGdprConsent = source.HasGdprConsent;
		    GdprConsentDialogShown = source.GdprConsentDialogShown;
		}

		public override void CopyTo(AdManagerConfigurationXml destination)
		{
			destination.LastStarsRevisedSession = LastStarsRevisedSession;
			destination.LastContinueRevisedSession = LastContinueRevisedSession;
			destination.InterstitialSuccessLevelsThreshold = InterstitialSuccessLevelsThreshold;
			destination.InterstitialStarsThreshold = InterstitialStarsThreshold;
			destination.ContinueRewardDelay = ContinueRewardDelay;
			destination.ContinueRewardStartupDelay = ContinueRewardStartupDelay;
			// The "g" format drops seconds, so reloaded times are at minute precision, and reading
			// uses DateTime.Parse with the current culture.
			destination.ContinueRewardShown = ContinueRewardShown.ToString("g");
			destination.StarsRewardDelay = StarsRewardDelay;
			destination.StarsRewardStartupDelay = StarsRewardStartupDelay;
			destination.StarsRewardShown = StarsRewardShown.ToString("g");
            destination.CountryCode = CountryCode;
		    destination.HasGdprConsent = HasGdprConsent;
		    destination.GdprConsentDialogShown = GdprConsentDialogShown;
		}

		/// <summary>
		/// Zero values here are not usable as-is; ReviseConfiguration and ValidateConfiguration in
		/// AdManager replace them.
		/// </summary>
		public override void Reset()
		{
			UnityFramework.Log.Warning("Reset AdManagerConfiguration");
			LastStarsRevisedSession = null;
			LastContinueRevisedSession = null;
			InterstitialSuccessLevelsThreshold = 0;
			InterstitialStarsThreshold = 0;
			ContinueRewardDelay = 0;
			ContinueRewardStartupDelay = 0;
			ContinueRewardShown = DateTime.MinValue;
			StarsRewardDelay = 0;
			StarsRewardStartupDelay = 0;
			StarsRewardShown = DateTime.MinValue;
            CountryCode = null;
		    HasGdprConsent = false;
		    GdprConsentDialogShown = false;
		}
	}

	/// <summary>
	/// Flat serializable record of the settings; reward times are kept as strings written by
	/// AdManagerConfiguration.CopyTo.
	/// </summary>
	[Serializable]
	public class AdManagerConfigurationXml : IStateDto
	{
		public string LastStarsRevisedSession;
		public string LastContinueRevisedSession;
		public int InterstitialSuccessLevelsThreshold;
		public int InterstitialStarsThreshold;
		public int ContinueRewardDelay;
		public int ContinueRewardStartupDelay;
		public string ContinueRewardShown;
		public int StarsRewardDelay;
		public int StarsRewardStartupDelay;
		public string StarsRewardShown;
        public string CountryCode;
	    public bool HasGdprConsent;
	    public bool GdprConsentDialogShown;
	}
}
