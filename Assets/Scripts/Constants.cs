/*
 * Build-wide switches and thresholds as compile-time constants: release build type, on or off
 * flags for the platform services and for ad test and debug modes, and level numbers for the beta
 * invitation and the rate-us prompt.
 */
using System.Collections.Generic;
using UnityFramework;

namespace Assets.Scripts
{
    public static class Constants
    {
        public const BuildType BuildType = UnityFramework.BuildType.Release;

        public const bool GooglePlayEnabled = true;
        public const bool GoogleAnalyticsEnabled = true;

        public const bool BetaTestInvitationEnabled = true;
        public const int BetaTestInvitationLevel = 15;

        public const int RateUsLevel = 5;

        /// <summary>
        /// The value is in seconds if the caller uses it that way.
        /// </summary>
        public const float LevelCompletedDialogShowDelay = 1.5f;

        public const bool AppodealEnabled = true;
        public const bool AppodealTestMode = false;
        public const bool AppodealLogLevelDebug = false;
        public const bool AppodealUseBannerView = true;
        public const bool AppodealDisableNetworks = false;
        /// <summary>
        /// Starts empty; it is the only entry that is not a compile-time constant.
        /// </summary>
        public static readonly Dictionary<string, int> AppodealDisabledNetworks = new Dictionary<string, int>();
    }
}
