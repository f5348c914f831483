/*
 * Analytics sessions, screen views and events built with EventHitBuilder.
 */
namespace Assets.Scripts.AppServices
{
  public interface IGoogleAnalytics
  {
    void StartSession();

    void StopSession();

    void LogScreen(string title);

    void LogEvent(EventHitBuilder builder);
  }
}
