// Stand-in for the Appodeal Unity plugin's static API (AppodealAds.Unity.Api.Appodeal, 2.x): cache() makes an ad loaded;
// show() of a loaded interstitial or rewarded video calls the registered listener as for an ad that was shown and
// watched to the end, after which the ad is no longer loaded (cached again when auto-cache is on); the banner keeps its
// shown/hidden state; the settings calls record what they are given (read them through StandInAppodeal).
// Callbacks are synchronous. No reward is configured here: a finished rewarded video reports amount 0 and name "".
using System.Collections.Generic;
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public const int INTERSTITIAL = 1;
        public const int BANNER = 4;
        public const int BANNER_BOTTOM = 8;
        public const int REWARDED_VIDEO = 128;
        public const int BANNER_HORIZONTAL_CENTER = -2;

        private const int AnyBanner = BANNER | BANNER_BOTTOM;

        public enum LogLevel
        {
            None,
            Debug
        }

        private static IInterstitialAdListener _interstitialListener;
        private static IRewardedVideoAdListener _rewardedVideoListener;

        public static void initialize(string appKey, int adTypes, bool hasConsent)
        {
            StandInAppodeal.AppKey = appKey;
            StandInAppodeal.InitializedAdTypes = adTypes;
            StandInAppodeal.HasConsent = hasConsent;
            Trace("initialize ({0}, types {1}, consent {2})", appKey, adTypes, hasConsent);
            foreach (var adType in new[] { INTERSTITIAL, REWARDED_VIDEO, BANNER })
            {
                // Auto-cached types are marked loaded before initialize returns, whereas the real
                // SDK loads ads over the network and reports them later.
                if ((adTypes & (adType == BANNER ? AnyBanner : adType)) != 0 && StandInAppodeal.IsAutoCache(adType))
                {
                    cache(adType);
                }
            }
        }

        public static void setTesting(bool test)
        {
            StandInAppodeal.Testing = test;
        }

        public static void setLogLevel(LogLevel logging)
        {
            StandInAppodeal.LogLevel = logging;
        }

        public static void setSmartBanners(bool value)
        {
            StandInAppodeal.SmartBanners = value;
        }

        public static void setBannerAnimation(bool value)
        {
            StandInAppodeal.BannerAnimation = value;
        }

        public static void setTabletBanners(bool value)
        {
            StandInAppodeal.TabletBanners = value;
        }

        public static void setBannerBackground(bool value)
        {
            StandInAppodeal.BannerBackground = value;
        }

        public static void setAutoCache(int adTypes, bool autoCache)
        {
            foreach (var adType in new[] { INTERSTITIAL, REWARDED_VIDEO, BANNER })
            {
                if ((adTypes & (adType == BANNER ? AnyBanner : adType)) != 0)
                {
                    StandInAppodeal.AutoCacheByType[adType] = autoCache;
                }
            }
        }

        public static void disableLocationPermissionCheck()
        {
            StandInAppodeal.LocationPermissionCheckDisabled = true;
        }

        public static void disableWriteExternalStoragePermissionCheck()
        {
            StandInAppodeal.WriteExternalStoragePermissionCheckDisabled = true;
        }

        public static void muteVideosIfCallsMuted(bool value)
        {
            StandInAppodeal.MuteVideosIfCallsMuted = value;
        }

        public static void disableNetwork(string network, int adType)
        {
            StandInAppodeal.DisabledNetworksList.Add(new KeyValuePair<string, int>(network, adType));
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener)
        {
            _interstitialListener = listener;
        }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
        {
            _rewardedVideoListener = listener;
        }

        public static void onResume()
        {
            StandInAppodeal.ResumeCount++;
            Trace("onResume");
        }

        public static void cache(int adTypes)
        {
            if ((adTypes & INTERSTITIAL) != 0)
            {
                StandInAppodeal.InterstitialLoaded = true;
                Trace("interstitial loaded");
                _interstitialListener?.onInterstitialLoaded(false);
            }
            if ((adTypes & REWARDED_VIDEO) != 0)
            {
                StandInAppodeal.RewardedVideoLoaded = true;
                Trace("rewarded video loaded");
                _rewardedVideoListener?.onRewardedVideoLoaded(false);
            }
            if ((adTypes & AnyBanner) != 0)
            {
                StandInAppodeal.BannerLoaded = true;
                Trace("banner loaded");
            }
        }

        // True when every kind of ad named in adTypes is loaded.
        public static bool isLoaded(int adTypes)
        {
            var named = false;
            var loaded = true;
            if ((adTypes & INTERSTITIAL) != 0)
            {
                named = true;
                loaded &= StandInAppodeal.InterstitialLoaded;
            }
            if ((adTypes & REWARDED_VIDEO) != 0)
            {
                named = true;
                loaded &= StandInAppodeal.RewardedVideoLoaded;
            }
            if ((adTypes & AnyBanner) != 0)
            {
                named = true;
                loaded &= StandInAppodeal.BannerLoaded;
            }
            return named && loaded;
        }

        public static bool show(int adTypes)
        {
            if ((adTypes & REWARDED_VIDEO) != 0 && StandInAppodeal.RewardedVideoLoaded)
            {
                StandInAppodeal.RewardedVideoLoaded = false;
                StandInAppodeal.RewardedVideosShown++;
                Trace("rewarded video shown and watched");
                _rewardedVideoListener?.onRewardedVideoShown();
                _rewardedVideoListener?.onRewardedVideoFinished(0, string.Empty);
                _rewardedVideoListener?.onRewardedVideoClosed(true);
                RecacheIfAuto(REWARDED_VIDEO);
                return true;
            }
            if ((adTypes & INTERSTITIAL) != 0 && StandInAppodeal.InterstitialLoaded)
            {
                StandInAppodeal.InterstitialLoaded = false;
                StandInAppodeal.InterstitialsShown++;
                Trace("interstitial shown and closed");
                _interstitialListener?.onInterstitialShown();
                _interstitialListener?.onInterstitialClosed();
                RecacheIfAuto(INTERSTITIAL);
                return true;
            }
            if ((adTypes & AnyBanner) != 0 && StandInAppodeal.BannerLoaded)
            {
                StandInAppodeal.BannerShown = true;
                Trace("banner shown");
                return true;
            }
            Trace("show ({0}): nothing loaded to show", adTypes);
            return false;
        }

        public static void hide(int adTypes)
        {
            if ((adTypes & AnyBanner) != 0)
            {
                StandInAppodeal.BannerShown = false;
                Trace("banner hidden");
            }
        }

        /// <summary>
        /// YAxis and XGravity only reach the trace and nothing is drawn, whereas the real plugin
        /// places a banner view at that position on screen.
        /// </summary>
        public static bool showBannerView(int YAxis, int XGravity, string Placement)
        {
            if (!StandInAppodeal.BannerLoaded)
            {
                Trace("showBannerView: no banner loaded");
                return false;
            }
            StandInAppodeal.BannerViewShown = true;
            StandInAppodeal.BannerViewPlacement = Placement;
            Trace("banner view shown ({0}, {1}, {2})", YAxis, XGravity, Placement);
            return true;
        }

        public static void hideBannerView()
        {
            StandInAppodeal.BannerViewShown = false;
            Trace("banner view hidden");
        }

        private static void RecacheIfAuto(int adType)
        {
            if (StandInAppodeal.IsAutoCache(adType))
            {
                cache(adType);
            }
        }

        private static void Trace(string format, params object[] args)
        {
            if (StandInAppodeal.LogLevel == LogLevel.Debug)
            {
                Debug.Log("Appodeal: " + string.Format(format, args));
            }
        }
    }

    // The stand-in's own record (not Appodeal's): what the game gave the Appodeal API and the state of its ads.
    public static class StandInAppodeal
    {
        internal static readonly Dictionary<int, bool> AutoCacheByType = new Dictionary<int, bool>();
        internal static readonly List<KeyValuePair<string, int>> DisabledNetworksList = new List<KeyValuePair<string, int>>();

        public static string AppKey { get; internal set; }
        public static int InitializedAdTypes { get; internal set; }
        public static bool HasConsent { get; internal set; }
        public static bool Testing { get; internal set; }
        public static Appodeal.LogLevel LogLevel { get; internal set; }
        public static bool SmartBanners { get; internal set; }
        public static bool BannerAnimation { get; internal set; }
        public static bool TabletBanners { get; internal set; }
        public static bool BannerBackground { get; internal set; }
        public static bool LocationPermissionCheckDisabled { get; internal set; }
        public static bool WriteExternalStoragePermissionCheckDisabled { get; internal set; }
        public static bool MuteVideosIfCallsMuted { get; internal set; }
        public static int ResumeCount { get; internal set; }
        public static bool InterstitialLoaded { get; internal set; }
        public static bool RewardedVideoLoaded { get; internal set; }
        public static bool BannerLoaded { get; internal set; }
        public static bool BannerShown { get; internal set; }
        public static bool BannerViewShown { get; internal set; }
        public static string BannerViewPlacement { get; internal set; }
        public static int InterstitialsShown { get; internal set; }
        public static int RewardedVideosShown { get; internal set; }

        public static IReadOnlyList<KeyValuePair<string, int>> DisabledNetworks
        {
            get { return DisabledNetworksList; }
        }

        // Auto-cache is on for every ad type until setAutoCache turns it off (Appodeal.INTERSTITIAL, REWARDED_VIDEO, BANNER).
        public static bool IsAutoCache(int adType)
        {
            bool value;
            return !AutoCacheByType.TryGetValue(adType, out value) || value;
        }

        // Back to the state of a fresh start (nothing given, nothing loaded or shown, no listeners).
        public static void Reset()
        {
            AutoCacheByType.Clear();
            DisabledNetworksList.Clear();
            AppKey = null;
            InitializedAdTypes = 0;
            HasConsent = Testing = SmartBanners = BannerAnimation = TabletBanners = BannerBackground = false;
            LocationPermissionCheckDisabled = WriteExternalStoragePermissionCheckDisabled = MuteVideosIfCallsMuted = false;
            LogLevel = Appodeal.LogLevel.None;
            ResumeCount = InterstitialsShown = RewardedVideosShown = 0;
            InterstitialLoaded = RewardedVideoLoaded = BannerLoaded = BannerShown = BannerViewShown = false;
            BannerViewPlacement = null;
            Appodeal.setInterstitialCallbacks(null);
            Appodeal.setRewardedVideoCallbacks(null);
        }
    }
}
