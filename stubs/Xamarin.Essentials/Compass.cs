// Stand-in for Xamarin.Essentials Compass: monitoring starts and stops; with no magnetometer here no reading arrives.
using System;

namespace Xamarin.Essentials
{
    public static class Compass
    {
        public static bool IsMonitoring { get; private set; }

        public static void Start(SensorSpeed sensorSpeed, bool applyLowPassFilter)
        {
            if (IsMonitoring)
                throw new InvalidOperationException("Compass has already been started.");
            IsMonitoring = true;
        }

        public static void Stop()
        {
            IsMonitoring = false;
        }

        /// <summary>Raised per magnetometer reading; there is no magnetometer here.</summary>
#pragma warning disable CS0067
        public static event EventHandler<CompassChangedEventArgs> ReadingChanged;
#pragma warning restore CS0067
    }

    public enum SensorSpeed
    {
        UI
    }

    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(CompassData reading)
        {
            Reading = reading;
        }

        public CompassData Reading { get; }
    }

    public readonly struct CompassData
    {
        public CompassData(double headingMagneticNorth)
        {
            HeadingMagneticNorth = headingMagneticNorth;
        }

        /// <summary>Degrees from magnetic north.</summary>
        public double HeadingMagneticNorth { get; }
    }
}
