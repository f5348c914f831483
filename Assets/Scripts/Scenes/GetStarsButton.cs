/*
 * A reward button lets the player watch a rewarded video for one free star, and it shows one of
 * four looks: no internet, available, waiting out a cooldown countdown, or downloading the video.
 * Activate is the single decision point. It stops any running coroutine, checks connectivity and
 * the ad manager, picks a state, and may start a coroutine that calls Activate again once the
 * cooldown ends or the reward becomes available. Language and connectivity events are subscribed
 * while the component is enabled. The _active flag is set only by the state methods, and it
 * decides both whether a click does anything and whether Localize rewrites the hint.
 */
using System.Collections;
using Assets.Scripts.AppServices;
using Assets.Scripts.Effects;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Extensions;
using UnityFramework.Helpers;

namespace Assets.Scripts.Scenes
{
    public class GetStarsButton : ApplicationScript<GameApplication, GameManager>
    {
        private ImagePulseEffect _imagePulseEffect;
        private TextPulseEffect _hintTextPulseEffect;
        private Color _disabledColor;
        private Color _enabledColor;
        /// <summary>
        /// This is true only in the available state, so OnClick and Localize treat every other
        /// state as inert.
        /// </summary>
        private bool _active = false;
        private string _freeStar;
        private string _dayAbbr;
        private string _hourAbbr;
        private string _minuteAbbr;
        private string _secondAbbr;

        public Image Icon;
        public Image LoadingIcon;
        public Image NoInternetIcon;
        public Text HintText;

        public void OnClick()
        {
            // In the waiting or downloading states a click does nothing at all; only the offline
            // state reports a network error.
            if (!_active)
            {
                if (!InternetConnectionChecker.IsAvailable)
                    Application.ShowNetworkErrorMessage(ResourceStrings.FreeStar);

                return;
            }

            Application.SoundManager.Play(Sound.ButtonClick);

            // The tip is shown first and the video after it. The success callback credits one
            // star, saves progress, and re-runs Activate so the button follows the ad manager's
            // new state.
            Application.Tips.ShowTip(TipId.RewardStars, () => Application
                .AdManager.ShowRewardedVideo(() =>
                {
                    Application.AdManager.StarsRewardObtained();
                    Application.Analytics.SendAdManagerStarsRewardUsed();
                    GameManager.Progress.AddAdvStars(1);
                    GameManager.Progress.Save();

                    Activate();
                }));
        }


        void OnEnable()
        {
            // These are removed in OnDisable, so a disabled button does not react to language or
            // connectivity changes.
            GameManager.Settings.LanguageChanged += Localize;
            InternetConnectionChecker.IsAvailableChanged += Activate;
        }
        
        void OnDisable()
        {
            GameManager.Settings.LanguageChanged -= Localize;
            InternetConnectionChecker.IsAvailableChanged -= Activate;
        }

        void Awake()
        {
            _disabledColor = "#272727FF".ToColor();
            _enabledColor = "#FFFFFFC5".ToColor();

            // The state methods toggle these components, so Icon and HintText must carry them or
            // the first state change fails.
            _imagePulseEffect = Icon.GetComponent<ImagePulseEffect>();
            _hintTextPulseEffect = HintText.GetComponent<TextPulseEffect>();
        }

        void Start()
        {
            // Localize runs before Activate so _freeStar is already filled when SetAvailableState
            // writes it to the hint.
            Localize();
            Activate();
        }


        void Localize()
        {
            var language = GameManager.Settings.Language;
            _freeStar = Localization.Translate(language, ResourceStrings.FreeStar);
            _dayAbbr = Localization.Translate(language, ResourceStrings.DayAbbreviation);
            _hourAbbr = Localization.Translate(language, ResourceStrings.HourAbbreviation);
            _minuteAbbr = Localization.Translate(language, ResourceStrings.MinuteAbbreviation);
            _secondAbbr = Localization.Translate(language, ResourceStrings.SecondAbbreviation);

            if (_active)
                HintText.text = _freeStar;
        }

