using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace OMN3.Util
{
    /// <summary>
    /// The app's display strings looked up by key, as StaticSettings.AppResources. The app ships
    /// English only, so the culture is not used; an unknown key gives null, as ResourceManager
    /// does.
    /// </summary>
    public class AppResourceManager : ResourceManager
    {
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>
        {
            ["NotApplicable"] = "N/A",
            ["m"] = "m",
            ["km"] = "km",
            ["ft"] = "ft",
            ["Mi"] = "mi",
        };

        public override string GetString(string name) => GetString(name, null);

        public override string GetString(string name, CultureInfo culture)
        {
            return name != null && _strings.TryGetValue(name, out var value) ? value : null;
        }
    }
}
