// Stand-in for Microsoft App Center Crashes: each reported error is written to the log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var line = "error: " + exception.GetType().FullName + ": " + exception.Message;
            if (properties != null && properties.Count > 0)
                line += " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            AppCenter.Log(line.Replace('\n', ' '));
        }
    }
}
