/*
 * Runs a level scene. It enables enemy spawning once the ship starts, copies ship and enemy state
 * into HUD bars and text every frame, and ends the level when the ship is damaged or, in Campaign,
 * when every submarine is destroyed and the field is clear. Ending goes through
 * LevelCompletedCoroutine, which clears _active so Update stops, builds a progress record for the
 * game mode, reports it to analytics and shows the completion dialog; the dialog's continue action
 * revives the ship and turns spawning back on. Settings changes during play are grouped into one
 * notification, and development builds add enemy and frame-time statistics.
 */
namespace Assets.Scripts.Scenes.Level
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using AppServices;
    using Helpers;
    using UI;
    using UnityEngine;
    using UnityFramework;
    using UnityFramework.Helpers;
    using Random = UnityEngine.Random;

    public class LevelManager : ApplicationScript<GameApplication, GameManager>
    {
        /// <summary>
        /// Gates Update; Start sets it, the end of the level clears it, and ContinueLevel sets it
        /// again.
        /// </summary>
        private bool _active;
        /// <summary>
        /// Deadline for waiting on rockets after the last Campaign submarine is destroyed; set only
        /// the first time that state is reached.
        /// </summary>
        private float? _rocketsAwaitTimeout;
        private bool _shieldAvailable;
        private bool _megaBombAvailable;

        public Canvas Canvas;
        public BarController HealthBar;
        public BarController ShieldBar;
        public BarController MegaBombBar;
        public GameObject Shield;
        public GameObject MegaBomb;
        public BombsBar BombsBar;
        public Score Score;
        public Ship Ship;
        public LevelEnemies Enemies;
        public EnemiesText EnemiesText;
        public EnemiesStatText EnemiesStatText;
        public PerformanceStatText PerformanceStatText;
        public Notifier Notifier;
        private readonly List<UnityFramework.API.ResourceString> _notificationMessages = new List<UnityFramework.API.ResourceString>();
        private Coroutine _notificationCoroutine;
        private uint _totalRockets;
        private int _totalRocketsCounter;
        private float _avgRockets;
        /// <summary>
        /// Starts at int.MinValue so the first Mathf.Max takes the real count.
        /// </summary>
        private int _maxSubmarines = int.MinValue;
        private int _maxRockets = int.MinValue;
        /// <summary>
        /// Smoothed frame time in seconds, used by the performance readout.
        /// </summary>
        private float _deltaTime = 0.0f;

        /// <summary>
        /// Enemies only spawn once Enabled is set. In Campaign from progress level 2, and in
        /// Survival, the engine start and spawning wait for the callback run by the tip; other
        /// Campaign levels start at once.
        /// </summary>
        public void Activate()
        {
            if (GameManager.GameMode == GameMode.Campaign && GameManager.Progress.CurrentLevel >= 2)
            {
                Application.Tips.ShowTip(TipId.GetStars, () =>
                {
                    Ship.StartEngine();
                    Enemies.Enabled = true;
                });
            }
            else if (GameManager.GameMode == GameMode.Survival)
            {
                Application.Tips.ShowTip(TipId.SurvivalModeGoal, () =>
                {
                    Ship.StartEngine();
                    Enemies.Enabled = true;
                });
            }
            else
            {
                Ship.StartEngine();
                Enemies.Enabled = true;
            }
        }

        private void OnEnable()
        {
            // The current graphics value is locked while the scene runs and unlocked in OnDisable;
            // the event subscriptions here must stay paired with the removals there.
            Specification.Graphics.LockCurrentValue();
            GameManager.LevelManager = this;
            GameManager.Settings.GraphicsQualityChanged += OnGraphicsQualityChanged;
            GameManager.Settings.TimeOfDayChanged += OnTimeOfDayChanged;
            GameManager.Settings.ControlModeChanged += OnControlModeChanged;
        }

        private void OnDisable()
        {
            Specification.Graphics.UnlockCurrentValue();
            GameManager.LevelManager = null;
            GameManager.Settings.GraphicsQualityChanged -= OnGraphicsQualityChanged;
            GameManager.Settings.TimeOfDayChanged -= OnTimeOfDayChanged;
            GameManager.Settings.ControlModeChanged -= OnControlModeChanged;
        }

        private void Start()
        {
            if (ApplicationBase.Mode == BuildType.Development)
            {
                StartCoroutine(UpdateAverageRocketsCoroutine());
                EnemiesStatText.gameObject.SetActive(true);
                PerformanceStatText.gameObject.SetActive(true);
            }
            else
            {
                EnemiesStatText.gameObject.SetActive(false);
                PerformanceStatText.gameObject.SetActive(false);
            }

            // Parts not yet available have their HUD objects hidden, and Update skips their bars.
            _shieldAvailable = Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Shield, GameManager.Progress);
            if (!_shieldAvailable)
            {
                Shield.SetActive(false);
            }

            _megaBombAvailable = Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.MegaBomb, GameManager.Progress);
            if (!_megaBombAvailable)
            {
                MegaBomb.SetActive(false);
            }

            // Update does nothing until this point.
            _active = true;
        }

        private void Update()
        {
            if (!_active)
            {
                return;
            }
            if (ApplicationBase.Mode == BuildType.Development)
            {
                UpdatePerformanceStat();
            }
            HealthBar.Set(Ship.Health, Ship.MaxHealth);
            BombsBar.Set(Ship.MaxBombs - Ship.ActiveBombs, Ship.MaxBombs);
            Score.Set((int)Ship.Score);
            EnemiesText.Set(Enemies.DestroyedSubmarinesCount, Enemies.TotalSubmarinesCount);
            if (_shieldAvailable)
            {
                ShieldBar.Set(Ship.ShieldChargeValue, Ship.MaxShieldChargeValue);
            }
            if (_megaBombAvailable)
            {
                MegaBombBar.Set(Ship.MegaBombChargeValue, Ship.MaxMegaBombChargeValue);
            }
            // StartCoroutine runs the coroutine up to its first yield at once, so _active is
            // already false on return and later frames do not repeat the level-end check.
            if (Ship.Damaged)
            {
                Enemies.Enabled = false;
                StartCoroutine(LevelCompletedCoroutine(false, Ship.Score));
                return;
            }
            // Campaign success needs every submarine destroyed and all rewards gone. Remaining
            // rockets are waited on for at most 20 seconds: if the last submarine is destroyed at
            // 100 s, completion fires when rockets reach zero or after 120 s.
            if (GameManager.GameMode == GameMode.Campaign && Enemies.DestroyedSubmarinesCount == Enemies.TotalSubmarinesCount && Enemies.ActiveRewardsCount == 0)
            {
                if (_rocketsAwaitTimeout == null)
                {
                    _rocketsAwaitTimeout = Time.time + 20f;
                }
                if (Enemies.ActiveRocketsCount == 0 || (_rocketsAwaitTimeout != null && _rocketsAwaitTimeout < Time.time))
                {
                    StartCoroutine(LevelCompletedCoroutine(true, Ship.Score));
                }
            }
            if (ApplicationBase.Mode == BuildType.Development)
            {
                UpdateEnemiesStat();
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Pause handling is skipped in the editor, and no pause dialog opens over one of the
            // listed dialogs already showing; resuming does nothing here.
            if (UnityEngine.Application.isEditor)
            {
                return;
            }
            if (Application.SettingsDialog.IsVisible || Application.PauseDialog.IsVisible || Application.LevelCompletedDialog.IsVisible)
            {
                return;
            }
            if (pauseStatus)
            {
                Application.PauseDialog.Show();
            }
        }

        private IEnumerator LevelCompletedCoroutine(bool success, SecureNumber score)
        {
            // Cleared before the delay so Update stops refreshing and checking during the whole
            // wait.
            _active = false;
            yield return new WaitForSeconds(Constants.LevelCompletedDialogShowDelay);
            // In demo mode the outcome goes to the game manager, with no analytics and no dialog.
            if (GameManager.Progress.DemoMode)
            {
                GameManager.CompleteDemoLevel(success);
                yield break;
            }
            LevelProgressData data;
            switch (GameManager.GameMode)
            {
                case GameMode.Campaign:
                    data = GetLevelProgressDataForCampaign(success, score);
                    break;
                case GameMode.Survival:
                    data = GetLevelProgressDataForSurvival(success, score);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("GameMode");
            }
            LevelProgressAction action = success ? LevelProgressAction.Completed : LevelProgressAction.Failed;
            Application.Analytics.SendLevelProgress(action, data);
            Application.LevelCompletedDialog.Show(action, data);
        }

        /// <summary>
        /// Passed to the dialog as the continue action: revives the ship with 0.5, explodes all
        /// enemy rockets, and restarts spawning and Update.
        /// </summary>
        private void ContinueLevel()
        {
            Ship.Resurrect(0.5f);
            Enemies.ExplodeRockets();
            Enemies.Enabled = true;
            _active = true;
        }

        /// <summary>
        /// Builds the Campaign record against the stored best for this level; a failed run counts
        /// as 0 stars and 0 score.
        /// </summary>
        private LevelProgressData GetLevelProgressDataForCampaign(bool success, SecureNumber score)
        {
            LevelInfo info = GameManager.CurrentLevel;
            LevelProgressInfo levelProgress = GameManager.Progress.Levels.FirstOrDefault(l => l.Level == info.Level);
            SecureNumber maxScore = Specification.Level.GetMaxScore(info.Level);
            int levelStars = 0;
            SecureNumber levelScore = new SecureNumber(0);
            if (success)
            {
                levelStars = GetStars(score, maxScore);
                levelScore = score;
            }
            // Earned values only count improvement over the best, clamped between 0 and the new
            // value: best 2 stars and new 3 gives 1, best 3 and new 2 gives 0. Score follows the
            // same rule.
            int bestStars = levelProgress != null ? levelProgress.Stars : 0;
            SecureNumber bestScore = levelProgress != null ? new SecureNumber(levelProgress.Score) : new SecureNumber(0);
            return new LevelProgressData
            {
                GameMode = GameManager.GameMode,
                Level = info.Level,
                Health = Mathf.Max(0, Ship.Health),
                MaxHealth = Ship.MaxHealth,
                BestStars = bestStars,
                LevelStars = levelStars,
                EarnedStars = Mathf.Clamp(levelStars - bestStars, 0, levelStars),
                BestScore = bestScore,
                LevelScore = levelScore,
                EarnedScore = new SecureNumber(Mathf.Clamp((int)(levelScore - bestScore), 0, (int)levelScore)),
                MaxScore = maxScore,
                LevelEnemies = Enemies.DestroyedSubmarinesCount,
                MaxEnemies = Enemies.TotalSubmarinesCount,
                ContinueLevel = ContinueLevel
            };
        }

        /// <summary>
        /// Survival has no fixed maximum, so the run's own score and destroyed count serve as the
        /// maxima. Stars are fixed at 3, and earned score is the clamped gain over the saved
        /// survival best.
        /// </summary>
        private LevelProgressData GetLevelProgressDataForSurvival(bool success, SecureNumber score)
        {
            return new LevelProgressData
            {
                GameMode = GameManager.GameMode,
                LevelStars = 3,
                BestScore = GameManager.Progress.ScoreSurvival,
                EarnedScore = new SecureNumber(Mathf.Clamp((int)(score - GameManager.Progress.ScoreSurvival), 0, (int)score)),
                LevelScore = score,
                MaxScore = score,
                LevelEnemies = Enemies.DestroyedSubmarinesCount,
                MaxEnemies = Enemies.DestroyedSubmarinesCount,
            };
        }

        /// <summary>
        /// Stars come from the score ratio: about 1 gives 3, at least 0.5 gives 2, anything lower
        /// gives 1; 600 of 1000 gives 2.
        /// </summary>
        private int GetStars(SecureNumber score, SecureNumber maxScore)
        {
            float percents = (float)(int)score / (int)maxScore;
            if (Mathf.Approximately(percents, 1))
            {
                return 3;
            }
            if (percents >= 0.5f)
            {
                return 2;
            }
            return 1;
        }

        private void OnGraphicsQualityChanged()
        {
            EnqueueNotification(ResourceStrings.GraphicsQualityChange);
        }

        private void OnTimeOfDayChanged()
        {
            EnqueueNotification(ResourceStrings.TimeOfDayChange);
        }

        private void OnControlModeChanged()
        {
            EnqueueNotification(ResourceStrings.ControlModeChange);
        }

        /// <summary>
        /// Notifications are grouped. The first one starts a half-second timer, and duplicates
        /// within that window are dropped, so a quality change and a time-of-day change together
        /// appear in one Show call.
        /// </summary>
        private void EnqueueNotification(UnityFramework.API.ResourceString notification)
        {
            if (_notificationCoroutine == null)
            {
                _notificationCoroutine = StartCoroutine(NotificationCoroutine());
            }
            if (!_notificationMessages.Contains(notification))
            {
                _notificationMessages.Add(notification);
            }
        }

        private IEnumerator NotificationCoroutine()
        {
            yield return new WaitForSeconds(0.5f);
            Notifier.Show(_notificationMessages.ToArray());
            _notificationMessages.Clear();
            // Clearing the handle lets the next change start a new group.
            _notificationCoroutine = null;
        }

        private void UpdateEnemiesStat()
        {
            // Peaks since the scene started, shown next to the live values.
            _maxRockets = Mathf.Max(_maxRockets, Enemies.ActiveRocketsCount);
            _maxSubmarines = Mathf.Max(_maxSubmarines, Enemies.ActiveSubmarinesCount);

            // The {9} placeholder shows the total submarine count right after the active count.
            var statsText = string.Format("Active Submarines: {0}/{9} (Max: {1}) (Small: {2}, Medium: {3}, Large: {4}, Huge: {5}), Active Rockets: {6} (Avg: {7}, Max: {8})",
                Enemies.ActiveSubmarinesCount, _maxSubmarines,
                Enemies.ActiveSubmarines.Count(s => s.Size == SubmarineSize.Small),
                Enemies.ActiveSubmarines.Count(s => s.Size == SubmarineSize.Medium),
                Enemies.ActiveSubmarines.Count(s => s.Size == SubmarineSize.Large),
                Enemies.ActiveSubmarines.Count(s => s.Size == SubmarineSize.Huge),
                Enemies.ActiveRocketsCount, _avgRockets.ToString("0.00"), _maxRockets,
                Enemies.TotalSubmarinesCount);
            
            EnemiesStatText.Set(statsText);
        }

        private void UpdatePerformanceStat()
        {
            // Moving average of unscaled frame time with weight 0.1; from 0.020, a 0.030 frame
            // moves it to 0.021. Milliseconds and fps are both derived from this average.
            _deltaTime += (Time.unscaledDeltaTime - _deltaTime) * 0.1f;
            float msec = _deltaTime * 1000.0f;
            float fps = 1.0f / _deltaTime;
            string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
            this.PerformanceStatText.Set(text);
        }

        private IEnumerator UpdateAverageRocketsCoroutine()
        {
            // WaitForSeconds counts scaled time, so waiting Time.timeScale seconds takes about one
            // real second while the scale stays constant and above zero.
            yield return new WaitForSeconds(Time.timeScale);
            while (true)
            {
                // Running mean of active rockets, sampled once per frame at end of frame.
                _totalRockets += (uint) Enemies.ActiveRocketsCount;
                _totalRocketsCounter++;
                _avgRockets = (float) _totalRockets/_totalRocketsCounter;
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
