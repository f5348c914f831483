/*
 * A leaderboard button shows its icon in the enabled colour only when the device is online and
 * signed in to Google Play. A click opens the leaderboard dialog, or offers sign-in first.
 * UpdateState recolours the icon at Start and on every authentication or connectivity event while
 * the component is enabled.
 */
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.Extensions;
using UnityFramework.Helpers;

namespace Assets.Scripts.Scenes
{
    public class LeaderboardButton : ApplicationScript<GameApplication, GameManager>
    {
        private UnityEngine.Color _disabledColor;
        private UnityEngine.Color _enabledColor;

        public Image Icon;

        public void OnClick()
        {
            Application.SoundManager.Play(Sound.ButtonClick);

            if (!InternetConnectionChecker.IsAvailable)
            {
                Application.ShowNetworkErrorMessage(ResourceStrings.Leaderboard);
                return;
            }

            // Without authentication, a Yes/No prompt asks before signing in, and the dialog is
            // not opened afterwards.
            if (Application.GooglePlay.IsAuthenticated())
                Application.LeaderboardDialog.Show();
            else 
            {
                var language = GameManager.Settings.Language;

                var caption = Localization.Translate(language, ResourceStrings.Leaderboard);
                var message = Localization.Translate(language, ResourceStrings.LeaderboardRequiresAuthentication);

                Application.MessageBox.Show(caption, message, UnityFramework.API.MessageBoxIcon.Question, UnityFramework.API.MessageBoxButtons.YesNo, button =>
                    {
                        if (button == UnityFramework.API.MessageBoxButton.Yes)
                            Application.GooglePlay.SignIn(false, success => UpdateState());
                    }
                );
            }
        }


        void OnEnable()
        {
            Application.GooglePlay.AuthenticationStateChanged += UpdateState;
            InternetConnectionChecker.IsAvailableChanged += UpdateState;
        }

        void OnDisable()
        {
            Application.GooglePlay.AuthenticationStateChanged -= UpdateState;
            InternetConnectionChecker.IsAvailableChanged -= UpdateState;
        }

        void Awake()
        {
            _disabledColor = "#272727FF".ToColor();
            _enabledColor = "#FFFFFFC5".ToColor();
        }

        void Start()
        {
            UpdateState();
        }


        void UpdateState()
        {
            // The colour only reflects the state, since clicks are handled either way. For
            // example, online but signed out gives the disabled colour.
            Icon.color =
                InternetConnectionChecker.IsAvailable && 
                Application.GooglePlay.IsAuthenticated() ? _enabledColor : _disabledColor;
        }
    }
}
