// Stand-in for UnityEngine.Analytics (Unity Analytics service): CustomEvent prints the event and its parameters.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            // Only logs the event and always returns Ok; Unity sends it to the Analytics service
            // instead.
            string data = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + "=" + System.Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
            Debug.Log("[Analytics] " + customEventName + " {" + data + "}");
            return AnalyticsResult.Ok;
        }
    }
}
