/*
 * Runs the game session: it owns the player's settings and progress, loads them at startup, picks
 * the leaderboard for the current mode and drives level flow. Load subscribes to scene loads,
 * restores settings (writing defaults when none load), then progress. A failed progress load ends
 * in an error box that quits the app; otherwise ContinueLoading applies first-run or upgrade
 * adjustments and checks stored scores. InitLevel must set the current level before CompleteLevel
 * or a campaign ReloadLevel reads it. CompleteLevel records the outcome, updates progress by mode
 * and loads scene 4, while the demo starts from the Mode scene's message box.
 */
using System;
using System.Linq;
using Assets.Scripts.AppServices;
using Assets.Scripts.Scenes;
using Assets.Scripts.Scenes.Level;
using UnityEngine;
using UnityFramework;
using UnityFramework.API;

namespace Assets.Scripts
{
    public class GameManager : GameManagerBase
    {
        /// <summary>
        /// Campaign leaderboard id, returned by GetLeaderboardScoreId and reported to in
        /// CompleteLevelCampaign.
        /// </summary>
        private const string CampaignLeaderboardId = "CAMPAIGN_LEADERBOARD_ID";
        private const string SurvivalLeaderboardId = "SURVIVAL_LEADERBOARD_ID";

        private readonly GameApplication _app;
        /// <summary>
        /// Assigned only by InitLevel; it stays null until then, so reading CurrentLevel.Level
        /// before that throws.
        /// </summary>
        private LevelInfo _currentLevel;

        public GameManager(GameApplication application)
        {
            _app = application;

            Settings = new GameSettings();
            Progress = new GameProgress();
        }

        public GameProgress Progress { get; private set; }
        public GameSettings Settings { get; private set; }
        public LevelInfo CurrentLevel { get { return _currentLevel; } }
        /// <summary>
        /// Null from the moment a level scene finishes loading until CompleteLevel stores that
        /// level's outcome.
        /// </summary>
        public LevelProgressAction? LastLevelProgressAction { get; protected set; }
        public LevelManager LevelManager { get; set; }
        public GameMode GameMode { get; set; }

        /// <summary>
        /// Any mode other than Campaign or Survival throws ArgumentOutOfRangeException instead of
        /// returning an id.
        /// </summary>
        public string GetLeaderboardScoreId()
        {
            switch (GameMode)
            {
                case GameMode.Campaign:
                    return CampaignLeaderboardId;
                case GameMode.Survival:
                    return SurvivalLeaderboardId;
                default:
                    throw new ArgumentOutOfRangeException("GameMode");
            }
        }

        public void InitLevel(int level)
        {
            // A new object replaces the old one, so a LevelInfo obtained earlier through
            // CurrentLevel keeps its old number.
            _currentLevel = new LevelInfo { Level = level };
        }

        public void LoadLevel()
        {
            // Intro music stops before the load starts; level music begins only in the callback,
            // after the level scene has loaded.
            _app.SoundManager.Stop(Music.Intro);

            _app.Scenes.LoadAdditive(Scene.Level, true, () =>
            {
                _app.SoundManager.Play(Music.Level);
                // Clearing here marks that the newly loaded level has no outcome yet.
                LastLevelProgressAction = null;
            });
        }

        public void CompleteLevel(LevelProgressAction action, LevelProgressData data)
        {
            // Stored before the mode switch, so it is kept even when the switch throws for an
            // unknown mode.
            LastLevelProgressAction = action;

            switch (GameMode)
            {
                case GameMode.Campaign:
                    CompleteLevelCampaign(action, data);
                    break;
                case GameMode.Survival:
                    CompleteLevelSurvival(action, data);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("GameMode");
            }

            // Runs for both modes after progress is updated; intro music starts in the callback
            // once scene 4 has loaded.
            _app.Scenes.LoadAdditive(4, () => _app.SoundManager.Play(Music.Intro, false, 1f));
        }

        public void CompleteDemoLevel(bool success)
        {
            // Restart the game
            Progress.DemoMode = false;
            // Every part drops to level 1 and DemoMode is cleared before saving, so the next start
            // neither shows the demo prompt nor keeps demo part levels.
            Progress.Parts.ForEach(p => p.Level = 1);
            Progress.Save();

            // The campaign resumes at level 1 after the demo.
            InitLevel(1);

            _app.Analytics.SendDemoLevelCompleted(success);
            _app.Scenes.LoadAdditive(4, () =>
                {
                    var language = Settings.Language;

                    var title = Localization.Translate(language, ResourceStrings.DemoCompletedTitle);
                    var message = Localization.Translate(language, ResourceStrings.DemoCompletedMessage);

                    _app.SoundManager.Play(Music.Intro, false, 1f);

                    // The button callback is empty, so the box only informs the player.
                    _app.MessageBox.Show(title, message, MessageBoxIcon.Info, MessageBoxButton.Ok,
                        button =>
                        {});
                }
            );
        }

