// Stand-in for the Google Analytics Plugin for Unity's hit builders (global namespace: HitBuilder<T>, EventHitBuilder):
// an event hit's category, action and label.

public abstract class HitBuilder<T>
{
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
    private string _eventCategory = string.Empty;
    private string _eventAction = string.Empty;
    private string _eventLabel = string.Empty;

    public EventHitBuilder SetEventCategory(string eventCategory)
    {
        if (eventCategory != null)
        {
            _eventCategory = eventCategory;
        }
        return this;
    }

    public string GetEventCategory()
    {
        return _eventCategory;
    }

    public EventHitBuilder SetEventAction(string eventAction)
    {
        if (eventAction != null)
        {
            _eventAction = eventAction;
        }
        return this;
    }

    public string GetEventAction()
    {
        return _eventAction;
    }

    public EventHitBuilder SetEventLabel(string eventLabel)
    {
        if (eventLabel != null)
        {
            _eventLabel = eventLabel;
        }
        return this;
    }

    public string GetEventLabel()
    {
        return _eventLabel;
    }
}
