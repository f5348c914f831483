/*
 * Redeems an encrypted text code that restores game progress. Handle decrypts the code, splits it
 * into semicolon-separated fields, rejects it if its id was already used or its user id does not
 * match the analytics user id, then passes each granted amount to its Restore method. The code is
 * recorded as used and progress saved only when at least one amount is positive. A success dialog
 * then quits the application on OK. Every failure shows a localized error box whose numeric
 * argument tells which check failed.
 */
using System.Linq;
using Assets.Scripts.AppServices;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Helpers;
using UnityFramework.Utilities;
using ResourceStrings = Assets.Scripts.ResourceStrings;

namespace Assets.Scripts.Helpers
{
    public class CodeHandler
    {
        private readonly GameApplication _application;
        private readonly GameManager _gameManager;

        //---------------------------------------------
        public CodeHandler(GameApplication application, GameManager gameManager)
        {
            _application = application;
            _gameManager = gameManager;
        }

        //---------------------------------------------
        public void Handle(string code)
        {
            // DecryptCode turns any decryption exception into null, so an unreadable code and an
            // empty plaintext both end up in this branch.
            var decrypted = DecryptCode(code);
            if (string.IsNullOrEmpty(decrypted))
            {
                ShowErrorMessage(ResourceStrings.IncorrectCode, 0);
                return;
            }

            string codeId;
            string userId;
            int levels;
            int stars;
            int unlockUpgradeParts;
            int unlockExtraWeapons;
            // Example: the plaintext "abc;U1;10;0;1" yields codeId "abc", userId "U1", levels 10,
            // stars 0, unlockUpgradeParts 1 and unlockExtraWeapons 0.
            if (!GetCodeComponents(decrypted, out codeId, out userId, out levels, out stars, out unlockUpgradeParts,
                out unlockExtraWeapons))
            {
                ShowErrorMessage(ResourceStrings.IncorrectCode, 1);
                return;
            }

            // The used-code check comes before the user check, so a code already redeemed on this
            // profile reports CodeAlreadyUsed even when its user id would not match.
            if (_gameManager.Progress.IsCodeUsed(codeId))
            {
                ShowErrorMessage(ResourceStrings.CodeAlreadyUsed);
                return;
            }

            // Only the code's user id is upper-cased and Equals is case-sensitive, so an analytics
            // id containing lower-case letters never matches.
            if (!userId.ToUpper().Equals(_application.Analytics.GetUserId()))
            {
                ShowErrorMessage(ResourceStrings.IncorrectCode, 2);
                return;
            }

            // Each Restore method returns at once for a value of zero or less, so only the
            // positive fields change progress.
            RestoreLevel(levels);
            RestoreStars(stars);
            RestoreUpgradeParts(unlockUpgradeParts);
            RestoreExtraWeapon(unlockExtraWeapons);
            
            // A code that passes every check but grants nothing is not recorded as used and is
            // reported as incorrect with argument 5.
            if (levels > 0 || stars > 0 || unlockUpgradeParts > 0 || unlockExtraWeapons > 0)
            {
                _gameManager.Progress.CodeUsed(codeId);
                _gameManager.Progress.Save();
                ShowCodeAcceptedMessage(levels, stars, unlockUpgradeParts > 0, unlockExtraWeapons > 0);
            }
            else
            {
                ShowErrorMessage(ResourceStrings.IncorrectCode, 5);
            }
        }

        //---------------------------------------------
        private string DecryptCode(string code)
        {
            try
            {
                // Any exception from decryption, such as a malformed input or a wrong key, falls
                // through to the catch and becomes null.
                return Encryption.Decrypt(code, "CODE_ENCRYPTION_KEY_PLACEHOLDER");
            }
            catch
            {
                return null;
            }
        }

        //---------------------------------------------
        private bool GetCodeComponents(string code, out string codeId, out string userId, out int levels, out int stars,
            out int unlockUpgradeParts, out int unlockExtraWeapons)
        {
            codeId = null;
            userId = null;
            levels = 0;
            stars = 0;
            unlockUpgradeParts = 0;
            unlockExtraWeapons = 0;

            // Split keeps empty entries, so each field keeps its position; an empty field is
            // skipped below and its value stays 0.
            var components = code.Split(';');
            // The code id and user id are required; the four amount fields are optional trailing
            // fields.
            if (components.Length < 2)
            {
                return false;
            }

            codeId = components[0];
            userId = components[1];
            if (components.Length > 2 && !string.IsNullOrEmpty(components[2]))
            {
                // A non-numeric field makes TryParse write 0 instead of failing, so it only
                // disables that reward.
                int.TryParse(components[2], out levels);
            }

            if (components.Length > 3 && !string.IsNullOrEmpty(components[3]))
            {
                int.TryParse(components[3], out stars);
            }

            if (components.Length > 4 && !string.IsNullOrEmpty(components[4]))
            {
                int.TryParse(components[4], out unlockUpgradeParts);
            }

            if (components.Length > 5 && !string.IsNullOrEmpty(components[5]))
            {
                int.TryParse(components[5], out unlockExtraWeapons);
            }

            return true;
        }