        void Activate()
        {
            // This keeps at most one countdown or poll alive; without it, every connectivity
            // change would start another loop writing the same hint.
            StopAllCoroutines();
            if (InternetConnectionChecker.IsAvailable)
                if (Application.AdManager.StarsRewardAvailable())
                {
                    Application.AdManager.StarsRewardSuggested();
                    Application.Analytics.SendAdManagerStarsRewardSuggested();
                    SetAvailableState();
                }
                else
                {
                    var remainingTime = Application.AdManager.GetStarsRewardRemainingTime();

                    // Despite its name, remainingTime is a moment in time, and it is compared
                    // against the local clock.
                    if (remainingTime > System.DateTime.Now)
                    {
                        SetWaitingState();
                        StartCoroutine(WaitTimeoutCoroutine(remainingTime));
                    }
                    else
                    {
                        // Here the cooldown is over but the reward is not ready yet, so caching is
                        // requested and WaitAvailabilityCoroutine polls until the reward becomes
                        // available.
                        Application.AdManager.CacheRewardedVideo();
                        SetDownloadingState();
                        StartCoroutine(WaitAvailabilityCoroutine());
                    }
                }
            else
            {
                SetNotAvailableState();
            }
        }

        void SetNotAvailableState()
        {
            _active = false;
            _imagePulseEffect.enabled = false;
            _hintTextPulseEffect.enabled = false;

            Icon.color = _disabledColor;
            HintText.SetActive(false);
            LoadingIcon.SetActive(false);
            NoInternetIcon.SetActive(true);
        }

        void SetAvailableState()
        {
            _active = true;
            _imagePulseEffect.enabled = true;
            _hintTextPulseEffect.enabled = true;

            Icon.color = _enabledColor;
            LoadingIcon.SetActive(false);
            NoInternetIcon.SetActive(false);
            HintText.SetActive(true);
            HintText.text = _freeStar;
            HintText.fontSize = 20;
        }

        void SetWaitingState()
        {
            _active = false;
            _imagePulseEffect.enabled = false;
            _hintTextPulseEffect.enabled = false;

            Icon.color = _disabledColor;
            LoadingIcon.SetActive(false);
            NoInternetIcon.SetActive(false);

            HintText.SetActive(true);
            HintText.fontSize = 28;
            // The text is cleared here, and WaitTimeoutCoroutine fills in the countdown on its
            // first pass, which starts right after this call.
            HintText.text = string.Empty;
        }

        void SetDownloadingState()
        {
            _active = false;
            _imagePulseEffect.enabled = false;
            _hintTextPulseEffect.enabled = false;

            Icon.color = _disabledColor;
            HintText.SetActive(false);
            LoadingIcon.SetActive(true);
            NoInternetIcon.SetActive(false);
        }

        IEnumerator WaitTimeoutCoroutine(System.DateTime remainingTime)
        {
            while (true)
            {
                // This is recomputed on each pass so the countdown follows the clock instead of
                // counting ticks.
                var waitTime = remainingTime - System.DateTime.Now;

                if(waitTime.TotalSeconds.ToInt32() <= 0)
                    break;

                // Days uses TotalDays, while the second unit uses the Hours component. For 1 day 5
                // h 30 min the hint shows "01" + day + ":05" + hour; for 3 h 7 min it shows hours
                // and minutes; for 42 s it shows "00" minutes and "42" seconds.
                var days = Mathf.FloorToInt((float)waitTime.TotalDays);
                var hours = Mathf.FloorToInt((float)waitTime.TotalHours);

                if (days > 0)
                    HintText.text = string.Format("{0:00}{1}:{2:00}{3}", days, _dayAbbr, waitTime.Hours, _hourAbbr);
                else if (hours > 0)
                    HintText.text = string.Format("{0:00}{1}:{2:00}{3}", hours, _hourAbbr, waitTime.Minutes, _minuteAbbr);
                else
                    HintText.text = string.Format("{0:00}{1}:{2:00}{3}", waitTime.Minutes, _minuteAbbr, waitTime.Seconds, _secondAbbr);
                
                // During the last minute, caching is requested on every tick so the video is more
                // likely ready when the cooldown ends.
                if (waitTime.TotalSeconds < 60)
                    Application.AdManager.CacheRewardedVideo();

                // The hint is refreshed five times a second.
                yield return new WaitForSeconds(.2f);
            }

            // After the countdown, a one-second pause comes before the state is evaluated again.
            yield return new WaitForSeconds(1);
            Activate();
        }

        IEnumerator WaitAvailabilityCoroutine()
        {
            // This polls once a second and never times out; only StopAllCoroutines or disabling
            // the object ends it early.
            while (!Application.AdManager.StarsRewardAvailable())
                yield return new WaitForSeconds(1);

            Activate();
        }
    }
}
