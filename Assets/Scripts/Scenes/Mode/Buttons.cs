/*
 * Handles the mode-selection buttons. A click plays a sound, stores the chosen game mode, and then
 * either opens the level list scene or loads a level at once. Labels are localized in Start and
 * again on each language change, through a handler added in OnEnable and removed in OnDisable.
 */
using UnityFramework;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.Mode
{
    [ApplicationPrefab(typeof(GameApplication))]
    public class Buttons : ApplicationScript<GameApplication, GameManager>
    {
        public Button ButtonCampaign;
        
        public Button ButtonSurvival;

        #region Public methods

        /// <summary>
        /// The int comes from the UI event. Values that are not defined in GameMode throw before
        /// anything is stored, so GameManager.GameMode only ever receives defined values.
        /// </summary>
        public void OnClick(int button)
        {
            Application.SoundManager.Play(Sound.ButtonClick);

            if (!System.Enum.IsDefined(typeof(GameMode), button))
            {
                throw new System.InvalidOperationException("Not supported mode: " + button);
            }

            GameManager.GameMode = (GameMode)button;

            switch (GameManager.GameMode)
            {
                // Campaign goes through the level list, while Survival starts play directly.
                case GameMode.Campaign:
                    Application.Scenes.LoadAdditive(Assets.Scripts.Scene.Levels);
                    break;
                case GameMode.Survival:
                    GameManager.LoadLevel();
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("GameMode");
            }
        }

        #endregion

        #region Unity events

        private void OnEnable()
        {
            GameManager.Settings.LanguageChanged += Localize;
        }

        private void OnDisable()
        {
            GameManager.Settings.LanguageChanged -= Localize;
        }

        private void Start()
        {
            Localize();
        }

        #endregion

        #region Private methods

        private void Localize()
        {
            var language = GameManager.Settings.Language;

            Localization.Localize(language, ResourceStrings.Campaign, ButtonCampaign.GetComponentInChildren<Text>());
            Localization.Localize(language, ResourceStrings.Survival, ButtonSurvival.GetComponentInChildren<Text>());
        }

        #endregion
    }
}