        //---------------------------------------------
        private void RestoreLevel(int level)
        {
            if (level <= 0)
            {
                return;
            }

            var currentLevel = _gameManager.Progress.CurrentLevel;
            // Progress is only ever raised; if the current level is already at or past the
            // requested one, levels, score and upgrades are left as they are.
            if (currentLevel < level)
            {
                // The level list is rebuilt from scratch: a request for 3 produces entries for
                // levels 1, 2 and 3, each with 3 stars and that level's maximum score.
                _gameManager.Progress.Levels.Clear();
                for (var levelNum = 1; levelNum < level + 1; levelNum++)
                {
                    var levelInfo = new LevelProgressInfo
                    {
                        Level = levelNum,
                        Stars = 3,
                        Score = (int) Specification.Level.GetMaxScore(levelNum),
                        TimeStamp = System.DateTime.Now.ToString("g"),
                    };

                    _gameManager.Progress.Levels.Add(levelInfo);
                }

                // The total score is reset to the sum of the rebuilt levels' scores, and bought
                // upgrades are discarded to match the new progress.
                _gameManager.Progress.SetScore(new SecureNumber(_gameManager.Progress.Levels.Sum(l => l.Score)));
                _gameManager.Progress.DiscardUpgrades();
            }
        }

        //---------------------------------------------
        private void RestoreStars(int stars)
        {
            if (stars <= 0)
            {
                return;
            }

            _gameManager.Progress.AddAdvStars(stars);
        }

        //---------------------------------------------
        private void RestoreUpgradeParts(int unlockUpgradeParts)
        {
            if (unlockUpgradeParts <= 0)
            {
                return;
            }

            // Any positive count unlocks all five part types; the number itself is not used beyond
            // the sign check.
            _gameManager.Progress.ForcePartAvailability(UpgradePartTypeId.Armor);
            _gameManager.Progress.ForcePartAvailability(UpgradePartTypeId.Repair);
            _gameManager.Progress.ForcePartAvailability(UpgradePartTypeId.Shield);
            _gameManager.Progress.ForcePartAvailability(UpgradePartTypeId.Magnet);
            _gameManager.Progress.ForcePartAvailability(UpgradePartTypeId.MegaBomb);

            // The unlock tips for the forced parts are suppressed so that they do not appear as if
            // the parts had been earned in play.
            _application.Tips.SuppressTip(TipId.ArmorPartUnlocked);
            _application.Tips.SuppressTip(TipId.RepairPartUnlocked);
            _application.Tips.SuppressTip(TipId.ShieldPartUnlocked);
            _application.Tips.SuppressTip(TipId.MagnetPartUnlocked);
            _application.Tips.SuppressTip(TipId.MegaBombPartUnlocked);
        }

        //---------------------------------------------
        private void RestoreExtraWeapon(int unlockExtraWeapons)
        {
            if (unlockExtraWeapons <= 0)
            {
                return;
            }

            // As with upgrade parts, any positive value unlocks all four extra weapons and
            // suppresses their unlock tips.
            _gameManager.Progress.ForceExtraWeaponAvailability(ExtraWeaponId.Boost);
            _gameManager.Progress.ForceExtraWeaponAvailability(ExtraWeaponId.Freeze);
            _gameManager.Progress.ForceExtraWeaponAvailability(ExtraWeaponId.ImpulseBomb);
            _gameManager.Progress.ForceExtraWeaponAvailability(ExtraWeaponId.TimeWarp);

            _application.Tips.SuppressTip(TipId.BoostUnlocked);
            _application.Tips.SuppressTip(TipId.FreezeUnlocked);
            _application.Tips.SuppressTip(TipId.ImpulseBombUnlocked);
            _application.Tips.SuppressTip(TipId.TimeWarpUnlocked);
        }

        //---------------------------------------------
        private void ShowCodeAcceptedMessage(int levels, int stars, bool upgradeParts, bool extraWeapons)
        {
            var language = _gameManager.Settings.Language;
            // The translated All string is used as the argument for both the upgrades line and the
            // extra weapons line.
            var upgrades = Localization.Translate(language, ResourceStrings.All);
            var list = new System.Collections.Generic.List<string>();
            if (levels > 0)
            {
                list.Add(Localization.Translate(language, ResourceStrings.CodeLevel, levels));
            }

            if (stars > 0)
            {
                list.Add(Localization.Translate(language, ResourceStrings.CodeStars, stars));
            }

            if (upgradeParts)
            {
                list.Add(Localization.Translate(language, ResourceStrings.CodeUpgrades, upgrades));
            }

            if (extraWeapons)
            {
                list.Add(Localization.Translate(language, ResourceStrings.CodeExtraWeapons, upgrades));
            }

            // Handle only calls this method after at least one value is positive, so the list is
            // not empty there; the dash keeps the message well formed otherwise.
            if (list.Count == 0)
            {
                list.Add("-");
            }

            var message = Localization.Translate(language, ResourceStrings.CodeAccepted, string.Join(", ", list.ToArray())) + System.Environment.NewLine +
                Localization.Translate(language, ResourceStrings.CodePleaseRestart);

            // Pressing OK ends the analytics session and quits, which matches the
            // CodePleaseRestart text added to the message.
            _application.MessageBox.Show(string.Empty, message, MessageBoxIcon.Info, MessageBoxButton.Ok, button =>
            {
                _application.Analytics.StopSessionEvent();
                UnityEngine.Application.Quit();
            });
        }

        //---------------------------------------------
        private void ShowErrorMessage(ResourceString message, params object[] args)
        {
            var language = _gameManager.Settings.Language;

            var title = Localization.Translate(language, ResourceStrings.Error);
            var text = Localization.Translate(language, message, args);
            // The empty callback means the error dialog just closes, and the player can enter
            // another code.
            _application.MessageBox.Show(title, text, MessageBoxIcon.Error, MessageBoxButton.Ok, button => {});
        }
    }
}
