using System.Linq;
using Xamarin.Forms;

namespace OMN3.ThemeResources
{
    /// <summary>
    /// Puts the light or dark theme dictionary into the application resources, replacing the one
    /// App.xaml merged in, so DynamicResource lookups follow the chosen theme.
    /// </summary>
    public static class ThemeManager
    {
        public static void LoadTheme()
        {
            var resources = Application.Current?.Resources;
            if (resources == null)
                return;

            bool dark = App.SharedApp?.IsDarkMode() ?? false;

            var merged = resources.MergedDictionaries;
            // App.xaml merges the light theme through a Source dictionary, so those are matched by
            // their source as well as by type.
            foreach (var theme in merged.Where(IsTheme).ToList())
                merged.Remove(theme);

            merged.Add(dark ? new DarkTheme() : (ResourceDictionary)new LightTheme());
        }

        private static bool IsTheme(ResourceDictionary aDictionary)
        {
            if (aDictionary is LightTheme || aDictionary is DarkTheme)
                return true;
            var source = aDictionary.Source?.OriginalString ?? "";
            return source.Contains("LightTheme.xaml") || source.Contains("DarkTheme.xaml");
        }
    }
}