        public void ReloadLevel()
        {
            // Only Campaign re-creates the level info; Survival and any other mode reload with
            // CurrentLevel as it is.
            switch (GameMode)
            {
                case GameMode.Campaign:
                    InitLevel(CurrentLevel.Level);
                    break;
            }

            LoadLevel();
        }

        public override void Load()
        {
            // load all game-related stuff (progress, settings)
            _app.Scenes.SceneLoaded += OnSceneLoaded;

            // A false result is treated as the first run, and defaults are written so the next
            // start finds saved settings.
            if (!Settings.Load())
            {
                // this is the first run
                Settings.Reset();
                Settings.Save();
            }

            if (_app.Analytics.FirstRun && Application.systemLanguage == SystemLanguage.Russian)
            {
                Settings.Language = Language.English;
                Settings.Save();
            }

            // Without progress the app does not continue: the box's callback reports the error,
            // ends the analytics session and quits.
            if (!Progress.Load())
            {
            	var language = Settings.Language;
                var errorTitle = Localization.Translate(language, ResourceStrings.Error);
                var message = Localization.Translate(language, ResourceStrings.DataAccessError);

                _app.MessageBox.Show(errorTitle, message, MessageBoxIcon.Error, new[] { MessageBoxButton.Ok }, false, false, 
                    b =>
                    {
                        _app.Analytics.SendError("Unable to load progress. SHUTTING DOWN APP", null, false);
               		    _app.Analytics.StopSessionEvent();
                        Application.Quit();
                    });
                // Returning here skips ContinueLoading, so no first-run or upgrade steps run on
                // progress that failed to load.
                return;
            }

            ContinueLoading();
        }

        private void ContinueLoading()
        {
            // First-run and upgrade handling exclude each other; a fresh install only gets demo
            // mode, not the per-version adjustments.
            if (_app.Analytics.FirstRun)
            {
                OnFirstRun();
            }
            else if (_app.Analytics.FirstVersionRun)
            {
                OnFirstVersionRun();
            }

            // && binds tighter than ||, so this reads FirstRun || (FirstVersionRun && from <
            // 1.12): an upgrade from 1.11 sends the name, an upgrade from 1.12 does not.
            if (_app.Analytics.FirstRun || _app.Analytics.FirstVersionRun && _app.Analytics.FirstVersionRunFrom < new Version(1, 12))
            {
                _app.Analytics.SendProcessorName();
            }
            
            // The stored total is compared with the sum of per-level scores; a mismatch is only
            // reported, and progress is left unchanged. E.g. level scores 100 and 250 sum to 350,
            // so a stored Score of 400 is reported.
            var sum = Progress.Levels.Sum(l => l.Score);
            if ((int)Progress.Score != sum)
            {
                var error = string.Format("Progress mismatch: Score {0}, Levels.Score {1}", Progress.Score, sum);
                _app.Analytics.SendError(error, true);
            }
        }

        private void CompleteLevelCampaign(LevelProgressAction action, LevelProgressData data)
        {
            // Only Completed changes stars, score and the level record; any other action saves
            // nothing here.
            if (action == LevelProgressAction.Completed)
            {
                Progress.AddStars(data.EarnedStars);
                Progress.AddScore(data.EarnedScore);

                // A level's record is created on its first completion; later runs keep the best
                // values, e.g. stored 2 stars and a new run of 1 keeps 2.
                var levelProgress = Progress.Levels.FirstOrDefault(l => l.Level == CurrentLevel.Level);
                if (levelProgress == null)
                {
                    levelProgress = new LevelProgressInfo { Level = CurrentLevel.Level };
                    Progress.Levels.Add(levelProgress);
                }

                levelProgress.Stars = Mathf.Max(levelProgress.Stars, data.LevelStars);
                levelProgress.Score = Mathf.Max(levelProgress.Score, (int)data.LevelScore);
                // "g" is the current culture's general short date and time pattern.
                levelProgress.TimeStamp = DateTime.Now.ToString("g");

                Progress.Save();
            }

            // Completed advances to the next level; any other action keeps the same level for a
            // retry.
            InitLevel(CurrentLevel.Level + (action == LevelProgressAction.Completed ? 1 : 0));

            if (action == LevelProgressAction.Completed)
            {
                // Reports the cumulative campaign score, not this level's score; the result
                // callback is ignored.
                _app.GooglePlay.ReportScore((int) Progress.Score, CampaignLeaderboardId, b => { });
            }

            _app.AdManager.LevelCompleted(action == LevelProgressAction.Completed);
        }

