// Stand-in for Xamarin.Toolkit.Effects: src names no effect of it (StatsItemView.xaml only declares the
// xmlns), so the assembly holds just the resolution group its platform effects would be exported under.
namespace Xamarin.Toolkit.Effects
{
    public static class ResolutionGroup
    {
        public const string Name = "Xamarin.Toolkit.Effects";
    }
}
