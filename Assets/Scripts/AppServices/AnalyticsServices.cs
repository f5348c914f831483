/*
 * Collects gameplay, advertising, purchase and error telemetry and forwards each item as an event
 * or screen hit to the injected IGoogleAnalytics. It also keeps a small persisted record in
 * AnalyticsData. Load must run before anything else: it restores or resets the stored data, works
 * out the first-run and new-version flags, creates the current Session and starts the analytics
 * session, then assigns the installation id and the current version and saves. Most Send methods
 * build one EventHitBuilder with a category, an action and an optional label, then log it.
 * Campaign level progress and the first purchase also write through to AnalyticsData.
 * AnalyticsData converts to and from AnalyticsDataXml and reloads sessions and level events sorted
 * by timestamp.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Assets.Scripts.Helpers;
using Assets.Scripts.Scenes;

using UnityEngine;

using UnityFramework;
using UnityFramework.Data;
using UnityFramework.Extensions;
using UnityFramework.Helpers;

namespace Assets.Scripts.AppServices {
	public partial class AnalyticsServices {

		/// <summary>
		/// The {0:D4} placeholder zero-pads the level number so that categories sort as text, for
		/// example level 12 becomes "Level progress 0012".
		/// </summary>
		private const string LevelProgressCampaignCategory = "Level progress {0:D4}";
		private const string LevelProgressSurvivalCategory = "Level progress survival";

		private const string UpgradesProgressCategory = "Upgrades progress {0}";
		private const string UpgradesProgressAllCategory = "Upgrades progress All";

		private const string AdManagerCommonResolutionCategory = "AdManager resolution Common";
		private const string AdManagerRewardResolutionCategory = "AdManager resolution {0}";
		private const string AdManagerRewardDisplayRateCategory = "AdManager display rate {0}";
		private const string AdManagerRewardDisplayRateAction = "Measured";
		private const string AdManagerRewardCategory = "AdManager reward {0}";
		private const string AdManagerRewardUsedAction = "Used";
		private const string AdManagerRewardSuggestedAction = "Suggested";
		private const string AdManagerContentLoadingTimeCategory = "AdManager content loading time";
		private const string AdManagerRewardedVideo = "Rewarded Video";
		private const string AdManagerInterstitial = "Interstitial";

		private const string SceneCategory = "Scene {0}";
		private const string LoadingTimeAction = "Loading time";

		private const string LeaderboardScreen = "Leaderboard screen";
		private const string StoreScreen = "Store screen";

		private const string RateUsCategory = "RateUs";
		private const string RateUsActionCategory = "RateUs action";
		private const string RateUsShownAction = "Shown";

		private const string FeedbackCategory = "Feedback";

		private const string ErrorCategory = "Error";
		private const string ErrorHandledCategory = "Error handled";

		private const string DemoLevelCompletedCategory = "Demo level completed";

		private const string SysInfoProcessorNameCategory = "SysInfo: Processor name";

		private const string PurchaseProcessedCategory = "Purchase processed";
		private const string PurchaseProcessedFirstTimeCategory = "Purchase processed (first)";

		private const string GdprConsentDialogActionCategory = "GDPR consent dialog action";

		private const string AppodealInitializedCategory = "Appodeal initialized";

		private const string IssueCategory = "Issue";

		private const string IssueFeedbackActionCategory = "Issue feedback action";

		private const string BetaTesterEmailCategory = "Beta tester email";

		private const string PlayerPrefsCheckCategory = "PlayerPrefs check";

		/// <summary>
		/// GetInstallationId returns this value whenever the stored installation id is empty or
		/// fails TryParseGuid.
		/// </summary>
		private const string InstallationIdFallback = "abc3ae12ba564f3fa5e330d2402e5d11";

		private const int CategoryMaxBytes = 150;
		private const int ActionMaxBytes = 500;
		private const int LabelMaxBytes = 500;

		private readonly IGoogleAnalytics _googleAnalytics;
		private readonly AnalyticsData _data;
		/// <summary>
		/// Holds the error strings sent during this object's lifetime, so that SendError can
		/// suppress repeats when oncePerSession is set.
		/// </summary>
		private readonly List<string> _sentErrors = new List<string>();

		private bool _firstRun;
		private bool _firstVersionRun;
		/// <summary>
		/// Stays at (MaxValue, MaxValue) unless Load finds that the stored version differs from
		/// Application.version.
		/// </summary>
		private Version _firstVersionRunFrom;

		/// <summary>
		/// Remains null until Load calls InitializeSession, and campaign SendLevelProgress reads
		/// its Id, so Load must come first.
		/// </summary>
		private Session _session;

		public AnalyticsServices(IGoogleAnalytics googleAnalytics) {
			_googleAnalytics = googleAnalytics;
			_data = new AnalyticsData();
		}

		public bool FirstRun { get { return _firstRun; } }
		public bool FirstVersionRun { get { return _firstVersionRun; } }
		public Version FirstVersionRunFrom { get { return _firstVersionRunFrom; } }
		/// <summary>
		/// Parses Application.version with ToVersion, using 0.0 as the fallback argument.
		/// </summary>
		public Version CurrentVersion { get { return Application.version.ToVersion(new Version(0, 0)); } }

		public Session GetCurrentSession() {
			return _session;
		}

		/// <summary>
		/// Copies the queue into a list, so callers get a snapshot that later enqueues do not
		/// change.
		/// </summary>
		public ReadOnlyCollection<Session> GetSessions() {
			return _data.Sessions.ToList().AsReadOnly();
		}

		public ReadOnlyCollection<LevelProgressEvent> GetLevelCompletionEvents() {
			return _data.LevelProgressEvents.ToList().AsReadOnly();
		}

		/// <summary>
		/// A stored id that parses as a Guid is re-rendered in "N" form, which is 32 hex digits
		/// with no dashes.
		/// </summary>
		public string GetInstallationId() {
			Guid result;
			if (string.IsNullOrEmpty(_data.InstallationId) || !TryParseGuid(_data.InstallationId, out result)) {
				return InstallationIdFallback;
			}
			return result.ToString("N");
		}

		/// <summary>
		/// Takes the first 8 and the last 8 hex digits of the 32-digit id and uppercases them. For
		/// example, "0123456789abcdef0123456789abcdef" becomes "01234567-89ABCDEF".
		/// </summary>
		public string GetUserId() {
			var installationId = GetInstallationId();
			return string.Format("{0}-{1}", installationId.Substring(0, 8), installationId.Substring(24, 8)).ToUpper();
		}

		/// <summary>
		/// Replaces the stored sessions with 10 generated ones, one day apart starting from now.
		/// Each gets an obtained reward count of 0 or 1 with roughly even odds. Outside the editor
		/// it throws InvalidOperationException before touching any data.
		/// </summary>
		public void SpawnTestSessions() {
			if (!Application.isEditor) {
				throw new InvalidOperationException("Not supported");
			}

			_data.Sessions.Clear();

			var timeStamp = DateTime.Now;
			const int sessionCount = 10;
			for (var i = 0; i < sessionCount; ++i) {
				var session = new Session {
										  Id = Guid.NewGuid().ToString("N"),
										  TimeStamp = timeStamp.ToString("u"),
										  AdManagerData = new AdManagerData {
																			StarsRewardSuggested = 1,
																			StarsRewardObtained = UnityEngine.Random.value >= 0.5f ? 1 : 0,
																			ContinueRewardSuggested = 1,
																			ContinueRewardObtained = UnityEngine.Random.value >= 0.5f ? 1 : 0
																		}
										};

				_data.Sessions.Enqueue(session);

				timeStamp += TimeSpan.FromDays(1);
			}

			_data.Save();
		}

		public void StartSessionEvent() {
			_googleAnalytics.StartSession();
		}

		public void StopSessionEvent() {
			_googleAnalytics.StopSession();
		}

		/// <summary>
		/// Campaign mode records the ratios locally, saves the data file on every call, and then
		/// logs the event. Survival mode only logs the raw score as the action. Any other mode
		/// throws before anything is logged.
		/// </summary>
		public void SendLevelProgress(LevelProgressAction action, LevelProgressData data) {
			var hitBuilder = new EventHitBuilder();

			switch (data.GameMode) {
				case GameMode.Campaign:
					var levelHealth = data.Health / data.MaxHealth;
					// The score values are cast to int before dividing, so any fractional part is
					// dropped. For example, 750 out of 1000 gives 0.75, which
					// FloatToQuadSegmentString turns into a bucket label.
					var levelScore = (float)(int)data.LevelScore / (int)data.MaxScore;
					var levelEnemies = (float)data.LevelEnemies / data.MaxEnemies;

					// The event is tied to the current session by Id, which requires that Load has
					// already created _session.
					_data.LevelProgressEvents.Enqueue(new LevelProgressEvent {
																SessionId = _session.Id,
																TimeStamp = DateTime.Now.ToString("g"),
																Action = action,
																Level = data.Level,
																Health = levelHealth,
																Stars = data.LevelStars,
																Score = levelScore,
																Enemies = levelEnemies
															});

					_data.Save();

					hitBuilder.SetEventCategory(string.Format(LevelProgressCampaignCategory, data.Level));
					hitBuilder.SetEventAction(action.ToString());
					// Only Completed and Failed get a label. Completed reports the score bucket
					// and Failed reports the killed-enemies bucket, while any other action is sent
					// without a label.
					switch (action) {
						case LevelProgressAction.Completed:
							hitBuilder.SetEventLabel(string.Format("Score {0}%", FloatToQuadSegmentString(levelScore)));
							break;
						case LevelProgressAction.Failed:
							hitBuilder.SetEventLabel(string.Format("Killed enemies {0}%", FloatToQuadSegmentString(levelEnemies)));
							break;
					}

					break;
				case GameMode.Survival:
					hitBuilder.SetEventCategory(LevelProgressSurvivalCategory);
					hitBuilder.SetEventAction(data.LevelScore.ToString());
					break;
				default:
					// The exception's parameter name is the literal "GameMode", and no hit is
					// logged in this case.
					throw new ArgumentOutOfRangeException("GameMode");
			}

			 _googleAnalytics.LogEvent(hitBuilder);
		}

		/// <summary>
		/// Can log two independent events in one call: one when the given part has reached its max
		/// level, and one when every part has. Both labels use the highest Level entry in
		/// progress.Levels, zero-padded, for example "Level_0007", or "N/A" when there are no
		/// levels.
		/// </summary>
		public void SendUpgradesProgress(GameProgress progress, UpgradePartTypeId upgradePart) {
			var part = progress.Parts.FirstOrDefault(p => p.Part == upgradePart);
			var level = progress.Levels.OrderByDescending(l => l.Level).FirstOrDefault();

			// A part that is not listed in progress.Parts produces no per-part event.
			if (part != null && (part.Level == Specification.UpgradePart.GetMaxLevel(part.Part))) {
				var hitBuilder = new EventHitBuilder();
				hitBuilder.SetEventCategory(string.Format(UpgradesProgressCategory, part.Part));
				hitBuilder.SetEventAction("MaxLevel");
				hitBuilder.SetEventLabel(level != null ?
					string.Format("Level_{0:D4}", level.Level) : "N/A");

				_googleAnalytics.LogEvent(hitBuilder);
			}

			// All returns true for an empty Parts collection, so in that case the "All" event is
			// sent.
			if (progress.Parts.All(p => p.Level == Specification.UpgradePart.GetMaxLevel(p.Part))) {
				var hitBuilder = new EventHitBuilder();
				hitBuilder.SetEventCategory(UpgradesProgressAllCategory);
				hitBuilder.SetEventAction("MaxLevel");
				hitBuilder.SetEventLabel(level != null ?
					string.Format("Level_{0:D4}", level.Level) : "N/A");

				_googleAnalytics.LogEvent(hitBuilder);
			}
		}

		/// <summary>
		/// Rounds the time to the nearest 0.5 by doubling it, rounding away from zero, and halving.
		/// For example, 1.25 becomes 2.5, then 3, then 1.5, and is sent as "1.5".
		/// </summary>
		public void SendSceneLoadingTime(string sceneName, float time) {
			var hitBuilder = new EventHitBuilder();

			// 0.5 resolution
			var roundedTime = Math.Round(time * 2d, MidpointRounding.AwayFromZero) / 2;

			hitBuilder.SetEventCategory(string.Format(SceneCategory, sceneName));
			hitBuilder.SetEventAction(LoadingTimeAction);
			hitBuilder.SetEventLabel(roundedTime.ToString("0.0"));

			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendAdManagerCommonResolution(ResolutionId resolutionId, string resolutionInfo) {
			var hitBuilder = new EventHitBuilder();

			hitBuilder.SetEventCategory(AdManagerCommonResolutionCategory);
			hitBuilder.SetEventAction(resolutionId.ToString());
			if (!string.IsNullOrEmpty(resolutionInfo)) {
				hitBuilder.SetEventLabel(resolutionInfo);
			}

			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendAdManagerRewardResolution(ResolutionId resolutionId, RewardId rewardId, string resolutionInfo) {
			var hitBuilder = new EventHitBuilder();

			hitBuilder.SetEventCategory(string.Format(AdManagerRewardResolutionCategory, rewardId));
			hitBuilder.SetEventAction(resolutionId.ToString());
			if (!string.IsNullOrEmpty(resolutionInfo)) {
				hitBuilder.SetEventLabel(resolutionInfo);
			}

			_googleAnalytics.LogEvent(hitBuilder);
		}

		/// <summary>
		/// Exact 0 and exact 1 are labelled "0%" and "100%" without the bracketed form. Every other
		/// value becomes a quarter bucket followed by "%", for example "[25, 50]%".
		/// </summary>
		public void SendAdManagerRewardDisplayRate(RewardId rewardId, float displayRate) {
			var hitBuilder = new EventHitBuilder();

			hitBuilder.SetEventCategory(string.Format(AdManagerRewardDisplayRateCategory, rewardId));
			hitBuilder.SetEventAction(AdManagerRewardDisplayRateAction);
			if (Mathf.Approximately(displayRate, 0f)) {
				hitBuilder.SetEventLabel("0%");
			} else if (Mathf.Approximately(displayRate, 1f)) {
				hitBuilder.SetEventLabel("100%");
			} else {
				hitBuilder.SetEventLabel(string.Format("{0}%", FloatToQuadSegmentString(displayRate)));
			}

			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendAdManagerStarsRewardUsed() {
			var hitBuilder = new EventHitBuilder();

			hitBuilder.SetEventCategory(string.Format(AdManagerRewardCategory, "Star"));
			hitBuilder.SetEventAction(AdManagerRewardUsedAction);

			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendAdManagerStarsRewardSuggested() {
			var hitBuilder = new EventHitBuilder();

			hitBuilder.SetEventCategory(string.Format(AdManagerRewardCategory, "Star"));
			hitBuilder.SetEventAction(AdManagerRewardSuggestedAction);

			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendAdManagerContinueRewardUsed() {
			var hitBuilder = new EventHitBuilder();

			hitBuilder.SetEventCategory(string.Format(AdManagerRewardCategory, "Continue"));
			hitBuilder.SetEventAction(AdManagerRewardUsedAction);

			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendAdManagerContinueRewardSuggested() {
			var hitBuilder = new EventHitBuilder();

			hitBuilder.SetEventCategory(string.Format(AdManagerRewardCategory, "Continue"));
			hitBuilder.SetEventAction(AdManagerRewardSuggestedAction);

			_googleAnalytics.LogEvent(hitBuilder);
		}

		/// <summary>
		/// Uses the same half-second rounding as SendSceneLoadingTime. The category is chosen by
		/// Application.internetReachability.
		/// </summary>
		public void SendAdManagerRewardedVideoLoadingTime(float time) {
			var hitBuilder = new EventHitBuilder();

			// 0.5 resolution
			var roundedTime = Math.Round(time * 2d, MidpointRounding.AwayFromZero) / 2;

			var categoryPart = "AdManager content loading time (NotReachable)";
			// Any reachability value other than the two handled here keeps the NotReachable
			// category.
			switch (Application.internetReachability) {
				case NetworkReachability.ReachableViaCarrierDataNetwork:
					categoryPart = "AdManager content loading time (CarrierDataNetwork)";
					break;
				case NetworkReachability.ReachableViaLocalAreaNetwork:
					categoryPart = "AdManager content loading time (LocalAreaNetwork)";
					break;
			}

			hitBuilder.SetEventCategory(categoryPart);
			hitBuilder.SetEventAction(AdManagerRewardedVideo);
			hitBuilder.SetEventLabel(roundedTime.ToString("0.0"));

			_googleAnalytics.LogEvent(hitBuilder);
		}

		/// <summary>
		/// Rounds to whole seconds with Math.Round's default to-even midpoint rule, so 2.5 is sent
		/// as "2" and 3.5 as "4".
		/// </summary>
		public void SendAdManagerInterstitialLoadingTime(float time) {
			var hitBuilder = new EventHitBuilder();

			var roundedTime = (int)Math.Round(time);

			hitBuilder.SetEventCategory(AdManagerContentLoadingTimeCategory);
			hitBuilder.SetEventAction(AdManagerInterstitial);
			hitBuilder.SetEventLabel(roundedTime.ToString());

			_googleAnalytics.LogEvent(hitBuilder);
		}

		/// <summary>
		/// The first occurrence of an error string is always sent and remembered. Later occurrences
		/// are dropped only when oncePerSession is true, and otherwise they are sent again.
		/// </summary>
		public void SendError(string error, string stacktrace, bool oncePerSession) {
			if (_sentErrors.Contains(error)) {
				if (oncePerSession) {
					return;
				}
			} else {
				_sentErrors.Add(error);
			}

			var hitBuilder = new EventHitBuilder();

			// Uses the raw AnalyticsData.InstallationId rather than GetInstallationId, so the
			// category shows "NOT INITIALIZED" if the id has not been assigned yet.
			hitBuilder.SetEventCategory(string.Format("{0} [{1}]", ErrorCategory, _data.InstallationId));
			// Error text is cut with Truncate using the 500 limit in ActionMaxBytes. The stack
			// trace uses the same 500 limit through LabelMaxBytes.
			hitBuilder.SetEventAction(error.Truncate(ActionMaxBytes));
			if (!string.IsNullOrEmpty(stacktrace)) {
				hitBuilder.SetEventLabel(stacktrace.Truncate(LabelMaxBytes));
			}

			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendError(string error, bool oncePerSession) {
			SendError(error, null, oncePerSession);
		}

		/// <summary>
		/// Unlike SendError, this method has no deduplication, so every call is logged.
		/// </summary>
		public void SendErrorHandled(string error) {
			var hitBuilder = new EventHitBuilder();

			hitBuilder.SetEventCategory(string.Format("{0} [{1}]", ErrorHandledCategory, _data.InstallationId));
			hitBuilder.SetEventAction(error.Truncate(ActionMaxBytes));

			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendDemoLevelCompleted(bool success) {
			var hitBuilder = new EventHitBuilder();

			hitBuilder.SetEventCategory(DemoLevelCompletedCategory);
			hitBuilder.SetEventAction(success ? "success" : "failure");

			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendLeaderboardScreenShown() {
			_googleAnalytics.LogScreen(LeaderboardScreen);
		}

		public void SendStoreScreenShown() {
			_googleAnalytics.LogScreen(StoreScreen);
		}

		public void SendRateUsShown() {
			var hitBuilder = new EventHitBuilder();
			hitBuilder.SetEventCategory(RateUsCategory);
			hitBuilder.SetEventAction(RateUsShownAction);
			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendRateUsAction(string action) {
			var hitBuilder = new EventHitBuilder();
			hitBuilder.SetEventCategory(RateUsActionCategory);
			hitBuilder.SetEventAction(action);
			_googleAnalytics.LogEvent(hitBuilder);
		}

		/// <summary>
		/// Tags the category with the normalized installation id and labels the hit with the
		/// device's system language.
		/// </summary>
		public void SendFeedback(string feedback) {
			var hitBuilder = new EventHitBuilder();
			hitBuilder.SetEventCategory(string.Format("{0} [{1}]", FeedbackCategory, GetInstallationId()));
			hitBuilder.SetEventAction(feedback.Truncate(ActionMaxBytes));
			hitBuilder.SetEventLabel(Application.systemLanguage.ToString());
			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendProcessorName() {
			var hitBuilder = new EventHitBuilder();
			hitBuilder.SetEventCategory(SysInfoProcessorNameCategory);
			hitBuilder.SetEventAction(SystemInfo.processorType);
			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendGdprConsentDialogAction(string action) {
			var hitBuilder = new EventHitBuilder();
			hitBuilder.SetEventCategory(GdprConsentDialogActionCategory);
			hitBuilder.SetEventAction(action);
			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendAppodealInitialized(bool hasGdprConsent) {
			var hitBuilder = new EventHitBuilder();
			hitBuilder.SetEventCategory(AppodealInitializedCategory);
			hitBuilder.SetEventAction("GDPR CONSENT-"+(hasGdprConsent? "YES" : "NO"));
			_googleAnalytics.LogEvent(hitBuilder);
		}

		/// <summary>
		/// Persists the flag right away. Setting it to false makes the next processed purchase
		/// report under the first-time category again.
		/// </summary>
		public void OverrideHavePurchasesValue(bool value) {
			_data.HavePurchases = value;
			_data.Save();
		}

		/// <summary>
		/// The first purchase processed while HavePurchases is false uses the "(first)" category
		/// and flips the flag. The flag is saved before logging, so all later purchases use the
		/// regular category.
		/// </summary>
		public void SendPurchaseProcessedEvent(int level, string transactionId) {
			var hitBuilder = new EventHitBuilder();
			if (_data.HavePurchases) {
				hitBuilder.SetEventCategory(PurchaseProcessedCategory);
			} else {
				hitBuilder.SetEventCategory(PurchaseProcessedFirstTimeCategory);
				_data.HavePurchases = true;
				_data.Save();
			}
			hitBuilder.SetEventAction(level.ToString());
			hitBuilder.SetEventLabel(transactionId);
			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendIssue(string issue) {
			var hitBuilder = new EventHitBuilder();
			hitBuilder.SetEventCategory(string.Format("{0} [{1}]", IssueCategory, GetInstallationId()));
			hitBuilder.SetEventAction(issue);
			hitBuilder.SetEventLabel(Application.systemLanguage.ToString());
			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendIssueFeedbackAction(IssueFeedback feedback, string action) {
			var hitBuilder = new EventHitBuilder();
			hitBuilder.SetEventCategory(string.Format("{0} [{1}]", IssueFeedbackActionCategory, GetInstallationId()));
			// A null feedback object is reported as "(empty)" instead of throwing.
			hitBuilder.SetEventAction(feedback != null ? feedback.Id : "(empty)");
			hitBuilder.SetEventLabel(action);
			_googleAnalytics.LogEvent(hitBuilder);
		}

		/// <summary>
		/// Passes the caller's category and action through unchanged, and adds a label only when it
		/// is non-empty.
		/// </summary>
		public void SendFileStorageCheckerData(string category, string action, string label) {
			var hitBuilder = new EventHitBuilder();
			hitBuilder.SetEventCategory(category);
			hitBuilder.SetEventAction(action);
			if (!string.IsNullOrEmpty(label)) {
				hitBuilder.SetEventLabel(label);
			}
			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendBetaTesterEmail(string email) {
			var hitBuilder = new EventHitBuilder();
			hitBuilder.SetEventCategory(string.Format("{0} [{1}]", BetaTesterEmailCategory, GetInstallationId()));
			hitBuilder.SetEventAction(email);
			hitBuilder.SetEventLabel(Application.systemLanguage.ToString());
			_googleAnalytics.LogEvent(hitBuilder);
		}

		public void SendPlayerPrefsCheckResult(bool result, string message) {
			var hitBuilder = new EventHitBuilder();
			hitBuilder.SetEventCategory(PlayerPrefsCheckCategory);
			hitBuilder.SetEventAction(result.ToString());
			if (!string.IsNullOrEmpty(message)) {
				hitBuilder.SetEventLabel(message);
			}
			_googleAnalytics.LogEvent(hitBuilder);
		}

		/// <summary>
		/// The call order matters. The version comparison must read the stored version before
		/// EnsureVersion overwrites it. The new session is enqueued before the final Save, so it is
		/// persisted.
		/// </summary>
		public void Load() {
			// If loading fails, the queues are cleared and the data is written out at once, so a
			// file exists from here on.
			if (!_data.Load()) {
				_data.Reset();
				_data.Save();
			}

			_firstRun = !_data.FileExists();

			// Sentinel meaning "not upgraded". It is replaced only when the stored version differs
			// from the running one.
			_firstVersionRunFrom = new Version(int.MaxValue, int.MaxValue);
			// For example, a stored "1.2" with the app at "1.3" sets FirstVersionRun and
			// FirstVersionRunFrom to 1.2. An empty stored version also differs, and is parsed with
			// the 0.0 fallback argument.
			if (_data.Version != Application.version) {
				_firstVersionRun = true;
				_firstVersionRunFrom = _data.Version.ToVersion(new Version(0, 0));
			}

			InitializeSession();
			StartSessionEvent();

			// Only assigns a new id when none is stored, so the id persists across launches once
			// saved.
			_data.EnsureInstallationId();
			// Overwrites the stored version with the running one, so the next launch compares
			// against this version.
			_data.EnsureVersion();

			_data.Save();
		}

		public void Save() {
			_data.Save();
		}

		/// <summary>
		/// Maps a ratio to a text bucket. Values approximately equal to 0 or 1 get "[0]" or "[100]"
		/// before ToQuadSegment is consulted. A segment outside the four named ones yields an
		/// "OutOfBounds" label that includes the value.
		/// </summary>
		public string FloatToQuadSegmentString(float value) {
			if (Mathf.Approximately(value, 0.0f)) { return "[0]"; }
			if (Mathf.Approximately(value, 1.0f)) { return "[100]"; }

			switch (value.ToQuadSegment()) {
				case NumericQuadSegment.First:
					return "[0, 25]";
				case NumericQuadSegment.Second:
					return "[25, 50]";
				case NumericQuadSegment.Third:
					return "[50, 75]";
				case NumericQuadSegment.Fourth:
					return "[75, 100]";
				default:
					return string.Format("[OutOfBounds: {0:##.00}]", value);
			}
		}

		/// <summary>
		/// The session's timestamp uses the "g" format. Session.GetTimeStamp later parses it back
		/// with DateTime.Parse when sorting.
		/// </summary>
		private void InitializeSession() {
			_session = new Session {
										Id = Guid.NewGuid().ToString("N"),
										TimeStamp = DateTime.Now.ToString("g"),
										AdManagerData = new AdManagerData()
									};

			_data.Sessions.Enqueue(_session);
		}
	}

	/// <summary>
	/// Holds the persisted analytics state: installation id, last-run version, the purchase flag,
	/// and queues of sessions and level events. Each queue is constructed with a limit of 100.
	/// </summary>
	internal class AnalyticsData : StateDtoWrapper<AnalyticsDataXml> {
		private const int SessionsLimit = 100;
		private const int LevelCompletionEventsLimit = 100;

		private readonly FixedSizedQueue<Session> _sessions;
		private readonly FixedSizedQueue<LevelProgressEvent> _levelProgresses;

		private string _installationId;
		private string _version;
		private bool _havePurchases;

		public AnalyticsData() {
			_sessions = new FixedSizedQueue<Session>(SessionsLimit);
			_levelProgresses = new FixedSizedQueue<LevelProgressEvent>(LevelCompletionEventsLimit);
		}

		/// <summary>
		/// Returns the placeholder "NOT INITIALIZED" instead of null or empty, so callers that
		/// format it into text always get something visible.
		/// </summary>
		public string InstallationId { get { return string.IsNullOrEmpty(_installationId) ? "NOT INITIALIZED" : _installationId; } }
		/// <summary>
		/// A null stored version is reported as an empty string, which never equals
		/// Application.version when that is non-empty.
		/// </summary>
		public string Version { get { return string.IsNullOrEmpty(_version) ? string.Empty : _version; } }
		public bool HavePurchases { get { return _havePurchases; } set { _havePurchases = value; } }

		public Queue<Session> Sessions { get { return _sessions; } }
		public Queue<LevelProgressEvent> LevelProgressEvents { get { return _levelProgresses; } }

		public void EnsureVersion() {
			_version = Application.version;
		}

		public void EnsureInstallationId() {
			if (string.IsNullOrEmpty(_installationId)) {
				_installationId = Guid.NewGuid().ToString("N");
			}
		}

		protected override string FileName {
			get { return "324c61f3-daca-4063-8789-11d0ff1dd3eb"; }
		}

		/// <summary>
		/// Replaces all in-memory state from the DTO. Null arrays leave the queues empty. Entries
		/// are enqueued oldest first by parsed timestamp, so queue order matches chronological
		/// order.
		/// </summary>
		public override void CopyFrom(AnalyticsDataXml source) {
			_installationId = source.InstallationId;
			_version        = source.Version;
			_havePurchases  = source.HavePurchases;

			_sessions.Clear();
			_levelProgresses.Clear();

			if (source.Sessions != null)
				source.Sessions.OrderBy(s => s.GetTimeStamp()).ForEach(_sessions.Enqueue);

			if (source.LevelProgresses != null)
				source.LevelProgresses.OrderBy(l => l.GetTimeStamp()).ForEach(_levelProgresses.Enqueue);
		}

		/// <summary>
		/// Writes the queues out in their current order, oldest first when they were filled by
		/// CopyFrom and later enqueues.
		/// </summary>
		public override void CopyTo(AnalyticsDataXml destination) {
			destination.InstallationId   = _installationId;
			destination.Version          = _version;
			destination.HavePurchases    = _havePurchases;

			destination.Sessions          = _sessions.ToArray();
			destination.LevelProgresses   = _levelProgresses.ToArray();
		}

		/// <summary>
		/// Clears only the two queues. The installation id, version and purchase flag keep their
		/// values.
		/// </summary>
		public override void Reset() {
			_levelProgresses.Clear();
			_sessions.Clear();
		}
	}

	[Serializable]
	public class Session {
		public string Id;
		public string TimeStamp;
		public AdManagerData AdManagerData;

		/// <summary>
		/// An empty timestamp sorts first as DateTime.MinValue. Non-empty text goes to
		/// DateTime.Parse with the current culture, which throws if the text cannot be parsed.
		/// </summary>
		public DateTime GetTimeStamp() {
			return string.IsNullOrEmpty(TimeStamp) ? DateTime.MinValue : DateTime.Parse(TimeStamp);
		}
	}

	[Serializable]
	public class AdManagerData {
		public int ContinueRewardSuggested;
		public int ContinueRewardObtained;

		public int StarsRewardSuggested;
		public int StarsRewardObtained;
	}

	[Serializable]
	public class LevelProgressEvent {
		public string SessionId;
		public string TimeStamp;
		public LevelProgressAction Action;
		public int Level;
		public int Stars;
		public float Health;
		public float Score;
		public float Enemies;

		/// <summary>
		/// Same rule as Session.GetTimeStamp: empty sorts earliest, and other text must parse as a
		/// date.
		/// </summary>
		public DateTime GetTimeStamp() {
			return string.IsNullOrEmpty(TimeStamp) ? DateTime.MinValue : DateTime.Parse(TimeStamp);
		}
	}

	/// <summary>
	/// Serializable shape of AnalyticsData. AnalyticsData.CopyTo fills it and
	/// AnalyticsData.CopyFrom reads it back.
	/// </summary>
	[Serializable]
	public class AnalyticsDataXml : IStateDto {
		public string InstallationId;
		public string Version;
		public bool HavePurchases;

		public LevelProgressEvent[] LevelProgresses;
		public Session[] Sessions;
	}
}
