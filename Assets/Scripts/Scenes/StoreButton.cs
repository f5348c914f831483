/*
 * Store button that is active only while the internet is reachable and the in-app purchase manager
 * is initialized. The active state also drives the icon's pulse effect and colour. Initialization
 * and connectivity events recompute the state while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.Extensions;
using UnityFramework.Helpers;
using Assets.Scripts.Effects;

namespace Assets.Scripts.Scenes
{
    [ApplicationPrefab(typeof(GameApplication))]
    public class StoreButton : ApplicationScript<GameApplication, GameManager>
    {
        private ImagePulseEffect _imagePulseEffect;

        private Color _disabledColor;

        private Color _enabledColor;

        private bool _active;

        public Image Icon;

        #region Public methods

        public void OnClick()
        {
            // An inactive click shows a network error only when offline. If being offline is not
            // the cause, for example purchases are still initializing, the click does nothing.
            if (!_active)
            {
                if (!InternetConnectionChecker.IsAvailable)
                {
                    Application.ShowNetworkErrorMessage(ResourceStrings.Store);
                }

                return;
            }

            Application.SoundManager.Play(Sound.ButtonClick);
            Application.StoreDialog.Show();
        }

        #endregion

        #region Unity events

        private void OnEnable()
        {
            Application.IAPManager.InitializationFinished += UpdateState;
            InternetConnectionChecker.IsAvailableChanged += UpdateState;
        }

        private void OnDisable()
        {
            Application.IAPManager.InitializationFinished -= UpdateState;
            InternetConnectionChecker.IsAvailableChanged -= UpdateState;
        }

        private void Awake()
        {
            _disabledColor = "#272727FF".ToColor();
            _enabledColor = "#FFFFFFC5".ToColor();
            // The pulse effect is cached in Awake, before Start or any event can call UpdateState.
            _imagePulseEffect = Icon.GetComponent<ImagePulseEffect>();
        }

        private void Start()
        {
            UpdateState();
        }

        #endregion

        private void UpdateState()
        {
            _active = InternetConnectionChecker.IsAvailable && Application.IAPManager.IsInitialized;
            _imagePulseEffect.enabled = _active;
            Icon.color = _active ? _enabledColor : _disabledColor;
        }
    }
}
