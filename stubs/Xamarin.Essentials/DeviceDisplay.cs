// Stand-in for Xamarin.Essentials DeviceDisplay: a phone display of 1080 x 2340 pixels at density 3, held upright,
// unless the host gives its own (a desktop window).
using System;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 2340, 3, DisplayRotation.Rotation0);

        /// <summary>The display never turns here, so this is never raised.</summary>
#pragma warning disable CS0067
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
#pragma warning restore CS0067
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayRotation rotation)
        {
            Width = width;
            Height = height;
            Density = density;
            Rotation = rotation;
        }

        /// <summary>Pixels.</summary>
        public double Width { get; }

        /// <summary>Pixels.</summary>
        public double Height { get; }

        /// <summary>Pixels per device-independent unit.</summary>
        public double Density { get; }

        public DisplayRotation Rotation { get; }
    }

    public enum DisplayRotation
    {
        Rotation0,
        Rotation90,
        Rotation180,
        Rotation270
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo)
        {
            DisplayInfo = displayInfo;
        }

        public DisplayInfo DisplayInfo { get; }
    }
}
