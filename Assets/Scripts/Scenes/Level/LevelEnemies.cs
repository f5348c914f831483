/*
 * Spawns and tracks enemy submarines for a level, using per-size counts, per-size caps, spawn
 * delays and height bands from the level specification. Awake picks the starting level by game
 * mode and gets a prefab factory for each size. Update then, while Enabled, spawns one submarine
 * of a random allowed size after a random delay and decrements that size's remaining count. Each
 * spawned submarine is placed by GetSubmarinePosition, and its Destroyed event raises
 * DestroyedSubmarinesCount. In Survival a coroutine raises the level when its checks pass and
 * reloads counts, caps and delay, so the spawn pool refills.
 */
namespace Assets.Scripts.Scenes.Level
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Scripts.Helpers;
    using UnityEngine;
    using UnityFramework;

    public class LevelEnemies : ApplicationScript<GameApplication, GameManager>
    {
        private GameMode _gameMode;
        /// <summary>
        /// Submarines still to spawn, per size; Update decrements an entry on every spawn, so a
        /// size at zero drops out of the spawn choice.
        /// </summary>
        private Dictionary<SubmarineSize, int> _submarinesCount;
        /// <summary>
        /// Per-size cap on submarines active at once; Update reads it for every size that still has
        /// a remaining count.
        /// </summary>
        private Dictionary<SubmarineSize, int> _maxSubmarines;
        private Dictionary<SubmarineSize, MinMaxValue<float>> _heightPositionLimit;
        private MinMaxValue<float> _spawnDelay;
        private int _level;
        /// <summary>
        /// Null means no spawn is scheduled; Update fills it with a random delay and clears it
        /// after a spawn.
        /// </summary>
        private float? _nextSpawnTime;
        private Dictionary<SubmarineSize, UnityFramework.API.IPrefabFactory> _submarineFactories;
        /// <summary>
        /// Every submarine spawned so far, active or not; the rocket, reward and active views are
        /// all derived from it.
        /// </summary>
        private List<Submarine> _submarines;

        public Canvas Canvas;

        public bool Enabled;

        public bool FixedPosition;

        public int DestroyedSubmarinesCount { get; private set; }

        public int TotalSubmarinesCount { get; private set; }

        public int ActiveSubmarinesCount { get; private set; }

        /// <summary>
        /// Refreshed at the start of each Update, so it stays current even while Enabled is false.
        /// </summary>
        public Submarine[] ActiveSubmarines { get; private set; }

        /// <summary>
        /// Summed over all spawned submarines, inactive ones included, on each read.
        /// </summary>
        public int ActiveRocketsCount
        {
            get { return _submarines.Sum(s => s.ActiveRockets); }
        }

        public int ActiveRewardsCount
        {
            get { return _submarines.Sum(s => s.ActiveRewards); }
        }

        public void ExplodeRockets()
        {
            _submarines.ForEach(submarine => { submarine.ExplodeRockets(); });
        }

        private void Awake()
        {
            _gameMode = GameManager.GameMode;
            _submarines = new List<Submarine>();
            _heightPositionLimit = Specification.Level.GetPositionLimits();
            _submarineFactories = new Dictionary<SubmarineSize, UnityFramework.API.IPrefabFactory>();
            switch (GameManager.GameMode)
            {
                case GameMode.Campaign:
                    _level = GameManager.CurrentLevel.Level;
                    break;

                case GameMode.Survival:
                    _level = Specification.Survival.GetStartLevel();
                    break;

                default:
                    throw new ArgumentOutOfRangeException("GameMode");
            }
            _submarinesCount = Specification.Level.GetSubmarinesCountForLevel(_level);
            _maxSubmarines = Specification.Level.GetSubmarinesMaxCount(_level);
            _spawnDelay = Specification.Level.GetSubmarinesSpawnDelay(_level, true);
            switch (GameManager.GameMode)
            {
                case GameMode.Campaign:
                    // Campaign only needs factories for the sizes the level lists; Survival
                    // registers all sizes because later levels loaded by the coroutine may use any
                    // of them.
                    foreach (SubmarineSize size in _submarinesCount.Keys)
                    {
                        _submarineFactories.Add(size, CreatePrefabFactory(size));
                    }
                    break;

                case GameMode.Survival:
                    foreach (SubmarineSize size in Enum.GetValues(typeof(SubmarineSize)))
                    {
                        _submarineFactories.Add(size, CreatePrefabFactory(size));
                    }
                    StartCoroutine(SurvivalCoroutine());
                    break;

                default:
                    throw new ArgumentOutOfRangeException("GameMode");
            }
            DestroyedSubmarinesCount = 0;
            // Set from the level's starting pool; in Campaign it is not updated afterwards, so it
            // stays the target that destroyed counts are compared against.
            TotalSubmarinesCount = _submarinesCount.Sum(kvp => kvp.Value);
        }

        private void Update()
        {
            ActiveSubmarines = _submarines.Where(s => s.Active).ToArray();
            ActiveSubmarinesCount = ActiveSubmarines.Length;
            if (!Enabled)
            {
                return;
            }
            var allSubmarineSizes = _submarinesCount.Where(kvp => kvp.Value > 0).Select(kvp => kvp.Key).ToArray();
            // A size qualifies only while fewer of it are active than its cap; with a cap of 2 and
            // two active Medium submarines, Medium is left out until one goes inactive.
            var availableSubmarineSizes = allSubmarineSizes.Where(size => ActiveSubmarines.Count(s => s.Size == size) < _maxSubmarines[size]).ToArray();
            if (allSubmarineSizes.Any() && availableSubmarineSizes.Any())
            {
                // A spawn takes two frames. The first frame with no schedule sets a time, and a
                // later frame spawns once that time has passed or as soon as no submarine is
                // active, so an empty screen is refilled without waiting the full delay.
                if (_nextSpawnTime != null)
                {
                    if ((_nextSpawnTime != null && _nextSpawnTime < Time.time) || ActiveSubmarinesCount == 0)
                    {
                        SubmarineSize size = availableSubmarineSizes[UnityEngine.Random.Range(0, availableSubmarineSizes.Length)];
                        ThrowSubmarine(size);
                        _nextSpawnTime = null;
                        _submarinesCount[size]--;
                    }
                }
                else
                {
                    _nextSpawnTime = Time.time + MinMaxValueExtensions.Random(_spawnDelay);
                }
            }
        }

        private void ThrowSubmarine(SubmarineSize size)
        {
            // The instance comes from the size's factory; the Contains check below stops an
            // instance already in the list from being subscribed and added again.
            var submarine = _submarineFactories[size].Instantiate().GetComponent<Submarine>();
            submarine.transform.SetParent(Canvas.transform, false);
            // With FixedPosition every submarine goes to the canvas origin instead of a screen
            // edge.
            var targetPosition = FixedPosition ? new Vector2(0, 0) : GetSubmarinePosition(submarine);
            submarine.SetPosition(targetPosition);
            submarine.gameObject.SetActive(true);
            if (!_submarines.Contains(submarine))
            {
                submarine.Destroyed += OnSubmarineDestroyed;
                _submarines.Add(submarine);
            }
        }


        private void OnSubmarineDestroyed()
        {
            DestroyedSubmarinesCount++;
        }

        private UnityFramework.API.IPrefabFactory CreatePrefabFactory(SubmarineSize size)
        {
            switch (size)
            {
                case SubmarineSize.Small:
                    return PrefabFactories.SmallSubmarineFactory;

                case SubmarineSize.Medium:
                    return PrefabFactories.MediumSubmarineFactory;

                case SubmarineSize.Large:
                    return PrefabFactories.LargeSubmarineFactory;

                case SubmarineSize.Huge:
                    return PrefabFactories.HugeSubmarineFactory;

                default:
                    throw new ArgumentOutOfRangeException("size", size, null);
            }
        }

        private Vector2 GetSubmarinePosition(Submarine submarine)
        {
            var screenWidth = Canvas.transform.GetComponent<RectTransform>().sizeDelta.x;
            // Uses the live Active flags rather than ActiveSubmarines, which is only refreshed in
            // Update.
            var activeSubmarines = _submarines.Where(s => s.Active).ToArray();
            var positionLimit = _heightPositionLimit[submarine.Size];
            var attempts = 0;
            float positionY = UnityEngine.Random.Range(positionLimit.Min, positionLimit.Max);
            // Picks a new Y until the gap between absolute heights is at least half the sum of the
            // two heights; heights 40 and 60 need a gap of 50. After 1000 retries it logs a
            // warning and keeps the last value, which may still overlap.
            while (activeSubmarines.Any(s => Mathf.Abs(Mathf.Abs(s.transform.localPosition.y) - Mathf.Abs(positionY)) < (s.Height + submarine.Height) / 2.0f))
            {
                positionY = UnityEngine.Random.Range(positionLimit.Min, positionLimit.Max);
                attempts++;
                if (attempts > 1000)
                {
                    Log.Warning("Unable to get submarine position: {0}", submarine.Size);
                    break;
                }
            }
            // Places the submarine at the left or right canvas edge with even odds, using the
            // canvas width from its RectTransform sizeDelta.
            float positionX = UnityEngine.Random.Range(0f, 1f) > 0.5f ? screenWidth / 2.0f : -screenWidth / 2.0f;
            return new Vector2(positionX, positionY);
        }

        private System.Collections.IEnumerator SurvivalCoroutine()
        {
            var time = Time.time;
            var timeout = Specification.Survival.GetIncrementTimeout();
            var levelMultiplier = Specification.Survival.GetLevelMultiplier();
            while (true)
            {
                yield return new WaitForSeconds(1);
                // Checked once per second. The level rises when more than 70% of the current pool
                // is destroyed (15 of 20 passes, 14 of 20 does not) or when the increment timeout
                // has passed since the last rise.
                if (DestroyedSubmarinesCount / (float) TotalSubmarinesCount > 0.7f || Time.time - time > timeout)
                {
                    time = Time.time;
                    _level += Specification.Survival.GetLevelIncrement();
                    _submarinesCount = Specification.Level.GetSubmarinesCountForLevel(_level);
                    // Caps and delay use the level times the multiplier, rounded up (level 5 with
                    // multiplier 1.5 reads level 8), while counts use the unscaled level.
                    _maxSubmarines = Specification.Level.GetSubmarinesMaxCount(Mathf.CeilToInt(_level*levelMultiplier));
                    _spawnDelay = Specification.Level.GetSubmarinesSpawnDelay(Mathf.CeilToInt(_level*levelMultiplier), false);
                    // The total is rebuilt from destroyed, still active and newly loaded counts,
                    // so the 70% ratio is measured against the refreshed pool.
                    TotalSubmarinesCount = DestroyedSubmarinesCount + _submarines.Count(s => s.Active) + _submarinesCount.Sum(kvp => kvp.Value);
                }
            }
        }
    }
}
