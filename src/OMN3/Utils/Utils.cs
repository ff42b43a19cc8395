using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace OMN3.Utils
{
    /// <summary>
    /// Device checks: the notched iPhone models by their screen size in pixels, whichever way the
    /// device is held. Any other platform is never one of them.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// iPhone X, XS and 11 Pro: 1125 x 2436.
        /// </summary>
        public static bool IsIPhoneX => IsIPhoneOfSize(1125, 2436);

        /// <summary>
        /// iPhone XS Max and 11 Pro Max: 1242 x 2688.
        /// </summary>
        public static bool IsIPhoneMAX => IsIPhoneOfSize(1242, 2688);

        /// <summary>
        /// iPhone XR and 11: 828 x 1792.
        /// </summary>
        public static bool IsIPhoneXR => IsIPhoneOfSize(828, 1792);

        private static bool IsIPhoneOfSize(int shortSide, int longSide)
        {
            if (Device.RuntimePlatform != Device.iOS || Device.Idiom != TargetIdiom.Phone)
                return false;

            var display = DeviceDisplay.MainDisplayInfo;
            var width = (int)Math.Round(Math.Min(display.Width, display.Height));
            var height = (int)Math.Round(Math.Max(display.Width, display.Height));
            return width == shortSide && height == longSide;
        }
    }
}
