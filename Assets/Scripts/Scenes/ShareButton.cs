/*
 * Shares the game. The subject, title and body are translated into the current language, the store
 * link is added to the body after a blank line, and all three are passed to ShareServices.Share.
 */
using Assets.Scripts.AppServices;
using UnityFramework;

namespace Assets.Scripts.Scenes
{
    [ApplicationPrefab(typeof(GameApplication))]
    public class ShareButton : ApplicationScript<GameApplication, GameManager>
    {
        #region Public methods

        public void OnClick()
        {
            Application.SoundManager.Play(Sound.ButtonClick);
            
            var language = GameManager.Settings.Language;

            var subject = Localization.Translate(language, ResourceStrings.ShareGameSubject);
            var title = Localization.Translate(language, ResourceStrings.ShareGameTitle);
            var text = Localization.Translate(language, ResourceStrings.ShareGameText);
            // Two newlines leave one empty line between the translated text and the link.
            text = string.Concat(text, System.Environment.NewLine, System.Environment.NewLine, "https://play.google.com/store/apps/details?id=com.teltanor.seabattle.game&pcampaignid=GPG_shareGame");

            ShareServices.Share(title, subject, text);
        }

        #endregion
    }
}
