using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace omn3Functions.Shared.Suppot.Utils
{
    /// <summary>
    /// Records exceptions and events through App Center, as the app's own code does. LogException
    /// returns the exception so that callers can write <c>throw ex.LogException()</c>; with no
    /// exception it makes one from the message.
    /// </summary>
    public static class LoggingHelper
    {
        public static Exception LogException(this Exception ex, string message = "", string file = "", int line = 0, string method = "")
        {
            ex = ex ?? new Exception(message);
            var properties = new Dictionary<string, string> { ["Message"] = message ?? "" };
            if (!string.IsNullOrEmpty(file))
                properties["Location"] = $"{file}:{line} {method}";
            Crashes.TrackError(ex, properties);
            return ex;
        }

        public static void TrackEvent(string name = "")
        {
            Analytics.TrackEvent(name);
        }
    }
}
