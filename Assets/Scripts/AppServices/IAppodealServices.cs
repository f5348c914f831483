/*
 * Ad service contract: initialize it with the GDPR consent answer, show or hide the banner, and
 * check, cache and show rewarded videos and interstitials; RewardedVideoFinished reports a
 * finished video.
 */
using System;

namespace Assets.Scripts.AppServices
{
  public interface IAppodealServices
  {
    void Initialize(bool hasGdprConsent);

    void OnResume();

    void ShowBanner();

    void HideBanner();

    event Action RewardedVideoFinished;

    bool IsRewardedVideoLoaded();

    bool IsRewardedVideoCaching();

    void CacheRewardedVideo();

    void ShowRewardedVideo();

    bool IsInterstitialLoaded();

    bool IsInterstitialCaching();

    void CacheInterstitial();

    void ShowInterstitial();
  }
}
