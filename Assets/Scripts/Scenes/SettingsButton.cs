/*
 * Opens the settings dialog with a click sound. Outside the Intro scene, it turns on the icon's
 * pulse effect when a newer app version is reported.
 */
using UnityFramework;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes
{
    [ApplicationPrefab(typeof(GameApplication))]
    public class SettingsButton : ApplicationScript<GameApplication>
    {
        public Image Icon;

        #region Public methods

        public void OnClick()
        {
            Application.SoundManager.Play(Sound.ButtonClick);
            Application.SettingsDialog.Show();
        }

        #endregion

        #region Unity events

        private void Start()
        {
            // In the Intro scene the pulse is never enabled, whatever the version state.
            if (Application.Scenes.GetActiveScene() == Scene.Intro)
            {
                return;
            }

            if (Application.NewVersionAvailable)
            {
                var imagePulseEffect = Icon.GetComponent<Effects.ImagePulseEffect>();
                imagePulseEffect.enabled = true;
            }
        }

        #endregion
    }
}
