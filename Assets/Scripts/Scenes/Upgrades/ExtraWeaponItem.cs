/*
 * Drives one upgrade tile for the extra weapon selected by ExtraWeaponId. Refresh reads the
 * weapon's level, maximum, value and availability from GameManager.Progress and
 * Specification.ExtraWeapon into fields, then sets the level text, title, cost, arrow tint and
 * pulse, and lock state. Start runs Refresh before Localize because GetTitle formats _value, and
 * only Refresh sets _value. While the object is enabled, Refresh and Localize also run on Progress
 * and Settings events. A click either explains the unlock level or, through TryUpgrade, spends
 * stars on the next level and saves progress.
 */
using System;
using System.Linq;
using Assets.Scripts.AppServices;
using Assets.Scripts.Effects;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes.Upgrades
{
    public class ExtraWeaponItem : ApplicationScript<GameApplication, GameManager>
    {
        /// <summary>
        /// Cached by Refresh; _value is the weapon's stat at _level, and GetTitle inserts it into
        /// the title.
        /// </summary>
        private int _level;
        private int _maxLevel;
        private int _value;
        private bool _available;
        public Arrow Arrow;
        public ExtraWeaponIcons Icons;
        public ExtraWeaponId ExtraWeaponId;
        public Image Icon;
        public Image Locked;
        public Image ArrowImage;
        public ImagePulseEffect ArrowImagePulseEffect;
        public Text Title;
        public Text Description;
        public Text Cost;
        public Text LevelCurrent;
        public Text LevelMax;
        public AudioSource ASUpgrade;
        public bool HighlightButton
        {
            // True only when the weapon is unlocked, the stars cover the next level's cost and the
            // weapon is below its maximum; Refresh uses it to switch the arrow pulse on or off.
            get { return _available && IsEnoughStars && !IsMaxLevel; }
        }

        public void OnUpgradeButtonClick()
        {
            Application.SoundManager.Play(Sound.ButtonClick);

            if (_available == false)
            {
                var language = GameManager.Settings.Language;
                var title = Localization.Translate(language, ResourceStrings.NotAvailableTitle);
                var message = Localization.Translate(language, ResourceStrings.NotAvailableMessage);
                // The availability level from Specification is passed to string.Format, so the
                // translated message is expected to hold a {0} placeholder for it.
                Application.MessageBox.Show(title, string.Format(message, Specification.ExtraWeapon.GetAvailabilityLevel(ExtraWeaponId)), MessageBoxIcon.Info, MessageBoxButton.Ok, button => { });
            }
            else
            {
                TryUpgrade();
            }
        }

        private void OnEnable()
        {
            // OnDisable removes these subscriptions, so a disabled tile is not refreshed or
            // relocalized by these events.
            GameManager.Settings.LanguageChanged += Localize;
            GameManager.Progress.ExtraWeaponChanged += Refresh;
            GameManager.Progress.StarsChanged += Refresh;
        }

        private void OnDisable()
        {
            GameManager.Settings.LanguageChanged -= Localize;
            GameManager.Progress.ExtraWeaponChanged -= Refresh;
            GameManager.Progress.StarsChanged -= Refresh;
        }

        private void Start()
        {
            Refresh();
            Initialize();
            Localize();
            ASUpgrade.volume = 0.5f;
        }

        private void Initialize()
        {
            switch (ExtraWeaponId)
            {
                case ExtraWeaponId.Freeze:
                    Icon.sprite = Icons.Freeze;
                    break;
                case ExtraWeaponId.ImpulseBomb:
                    Icon.sprite = Icons.ImpulseBomb;
                    break;
                case ExtraWeaponId.TimeWarp:
                    Icon.sprite = Icons.TimeWarp;
                    break;
                case ExtraWeaponId.Boost:
                    Icon.sprite = Icons.ShipBoost;
                    break;
                default:
                    // Any ExtraWeaponId without a matching case throws here; Localize and GetTitle
                    // follow the same rule.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void Localize()
        {
            Title.text = GetTitle();

            switch (ExtraWeaponId)
            {
                case ExtraWeaponId.Freeze:
                    Localization.Localize(GameManager.Settings.Language, ResourceStrings.FreezeInfo, Description);
                    break;
                case ExtraWeaponId.ImpulseBomb:
                    Localization.Localize(GameManager.Settings.Language, ResourceStrings.ImpulseBombInfo, Description);
                    break;
                case ExtraWeaponId.TimeWarp:
                    Localization.Localize(GameManager.Settings.Language, ResourceStrings.TimeWarpInfo, Description);
                    break;
                case ExtraWeaponId.Boost:
                    Localization.Localize(GameManager.Settings.Language, ResourceStrings.BoostInfo, Description);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void Refresh()
        {
            // Single throws unless Progress holds exactly one entry for this weapon, so every
            // weapon shown needs exactly one progress record.
            _level = GameManager.Progress.ExtraWeapons.Single(p => p.Id == ExtraWeaponId).Level;
            _maxLevel = Specification.ExtraWeapon.GetMaxLevel(ExtraWeaponId);
            _value = Specification.ExtraWeapon.GetValue(ExtraWeaponId, _level);
            _available = Specification.ExtraWeapon.IsAvailable(ExtraWeaponId, GameManager.Progress);

            LevelCurrent.text = _level.ToString();
            Title.text = GetTitle();

            if (HighlightButton)
            {
                ArrowImagePulseEffect.Enable();
            }
            else
            {
                ArrowImagePulseEffect.Disable();
            }

            // With a maximum of 5, level 3 shows the cost of level 4, while level 5 hides the cost
            // and shows LevelMax.
            if (_level < _maxLevel)
            {
                SetNotMaxLevel();
            }
            else
            {
                SetMaxLevel();
            }

            Locked.SetActive(!_available);
            ArrowImage.SetActive(_available);

            // ShowTip is called with this weapon's unlock tip on every Refresh while it is
            // available, including refreshes caused by the star count changing.
            if (_available == true)
            {
                if (ExtraWeaponId == ExtraWeaponId.Freeze)
                {
                    Application.Tips.ShowTip(TipId.FreezeUnlocked, ResourceStrings.Congratulations, () => { });
                }
                if (ExtraWeaponId == ExtraWeaponId.Boost)
                {
                    Application.Tips.ShowTip(TipId.BoostUnlocked, ResourceStrings.Congratulations, () => { });
                }
                if (ExtraWeaponId == ExtraWeaponId.ImpulseBomb)
                {
                    Application.Tips.ShowTip(TipId.ImpulseBombUnlocked, ResourceStrings.Congratulations, () => { });
                }
                if (ExtraWeaponId == ExtraWeaponId.TimeWarp)
                {
                    Application.Tips.ShowTip(TipId.TimeWarpUnlocked, ResourceStrings.Congratulations, () => { });
                }
            }
        }

        private void SetNotMaxLevel()
        {
            Cost.SetActive(true);
            // The cost shown is for the next level, _level + 1, which is the same cost that
            // IsEnoughStars checks.
            Cost.text = Specification.ExtraWeapon.GetCost(ExtraWeaponId, _level + 1).ToString();
            // The arrow gets one tint when the stars cover that cost and another when they do not.
            ArrowImage.color = IsEnoughStars ? "#64C369DE".ToColor() : "#D23636DE".ToColor();
            LevelMax.SetActive(false);
        }

        private void SetMaxLevel()
        {
            Cost.SetActive(false);
            LevelMax.SetActive(true);
            ArrowImage.color = "#15FF21DE".ToColor();
        }

        private void TryUpgrade()
        {
            // These are the same checks as HighlightButton minus availability, which
            // OnUpgradeButtonClick has already ruled out before calling here.
            if (IsMaxLevel || !IsEnoughStars)
            {
                var title = GetTitle();

                if (IsMaxLevel)
                {
                    var message = Localization.Translate(GameManager.Settings.Language, ResourceStrings.UpgradeIsOfMaxLevel);
                    Application.MessageBox.Show(title, message, MessageBoxIcon.Info, MessageBoxButton.Ok, button => { });
                }
                else
                {
                    var message = Localization.Translate(GameManager.Settings.Language, ResourceStrings.UpgradeNotEnoughStars);
                    Application.MessageBox.Show(title, message, MessageBoxIcon.Warning, MessageBoxButton.Ok, button => { });
                    // Only the not-enough-stars case plays the error sound; reaching the maximum
                    // is shown as information.
                    Application.SoundManager.Play(Sound.Error);
                }
            }
            else
            {
                // Progress is saved right after the upgrade, before the arrow animation and the
                // upgrade sound.
                GameManager.Progress.Upgrade(ExtraWeaponId);
                GameManager.Progress.Save();
                Arrow.Show();
                Application.SoundManager.PlaySound(ASUpgrade);
            }
        }

        private bool IsMaxLevel
        {
            get
            {
                // Reads the live level from Progress rather than _level, but compares it with
                // _maxLevel, which is set only once Refresh has run.
                var progress = GameManager.Progress.ExtraWeapons.Single(p => p.Id == ExtraWeaponId);
                return progress.Level >= _maxLevel;
            }
        }

        private bool IsEnoughStars
        {
            get
            {
                var progress = GameManager.Progress.ExtraWeapons.Single(p => p.Id == ExtraWeaponId);
                var level = progress.Level;
                // Example: at level 2 the cost of level 3 is compared with the current star total,
                // and an equal star count is enough.
                var cost = Specification.ExtraWeapon.GetCost(ExtraWeaponId, level + 1);
                return cost <= GameManager.Progress.Stars;
            }
        }

        private string GetTitle()
        {
            switch (ExtraWeaponId)
            {
                case ExtraWeaponId.Freeze:
                    return Localization.Translate(GameManager.Settings.Language, ResourceStrings.Freeze, _value);
                case ExtraWeaponId.ImpulseBomb:
                    return Localization.Translate(GameManager.Settings.Language, ResourceStrings.ImpulseBomb, _value);
                case ExtraWeaponId.TimeWarp:
                    return Localization.Translate(GameManager.Settings.Language, ResourceStrings.TimeWarp, _value);
                case ExtraWeaponId.Boost:
                    return Localization.Translate(GameManager.Settings.Language, ResourceStrings.Boost, _value);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
