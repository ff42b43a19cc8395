// Stand-in for Microsoft App Center Analytics: each event is written to the log.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name)
        {
            AppCenter.Log("event: " + name);
        }
    }
}