        private void CompleteLevelSurvival(LevelProgressAction action, LevelProgressData data)
        {
            // Survival adds and saves score on every outcome, without checking the action, then
            // reports the cumulative survival total.
            Progress.AddScoreSurvival(data.EarnedScore);
            Progress.Save();

            _app.GooglePlay.ReportScore((int) Progress.ScoreSurvival, SurvivalLeaderboardId, b => { });
        }

        private void OnFirstRun()
        {
            // OnSceneLoaded shows the demo prompt while this flag is set.
            Progress.DemoMode = true;
            Progress.Save();
        }

        private void OnFirstVersionRun()
        {
            // Each block below applies to upgrades from earlier than its version, so an upgrade
            // from 1.7 runs all four blocks while one from 1.13 runs only the last.
            if (_app.Analytics.FirstVersionRunFrom < new Version(1, 8))
            {
                _app.Tips.SuppressTip(TipId.ArmorPartUnlocked);
                _app.Tips.SuppressTip(TipId.RepairPartUnlocked);
                _app.Tips.SuppressTip(TipId.ShieldPartUnlocked);

                // Armor and Repair are forced available, while their tips and the Shield tip are
                // suppressed.
                Progress.ForcePartAvailability(UpgradePartTypeId.Armor);
                Progress.ForcePartAvailability(UpgradePartTypeId.Repair);
                Progress.Save();
            }

            if (_app.Analytics.FirstVersionRunFrom < new Version(1, 12))
            {
                var unlockLevel = Specification.UpgradePart.GetPartAvailabilityLevel(UpgradePartTypeId.MegaBomb);
                var playerLevel = Progress.CurrentLevel;
                // The tip is suppressed only when the player has already reached the part's unlock
                // level, so players who reach it later still see it.
                if (playerLevel >= unlockLevel)
                {
                    _app.Tips.SuppressTip(TipId.MegaBombPartUnlocked);
                }
            }

            if (_app.Analytics.FirstVersionRunFrom < new Version(1, 13))
            {
                var unlockLevel = Specification.UpgradePart.GetPartAvailabilityLevel(UpgradePartTypeId.Magnet);
                var playerLevel = Progress.CurrentLevel;
                if (playerLevel >= unlockLevel)
                {
                    _app.Tips.SuppressTip(TipId.MagnetPartUnlocked);
                }
            }

            if (_app.Analytics.FirstVersionRunFrom < new Version(1, 14))
            {
                Settings.GraphicsQuality = GraphicsQuality.Max;
                Settings.Save();

                _app.Analytics.OverrideHavePurchasesValue(true);
            }

            // Runs on every upgrade, whatever the source version.
            if (Progress.CurrentLevel >= 3)
            {
                _app.Tips.SuppressTip(TipId.GetStars);
            }
        }

        private void OnSceneLoaded(int sceneId, string sceneName, float loadingTime)
        {
            // Runs on every scene load; only the Mode scene while in demo mode shows the prompt,
            // and DemoMode stays set until CompleteDemoLevel clears it.
            if (Progress.DemoMode && sceneId == Scene.Mode)
            {
                var language = Settings.Language;

                var title = Localization.Translate(language, ResourceStrings.DemoStartTitle);
                var message = Localization.Translate(language, ResourceStrings.DemoStartMessage);

                _app.MessageBox.Show(title, message, MessageBoxIcon.Info, new[] { MessageBoxButton.Ok }, false, false,
                    b =>
                    {
                        // Confirming starts the demo: campaign mode, the demo level and demo part
                        // levels are set before LoadLevel, and the part levels are not saved here.
                        GameMode = GameMode.Campaign;
                        InitLevel(Specification.DemoLevel.GetLevel());
                        Progress.Parts.ForEach(p => p.Level = Specification.DemoLevel.GetPartLevel(p.Part));
                        LoadLevel();
                    });
            }
        }
    }
}
