// Stand-in for the Google Analytics v3 plug-in component: prints the screens and events it would log.
using System.Globalization;
using EngineHost;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    public void StartSession()
    {
    }

    public void LogScreen(string title)
    {
        Engine.Print("Analytics: screen " + title);
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Engine.Print("Analytics: event " + eventCategory + "/" + eventAction + "/" + eventLabel + "/" + value.ToString(CultureInfo.InvariantCulture));
    }
}
