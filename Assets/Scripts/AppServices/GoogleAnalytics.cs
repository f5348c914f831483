/*
 * Forwards sessions, screens and events to the wrapped GoogleAnalyticsV4 instance; in the editor,
 * each event is also written to the log before being sent.
 */
using UnityEngine;
using UnityFramework;
using Log = UnityFramework.Log;

namespace Assets.Scripts.AppServices
{
  public class GoogleAnalytics : IGoogleAnalytics
  {
    private readonly GoogleAnalyticsV4 _googleAnalyticsV4;

    public GoogleAnalytics(GoogleAnalyticsV4 googleAnalyticsV4)
    {
      _googleAnalyticsV4 = googleAnalyticsV4;
    }

    public void StartSession()
    {
      _googleAnalyticsV4.StartSession();
    }

    public void StopSession()
    {
      _googleAnalyticsV4.StopSession();
    }

    public void LogScreen(string title)
    {
      _googleAnalyticsV4.LogScreen(title);
    }

    public void LogEvent(EventHitBuilder builder)
    {
      if (Application.isEditor)
      {
        Log.Message("LogEvent({0}, {1}, {2})", builder.GetEventCategory(), builder.GetEventAction(), builder.GetEventLabel());
      }
      
      _googleAnalyticsV4.LogEvent(builder);
    }
  }
}
