// Stand-in for GoogleAnalyticsV4 (Google Analytics plug-in for Unity): the component that sends hits.
// Nothing is sent: every hit is recorded in GoogleAnalyticsV4.Hits so tests can see what was logged.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public class Hit
    {
        public string Type;
        public string ScreenName;
        public string Category;
        public string Action;
        public string Label;
        public long Value;
    }

    public static readonly List<Hit> Hits = new List<Hit>();

    static GoogleAnalyticsV4()
    {
        PlayerLoopDriver.SceneReset += () => Hits.Clear();
    }

    public void LogScreen(string title)
    {
        Hits.Add(new Hit { Type = "screenview", ScreenName = title });
    }

    public void LogEvent(EventHitBuilder builder)
    {
        Hits.Add(new Hit
        {
            Type = "event",
            Category = builder.Category,
            Action = builder.Action,
            Label = builder.Label,
            Value = builder.Value
        });
    }
}
