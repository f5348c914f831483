// Stand-in for the Google Analytics Plugin for Unity's GoogleAnalyticsV4 component (global namespace): nothing is sent;
// each hit (session start/stop, screen, event) is kept in StandInHits and logged with Debug.Log.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    private readonly List<StandInHit> _hits = new List<StandInHit>();

    // The stand-in's own (not the plugin's): the hits this component was given, oldest first.
    public IReadOnlyList<StandInHit> StandInHits
    {
        get { return _hits; }
    }

    public void StartSession()
    {
        Keep(new StandInHit("session", "start", null, null));
    }

    public void StopSession()
    {
        Keep(new StandInHit("session", "stop", null, null));
    }

    public void LogScreen(string title)
    {
        Keep(new StandInHit("screen", title, null, null));
    }

    public void LogEvent(EventHitBuilder builder)
    {
        Keep(new StandInHit("event", builder.GetEventCategory(), builder.GetEventAction(), builder.GetEventLabel()));
    }

    private void Keep(StandInHit hit)
    {
        _hits.Add(hit);
        Debug.Log("GoogleAnalyticsV4: " + hit);
    }

    // The stand-in's own (not the plugin's): one hit kept by this component. Kind "session" (Value "start"/"stop"),
    // "screen" (Value = screen name) or "event" (Value = category, then Action, Label).
    public sealed class StandInHit
    {
        public StandInHit(string kind, string value, string action, string label)
        {
            Kind = kind;
            Value = value;
            Action = action;
            Label = label;
        }

        public string Kind { get; private set; }
        public string Value { get; private set; }
        public string Action { get; private set; }
        public string Label { get; private set; }

        public override string ToString()
        {
            return Action == null ? Kind + " " + Value : string.Format("{0} {1} / {2} / {3}", Kind, Value, Action, Label);
        }
    }
}
