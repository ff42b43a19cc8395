// Stand-in for Plugin.Permissions: the app only imports the namespace (its permission checks go through Xamarin.Essentials), so this holds the plugin's entry type alone.
namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
    }
}
