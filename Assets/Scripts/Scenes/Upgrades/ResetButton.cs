/*
 * Asks for confirmation before discarding all part upgrades. Only a Yes answer calls
 * DiscardUpgrades and saves Progress; any other answer leaves progress unchanged.
 */
using UnityEngine;
using UnityFramework.Helpers;

namespace Assets.Scripts.Scenes.Upgrades
{
    public class ResetButton : UnityFramework.ApplicationScript<GameApplication, GameManager>
    {
        public void OnClick()
        {
            Application.SoundManager.Play(Sound.ButtonClick);

            var language = GameManager.Settings.Language;
            var title = UnityFramework.Localization.Translate(language, ResourceStrings.Confirmation);
            var message = UnityFramework.Localization.Translate(language, ResourceStrings.ResetConfirmation);
            Application.MessageBox.Show(title, message, UnityFramework.API.MessageBoxIcon.Question,
                new[] {UnityFramework.API.MessageBoxButton.Yes, UnityFramework.API.MessageBoxButton.No }, button =>
            {
                if(button == UnityFramework.API.MessageBoxButton.Yes)
                {
                    GameManager.Progress.DiscardUpgrades();
                    // Saving right away makes the discarded upgrades persist.
                    GameManager.Progress.Save();
                }
            });
        }
    }
}
