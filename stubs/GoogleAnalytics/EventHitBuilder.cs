// Stand-in for EventHitBuilder (Google Analytics plug-in for Unity): builds the fields of an event hit.
public class EventHitBuilder
{
    internal string Category = "";
    internal string Action = "";
    internal string Label = "";
    internal long Value;

    public EventHitBuilder SetEventCategory(string eventCategory)
    {
        Category = eventCategory;
        return this;
    }

    public EventHitBuilder SetEventAction(string eventAction)
    {
        Action = eventAction;
        return this;
    }

    public EventHitBuilder SetEventLabel(string eventLabel)
    {
        Label = eventLabel;
        return this;
    }

    public EventHitBuilder SetEventValue(long eventValue)
    {
        Value = eventValue;
        return this;
    }
}
