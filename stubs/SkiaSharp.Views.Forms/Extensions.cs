// Stand-in for SkiaSharp.Views.Forms: conversions between Xamarin.Forms and SkiaSharp types.
namespace SkiaSharp.Views.Forms
{
    public static class Extensions
    {
        public static SKColor ToSKColor(this Xamarin.Forms.Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
