// Stand-in for the usage analytics service (can't be had here): events are accepted and dropped,
// nothing is sent.
namespace AnalyticsStandIn
{
    public class Analytics
    {
        public static void logEvent(string name)
        {
        }
    }
}
