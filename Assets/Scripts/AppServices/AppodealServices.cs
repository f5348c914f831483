/*
 * Wraps the Appodeal ad SDK behind IAppodealServices for banners, rewarded videos and
 * interstitials, and also serves as the SDK's listener for rewarded and interstitial events.
 * Initialize configures the SDK and registers this instance for those callbacks. With auto-caching
 * off, a full-screen ad loads only when CacheRewardedVideo or CacheInterstitial is called. Those
 * calls set a per-type caching flag and start time, and the loaded or failed callbacks clear the
 * flag; a successful load also reports the elapsed seconds to analytics. Every SDK call is wrapped
 * so an exception is logged and the method returns normally, or returns false for the load checks.
 */
using System;
using System.Linq;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine;
using UnityFramework;
using UnityFramework.API;

namespace Assets.Scripts.AppServices
{
  using Log = UnityFramework.Log;

  public class AppodealServices : IRewardedVideoAdListener, IInterstitialAdListener, IAppodealServices
  {
    private readonly AnalyticsServices _analytics;
    
    /// <summary>
    /// True from a CacheRewardedVideo request until onRewardedVideoLoaded or
    /// onRewardedVideoFailedToLoad arrives; while set, further cache requests are ignored.
    /// </summary>
    private bool _rewardedVideoCaching;
    /// <summary>
    /// Set when a rewarded cache request starts; onRewardedVideoLoaded subtracts it from the
    /// current time to get the load duration.
    /// </summary>
    private DateTime _rewardedVideoCachingStarted;
    
    /// <summary>
    /// Same role as the rewarded-video pair, for interstitials, cleared by onInterstitialLoaded or
    /// onInterstitialFailedToLoad.
    /// </summary>
    private bool _interstitialCaching;
    private DateTime _interstitialCachingStarted;

    public AppodealServices(AnalyticsServices analytics)
    {
      _analytics = analytics;
    }

    public void Initialize(bool hasGdprConsent)
    {
      // One try block covers every setup call, so an exception at any step skips the rest,
      // including initialize and the callback registration that clears the caching flags.
      try
      {
        Appodeal.setTesting(Constants.AppodealTestMode);
        Appodeal.setLogLevel(Constants.AppodealLogLevelDebug ? Appodeal.LogLevel.Debug : Appodeal.LogLevel.None);
        Appodeal.setSmartBanners(false);
        Appodeal.setBannerAnimation(true);
        Appodeal.setTabletBanners(false);
        Appodeal.setBannerBackground(true);
        // Auto-caching is off for both full-screen types, so loads start only through the Cache
        // methods; this is what lets the caching flags and start times track each request.
        Appodeal.setAutoCache(Appodeal.REWARDED_VIDEO, false);
        Appodeal.setAutoCache(Appodeal.INTERSTITIAL, false);
        Appodeal.disableLocationPermissionCheck();
        Appodeal.disableWriteExternalStoragePermissionCheck();
        Appodeal.muteVideosIfCallsMuted(true);
        
        // Networks are disabled only when the switch is on and the list has entries; each entry's
        // key and value become the two arguments of disableNetwork.
        if (Constants.AppodealDisableNetworks && Constants.AppodealDisabledNetworks.Any())
        {
          foreach (var network in Constants.AppodealDisabledNetworks)
          {
            Log.Warning("Disabled Appodeal network: {0}, {1}", network.Key, network.Value);
            Appodeal.disableNetwork(network.Key, network.Value);
          }
        }

        // The three ad types are combined as bit flags into one initialize call, and the caller's
        // GDPR consent flag is passed through unchanged.
        Appodeal.initialize("YOUR_APPODEAL_APP_KEY", Appodeal.REWARDED_VIDEO | Appodeal.INTERSTITIAL | Appodeal.BANNER, hasGdprConsent);
        Appodeal.setRewardedVideoCallbacks(this);
        Appodeal.setInterstitialCallbacks(this);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Appodeal.Initialize()");
      }
    }

    public void OnResume()
    {
      try
      {
        Appodeal.onResume();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Appodeal.OnResume()");
      }
    }

    #region Banner

