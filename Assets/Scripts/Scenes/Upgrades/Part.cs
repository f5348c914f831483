/*
 * Drives one upgradeable part tile on the upgrades screen: it shows the part's level, current
 * value, next-level cost or max marker, locked state and pulse colors, and turns clicks into
 * upgrades. Upgrading takes two clicks. The first click checks the tile and broadcasts OnPartClick
 * through the parent so sibling tiles uncheck; the second spends stars through
 * GameManager.Progress and saves. Once three or more upgrades have been confirmed in a row, the
 * tile offers to buy every remaining level at once. While enabled, the tile listens to Progress
 * and Settings events, so every upgrade, star change or language change comes back through
 * Refresh.
 */
using System;
using System.Linq;
using Assets.Scripts.AppServices;
using Assets.Scripts.Effects;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes.Upgrades
{
    public class Part : UnityFramework.ApplicationScript<GameApplication, GameManager>
    {
        /// <summary>
        /// Highest level the part can reach, read once in Awake; every level comparison and the
        /// bulk-cost loop depend on it.
        /// </summary>
        private int _maxAvailableLevel;
        /// <summary>
        /// Cached by Refresh from the specification's availability rule; when false, the upgrade
        /// button shows the unlock requirement instead of upgrading.
        /// </summary>
        private bool _available;
        /// <summary>
        /// Backing field for Checked; true while the confirm image is showing and the next click on
        /// this tile will buy a level.
        /// </summary>
        private bool _checked;
        /// <summary>
        /// Counts upgrades confirmed in a row on this tile. Zero starts a fresh streak. Null means
        /// the player declined the offer to upgrade to max, and every reset below skips null, so
        /// only Awake turns counting back on.
        /// </summary>
        private int? _sequentialUpgrades;

        // Upgrade part configuration
        public UpgradePartTypeId UpgradePart;

        // Click to hide targets
        public BackgroundOverlay Background;
        public Arrow Arrow;

        // UI elements
        public GameObject ImagePart;
        public GameObject ImageStar;
        public GameObject ImageConfirm;
        public Image ImageLocked;
        public Text TextLevel;
        public Text TextName;
        public Text TextCurrent;
        public Text TextCost;
        public Text TextMax;
        public Text TextConfirm;

        // Sounds
        public AudioSource ASUpgrade;

        // Public...

        public void OnUpgradeButtonClick()
        {
            Application.SoundManager.Play(Sound.ButtonClick);

            // A locked part still broadcasts OnPartClick, so any other armed tile drops its
            // pending confirmation before the message box appears.
            if (!_available)
            {
                PartClicked(); // Reset other parts

                var language = GameManager.Settings.Language;
                var title = UnityFramework.Localization.Translate(language, ResourceStrings.NotAvailableTitle);
                var message = UnityFramework.Localization.Translate(language, ResourceStrings.NotAvailableMessage);
                // The availability level is passed as the format argument of the localized
                // not-available message.
                var availabilityLevel = Specification.UpgradePart.GetPartAvailabilityLevel(UpgradePart);
                Application.MessageBox.Show(title, string.Format(message, availabilityLevel), UnityFramework.API.MessageBoxIcon.Info, UnityFramework.API.MessageBoxButton.Ok, null);
                return;
            }

            TryUpgradePart();
        }

        public void OnInfoButtonClick()
        {
            // Single throws if Progress holds no entry or more than one entry for this part, so
            // each part type must appear exactly once in Progress.Parts; the same lookup recurs
            // throughout the class.
            var level = GameManager.Progress.Parts.Single(p => p.Part == UpgradePart).Level;

            var name = Specification.UpgradePart.GetPartName(UpgradePart, GameManager.Settings.Language).ToUpperInvariant();
            var value = Specification.UpgradePart.GetValue(UpgradePart, level);
            var valueUnit = Specification.UpgradePart.GetValueUnitLong(UpgradePart, GameManager.Settings.Language);
            var title = string.Format("{0} ({1} {2})", name, value, valueUnit);

            var message = Specification.UpgradePart.GetMessageInfo(UpgradePart, GameManager.Settings.Language);

            Application.SoundManager.Play(Sound.ButtonClick);
            Application.MessageBox.Show(title, message, UnityFramework.API.MessageBoxIcon.Info, UnityFramework.API.MessageBoxButton.Ok, null);
        }

        public void OnPartClick(GameObject sender)
        {
            // BroadcastMessage from the parent also reaches the sending tile, so this check keeps
            // the clicked tile from unchecking itself.
            if (gameObject != sender)
            {
                // Click on other part - reset sequence
                if (_sequentialUpgrades != null)
                    _sequentialUpgrades = 0;

                Checked = false;
            }
        }

        // Private...

        private void PartClicked()
        {
            var parent = gameObject.GetParent();
            if (parent != null)
                parent.BroadcastMessage("OnPartClick", gameObject);
        }

        private void TryUpgradePart()
        {
            // IsMaxLevel is tested first and the || short-circuits, so IsEnoughStars never asks
            // for the cost of a level past the maximum.
            if (IsMaxLevel || !IsEnoughStars)
            {
                var level = GameManager.Progress.Parts.Single(p => p.Part == UpgradePart).Level;
                var title = string.Format("{0} ({1} {2})",
                    Specification.UpgradePart.GetPartName(UpgradePart, GameManager.Settings.Language).ToUpperInvariant(),
                    Specification.UpgradePart.GetValue(UpgradePart, level),
                    Specification.UpgradePart.GetValueUnit(UpgradePart, GameManager.Settings.Language));
                if (IsMaxLevel)
                {
                    var message = Specification.UpgradePart.GetMessageMaxLevel(UpgradePart, GameManager.Settings.Language);
                    Application.MessageBox.Show(title, message, UnityFramework.API.MessageBoxIcon.Info, UnityFramework.API.MessageBoxButton.Ok, null);
                }
                else
                {
                    var message = Specification.UpgradePart.GetMessageNotEnoughStars(UpgradePart, GameManager.Settings.Language);
                    Application.MessageBox.Show(title, message, UnityFramework.API.MessageBoxIcon.Warning, UnityFramework.API.MessageBoxButton.Ok, null);
                    Application.SoundManager.Play(Sound.Error);
                }
                return;
            }

            // A first click only arms the tile and clears any other armed tile; nothing is spent
            // until a second click arrives while Checked.
            if (!Checked)
            {
                Checked = true;
                PartClicked();
            }
            else
            {
                // Update sequential upgrade
                if (_sequentialUpgrades != null)
                    _sequentialUpgrades++;

                // Hide confirm icon
                Checked = false;

                // Sequential upgrade dialog
                if (_sequentialUpgrades != null && _sequentialUpgrades >= 3)
                {
                    var level = GameManager.Progress.Parts.Single(p => p.Part == UpgradePart).Level;
                    var cost = 0;
                    // Sums the cost of every level still to buy: at level 3 with a maximum of 5,
                    // the loop adds GetCost for levels 4 and 5.
                    for (int l = level; l < _maxAvailableLevel; l++)
                    {
                        cost += Specification.UpgradePart.GetCost(UpgradePart, l + 1);
                    }
                    // The offer appears only when all remaining levels are affordable and at least
                    // two remain. Otherwise a single level is bought below, and because the
                    // counter stays at three or more, the check repeats on the next confirmed
                    // upgrade.
                    if (cost <= GameManager.Progress.Stars && (_maxAvailableLevel - level > 1))
                    {
                        var language = GameManager.Settings.Language;
                        var title = UnityFramework.Localization.Translate(language, ResourceStrings.Confirm);
                        var message = string.Format(UnityFramework.Localization.Translate(language, ResourceStrings.WouldYouLikeToUpgradePartToMax), cost);
                        // The upgrade runs inside the callback once the player answers, and the
                        // early return stops the single upgrade below from also running.
                        Application.MessageBox.Show(title, message, UnityFramework.API.MessageBoxIcon.Question, UnityFramework.API.MessageBoxButtons.YesNo, false, false, button =>
                        {
                            if (button == UnityFramework.API.MessageBoxButton.Yes)
                                TryUpgradePart(_maxAvailableLevel - level);
                            else
                            {
                                // Declining turns the streak off so the offer is not repeated, and
                                // still buys the one level that was confirmed.
                                _sequentialUpgrades = null;
                                TryUpgradePart(1);
                            }
                        });
                        return;
                    }
                }

                TryUpgradePart(1);
            }
        }

        /// <summary>
        /// Applies count upgrades in a row and reports each one to analytics, then saves once and
        /// plays the arrow and sound feedback. An OperationCanceledException from any step is
        /// swallowed. In that case the remaining iterations, the save and the feedback are skipped,
        /// and upgrades already applied in the loop are not undone here.
        /// </summary>
        private void TryUpgradePart(int count)
        {
            try
            {
                for (var i = 0; i < count; i++)
                {
                    GameManager.Progress.Upgrade(UpgradePart);
                    Application.Analytics.SendUpgradesProgress(GameManager.Progress, UpgradePart);
                }

                GameManager.Progress.Save();

                Arrow.Show();
                Application.SoundManager.PlaySound(ASUpgrade);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Paired with OnDisable, so a hidden tile does not react to progress or language changes
        /// and the shared events stop holding this component.
        /// </summary>
        private void OnEnable()
        {
            GameManager.Settings.LanguageChanged += Localize;
            GameManager.Progress.PartsChanged += Refresh;
            GameManager.Progress.StarsChanged += Refresh;

            Background.Click += OnBackgroundClick;
        }

        private void OnDisable()
        {
            GameManager.Settings.LanguageChanged -= Localize;
            GameManager.Progress.PartsChanged -= Refresh;
            GameManager.Progress.StarsChanged -= Refresh;

            Background.Click -= OnBackgroundClick;
        }

        /// <summary>
        /// Awake runs before Start's first Refresh, so the max level and the streak counter are set
        /// before the tile first draws.
        /// </summary>
        private void Awake()
        {
            _maxAvailableLevel = Specification.UpgradePart.GetMaxLevel(UpgradePart);
            _sequentialUpgrades = 0;
        }

        private void Start()
        {
            var pulseColors = Specification.UpgradePart.GetConfirmImagePulseColors();
            ImageConfirm.SetImagePulseEffectColors(pulseColors[0], pulseColors[1]);

            ASUpgrade.volume = 0.5f;

            Localize();
            Refresh();
        }

        /// <summary>
        /// Touches the confirm image only when the value actually changes, so repeated resets to
        /// false cost nothing.
        /// </summary>
        private bool Checked
        {
            get { return _checked; }
            set
            {
                if (Equals(_checked, value))
                    return;

                _checked = value;
                ImageConfirm.SetActive(value);
            }
        }

        /// <summary>
        /// Refresh follows because the value unit and the Max label are also language-dependent.
        /// </summary>
        private void Localize()
        {
            TextName.text = Specification.UpgradePart.GetPartName(UpgradePart, GameManager.Settings.Language).ToUpperInvariant();
            TextConfirm.text = UnityFramework.Localization.Translate(GameManager.Settings.Language, ResourceStrings.Confirm);

            Refresh();
        }

        /// <summary>
        /// Recomputes availability and redraws every text and image from current progress. It runs
        /// on Start, on language change and whenever parts or stars change, including after this
        /// tile's own upgrades.
        /// </summary>
        private void Refresh()
        {
            var level = GameManager.Progress.Parts.Single(p => p.Part == UpgradePart).Level;
            _available = Specification.UpgradePart.IsPartAvailable(UpgradePart, GameManager.Progress);
            
            // reset seq. upgrades
            if (level == 1 && _sequentialUpgrades != null)
                _sequentialUpgrades = 0;
            
            TextLevel.text = level.ToString();
            TextCurrent.text = string.Format("{0} {1}", 
                Specification.UpgradePart.GetValue(UpgradePart, level),
                Specification.UpgradePart.GetValueUnit(UpgradePart, GameManager.Settings.Language));
            // Below the max, the tile shows the star icon and the cost of level + 1; at the max,
            // it hides both and shows the localized Max label instead.
            if (level < _maxAvailableLevel)
            {
                ImageStar.SetActive(true);
                TextCost.SetActive(true);
                TextMax.SetActive(false);
                TextCost.text = Specification.UpgradePart.GetCost(UpgradePart, level + 1).ToString();

                var pulse = _available && !IsMaxLevel && (!IsMaxLevel && IsEnoughStars);
                var pulseColors = Specification.UpgradePart.GetPartImagePulseColors(pulse);
                ImagePart.SetImagePulseEffectColors(pulseColors[_available ? 0 : 1], pulseColors[1]);
            }
            else
            {
                ImageStar.SetActive(false);
                TextCost.SetActive(false);
                TextMax.SetActive(true);
                TextMax.text = UnityFramework.Localization.Translate(GameManager.Settings.Language, ResourceStrings.Max);

                var pulseColors = Specification.UpgradePart.GetPartImagePulseColors(true);
                ImagePart.SetImagePulseEffectColors(pulseColors[1], pulseColors[1]);
            }

            if (_available)
            {
                ImageLocked.SetActive(false);

                // Whenever Refresh finds one of these five parts available, it asks Tips for the
                // matching unlock tip with an empty completion callback.
                if (UpgradePart == UpgradePartTypeId.Armor)
                    Application.Tips.ShowTip(TipId.ArmorPartUnlocked, ResourceStrings.Congratulations, () => { });
                if (UpgradePart == UpgradePartTypeId.Repair)
                    Application.Tips.ShowTip(TipId.RepairPartUnlocked, ResourceStrings.Congratulations, () => { });
                if (UpgradePart == UpgradePartTypeId.Shield)
                    Application.Tips.ShowTip(TipId.ShieldPartUnlocked, ResourceStrings.Congratulations, () => { });
                if (UpgradePart == UpgradePartTypeId.MegaBomb)
                    Application.Tips.ShowTip(TipId.MegaBombPartUnlocked, ResourceStrings.Congratulations, () => { });
                if (UpgradePart == UpgradePartTypeId.Magnet)
                    Application.Tips.ShowTip(TipId.MagnetPartUnlocked, ResourceStrings.Congratulations, () => { });
            }
            else
            {
                ImageLocked.SetActive(true);
            }
        }

        private bool IsMaxLevel
        {
            get
            {
                var level = GameManager.Progress.Parts.Single(p => p.Part == UpgradePart).Level;
                // The >= also treats a stored level above the maximum as maxed.
                return level >= _maxAvailableLevel;
            }
        }

        /// <summary>
        /// Compares the next level's cost with the current stars; callers only read it while the
        /// part is below the max level.
        /// </summary>
        private bool IsEnoughStars
        {
            get
            {
                var level = GameManager.Progress.Parts.Single(p => p.Part == UpgradePart).Level;
                var levelCost = Specification.UpgradePart.GetCost(UpgradePart, level + 1);
                return levelCost <= GameManager.Progress.Stars;
            }
        }

        /// <summary>
        /// Clicking the backdrop cancels a pending confirmation, and the streak is zeroed only if a
        /// confirmation was actually pending.
        /// </summary>
        private void OnBackgroundClick()
        {
            if (Checked && _sequentialUpgrades != null)
                _sequentialUpgrades = 0;

            Checked = false;
        }
    }
}
