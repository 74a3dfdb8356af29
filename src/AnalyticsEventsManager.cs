/*
 * Sends the two ad analytics events, AdInit and ShowAd, each as a custom event whose only field,
 * "network", carries the given network name.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

public static class AnalyticsEventsManager
{
    public static void SubmitAdInitEvent(string network)
    {
        Analytics.CustomEvent("AdInit", new Dictionary<string, object> { { "network", network } });
    }

    public static void SubmitShowAdEvent(string network)
    {
        Analytics.CustomEvent("ShowAd", new Dictionary<string, object> { { "network", network } });
    }
}
