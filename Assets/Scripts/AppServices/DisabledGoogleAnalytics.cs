/*
 * Implements IGoogleAnalytics without sending anything: sessions and screens are ignored, while
 * events are still written to the log as category, action and label.
 */
using UnityFramework;

namespace Assets.Scripts.AppServices
{
  public class DisabledGoogleAnalytics : IGoogleAnalytics
  {
    public void StartSession()
    {
    }

    public void StopSession()
    {
    }

    public void LogScreen(string title)
    {
    }

    public void LogEvent(EventHitBuilder builder)
    {
      Log.Message("LogEvent({0}, {1}, {2})", builder.GetEventCategory(), builder.GetEventAction(), builder.GetEventLabel());
    }
  }
}
