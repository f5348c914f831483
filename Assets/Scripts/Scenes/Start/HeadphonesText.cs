/*
 * Once in Start, localizes this object's Text component to the use-headphones string in the
 * current language; later language changes are not applied.
 */
using UnityEngine.UI;
using UnityFramework;

namespace Assets.Scripts.Scenes.Start
{
    [ApplicationPrefab(typeof (GameApplication))]
    public class HeadphonesText : ApplicationScript<GameApplication, GameManager>
    {
        #region Unity events

        private void Start()
        {
            var language = GameManager.Settings.Language;
            var text = GetComponent<UnityEngine.UI.Text>();
            Localization.Localize(language, ResourceStrings.UseHeadphones, text);
        }

        #endregion
    }
}
