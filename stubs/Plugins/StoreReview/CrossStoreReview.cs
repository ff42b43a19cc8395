// Stand-in for Plugin.StoreReview: the app only imports the namespace (no review is requested from it), so this holds the plugin's entry type alone.
namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
    }
}
