/*
 * Implements IAppodealServices with methods that do nothing. No ad is ever reported as loaded or
 * caching, so callers that check before showing never show one.
 */
using System;
using Assets.Scripts.AppServices;

namespace Assets.Scripts.AppServices
{
  public class DisabledAppodealServices : IAppodealServices
  {
    public void Initialize(bool hasGdprConsent)
    {
    }
    
    #region Banner

    public void ShowBanner()
    {
    }

    public void HideBanner()
    {
    }

    #endregion

    #region Rewarded Video

    /// <summary>
    /// Declared only to satisfy the interface; nothing in this class raises it, so subscribers are
    /// never called.
    /// </summary>
    public event Action RewardedVideoFinished;
    
    public bool IsRewardedVideoLoaded()
    {
      return false;
    }
    
    public bool IsRewardedVideoCaching()
    {
      return false;
    }
    
    public void CacheRewardedVideo()
    {
    }

    public void ShowRewardedVideo()
    {
    }

    #endregion

    #region Interstitial

    public bool IsInterstitialLoaded()
    {
      return false;
    }
    
    public bool IsInterstitialCaching()
    {
      return false;
    }
    
    public void CacheInterstitial()
    {
    }

    public void ShowInterstitial()
    {
    }

    #endregion

    #region Callbacks

    public void OnResume()
    {
    }
    
    #endregion
  }
}
