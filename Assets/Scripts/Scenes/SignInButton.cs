/*
 * Toggles Google Play sign-in and tints the icon to show its state. A click needs an internet
 * connection and otherwise shows a network error message. With a connection, it signs out if
 * authenticated or starts sign-in, then refreshes the icon. The icon uses the enabled colour only
 * when both the connection and authentication are present, and auth or connectivity events refresh
 * it while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.Extensions;
using UnityFramework.Helpers;

namespace Assets.Scripts.Scenes
{
    [ApplicationPrefab(typeof (GameApplication))]
    public class SignInButton : ApplicationScript<GameApplication, GameManager>
    {
        private Color _disabledColor;

        private Color _enabledColor;

        /// <summary>
        /// Set in OnDisable so UpdateState ignores calls while the component is off.
        /// </summary>
        private bool _disabled;

        public Image Icon;

        #region Public methods

        public void OnClick()
        {
            Application.SoundManager.Play(Sound.ButtonClick);

            if (!InternetConnectionChecker.IsAvailable)
            {
                Application.ShowNetworkErrorMessage(ResourceStrings.GooglePlaySignIn);
                return;
            }

            if (Application.GooglePlay.IsAuthenticated())
            {
                Application.GooglePlay.SignOut();
                UpdateState();
            }
            else
            {
                // The icon is refreshed in the callback whether or not sign-in succeeded.
                Application.GooglePlay.SignIn(false, success =>
                {
                    UpdateState();
                });
            }
        }

        #endregion

        #region Unity events

        private void OnEnable()
        {
            _disabled = false;

            Application.GooglePlay.AuthenticationStateChanged += UpdateState;
            InternetConnectionChecker.IsAvailableChanged += UpdateState;
            
        }

        private void OnDisable()
        {
            _disabled = true;

            Application.GooglePlay.AuthenticationStateChanged -= UpdateState;
            InternetConnectionChecker.IsAvailableChanged -= UpdateState;
        }

        private void Awake()
        {
            // Colours are parsed in Awake, which runs before OnEnable and Start, so every
            // UpdateState call has them.
            _disabledColor = "#272727FF".ToColor();
            _enabledColor = "#FFFFFFC5".ToColor();
        }

        private void Start()
        {
            UpdateState();
        }

        private void UpdateState()
        {
            if (_disabled)
            {
                return;
            }

            Icon.color = InternetConnectionChecker.IsAvailable && Application.GooglePlay.IsAuthenticated() ? _enabledColor : _disabledColor;
        }

        #endregion
    }
}