    public void ShowBanner()
    {
      try
      {
        // Picks either a centered bottom banner view with the "default" placement or a plain
        // bottom banner, by the same constant HideBanner checks; the two must stay matched so the
        // hide call targets what was shown.
        var success = Constants.AppodealUseBannerView
          ? Appodeal.showBannerView(Appodeal.BANNER_BOTTOM, Appodeal.BANNER_HORIZONTAL_CENTER, "default")
          : Appodeal.show(Appodeal.BANNER_BOTTOM);
        
        if (!success)
        {
          Log.Warning("Unable to show banner");
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Appodeal.ShowBanner()");
      }
    }

    public void HideBanner()
    {
      try
      {
        if (Constants.AppodealUseBannerView)
        {
          Appodeal.hideBannerView();
        }
        else
        {
          Appodeal.hide(Appodeal.BANNER_BOTTOM);
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Appodeal.HideBanner()");
      }
    }

    #endregion

    #region RewardedVideo

    public event Action RewardedVideoFinished;

    public bool IsRewardedVideoLoaded()
    {
      try
      {
        return Appodeal.isLoaded(Appodeal.REWARDED_VIDEO);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Appodeal.IsRewardedVideoLoaded()");
      }

      return false;
    }
    
    public bool IsRewardedVideoCaching()
    {
      return _rewardedVideoCaching;
    }
    
    public void CacheRewardedVideo()
    {
      try
      {
        // Only one rewarded load is in flight at a time: a repeat call while the flag is set
        // returns without touching the start time, so the measured duration covers the first
        // request.
        if (_rewardedVideoCaching)
        {
          return;
        }

        _rewardedVideoCaching = true;
        _rewardedVideoCachingStarted = DateTime.Now;
        
        Log.Message("Appodeal: caching rewarded video");
        Appodeal.cache(Appodeal.REWARDED_VIDEO);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Appodeal.CacheRewardedVideo()");
      }
    }

    public void ShowRewardedVideo()
    {
      try
      {
        var success = Appodeal.show(Appodeal.REWARDED_VIDEO);
        if (!success)
        {
          Log.Warning("Unable to show rewarded video");
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Appodeal.ShowRewardedVideo()");
      }
    }

    public void onRewardedVideoLoaded(bool precache)
    {
      _rewardedVideoCaching = false;

      // Elapsed seconds since the cache request, sent as a float; a request started 2.5 s before
      // this callback reports 2.5.
      var time = (float)(DateTime.Now - _rewardedVideoCachingStarted).TotalSeconds;
      _analytics.SendAdManagerRewardedVideoLoadingTime(time);
      
      Log.Message("Appodeal.RewardedVideoLoaded");
    }

    public void onRewardedVideoFailedToLoad()
    {
      _rewardedVideoCaching = false;
      
      Log.Message("Appodeal.RewardedVideoFailedToLoad");
    }

    public void onRewardedVideoShown()
    {
      Log.Message("Appodeal.RewardedVideoShown");
    }

    public void onRewardedVideoFinished(double amount, string name)
    {
      // Copying the event to a local keeps the null check and the call on the same delegate. A
      // subscriber exception is logged so the SDK callback still returns, though with several
      // subscribers one that throws stops those after it. The reward amount and name are only
      // logged, not passed on.
      var callback = RewardedVideoFinished;
      if (!ReferenceEquals(callback, null))
      {
        try
        {
          callback.Invoke();
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Appodeal.RewardedVideoFinished callback");
        }
      }
      
      Log.Message("Appodeal.RewardedVideoFinished (amount: {0}, name: {1})", amount, name);
    }

    /// <summary>
    /// Closing only logs; subscribers learn of a reward solely through onRewardedVideoFinished.
    /// </summary>
    public void onRewardedVideoClosed(bool finished)
    {
      Log.Message("Appodeal.RewardedVideoClosed (finished: {0})", finished);
    }

    #endregion RewardedVideo

    #region Interstitial

    public bool IsInterstitialLoaded()
    {
      try
      {
        return Appodeal.isLoaded(Appodeal.INTERSTITIAL);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Appodeal.IsInterstitialLoaded()");
      }

      return false;
    }
    
    public bool IsInterstitialCaching()
    {
      return _interstitialCaching;
    }
    
    public void CacheInterstitial()
    {
      try
      {
        // Same single-request guard as CacheRewardedVideo, keeping the first request's start time.
        if (_interstitialCaching)
        {
          return;
        }

        _interstitialCaching = true;
        _interstitialCachingStarted = DateTime.Now;
        
        Log.Message("Appodeal: caching interstitial");
        Appodeal.cache(Appodeal.INTERSTITIAL);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Appodeal.CacheInterstitial()");
      }
    }

    public void ShowInterstitial()
    {
      try
      {
        var success = Appodeal.show(Appodeal.INTERSTITIAL);
        if (!success)
        {
          Log.Warning("Unable to show interstitial");
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Appodeal.ShowInterstial()");
      }
    }

    public void onInterstitialLoaded(bool isPrecache)
    {
      _interstitialCaching = false;

      // Load time in seconds since CacheInterstitial set the start time; isPrecache is only
      // logged.
      var time = (float)(DateTime.Now - _interstitialCachingStarted).TotalSeconds;
      _analytics.SendAdManagerInterstitialLoadingTime(time);
      
      Log.Message("Appodeal.InterstitialLoaded (isPrecache: {0})", isPrecache);
    }

    public void onInterstitialFailedToLoad()
    {
      _interstitialCaching = false;
      
      Log.Message("Appodeal.InterstitialFailedToLoad");
    }

    public void onInterstitialShown()
    {
      Log.Message("Appodeal.InterstitialShown");
    }

    public void onInterstitialClosed()
    {
      Log.Message("Appodeal.InterstitialClosed");
    }

    public void onInterstitialClicked()
    {
      Log.Message("Appodeal.InterstitialClicked");
    }

    #endregion Interstitial
  }
}
