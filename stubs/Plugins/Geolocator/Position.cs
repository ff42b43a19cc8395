// Stand-in for Plugin.Geolocator.Abstractions: a position fix and the event arguments the geolocator raises.
using System;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>Metres above sea level.</summary>
        public double Altitude { get; set; }

        /// <summary>Radius in metres within which the true position lies.</summary>
        public double Accuracy { get; set; }

        /// <summary>Degrees clockwise from true north.</summary>
        public double Heading { get; set; }

        /// <summary>Metres per second.</summary>
        public double Speed { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position ?? throw new ArgumentNullException(nameof(position));
        }

        public Position Position { get; }
    }

    public enum GeolocationError
    {
        PositionUnavailable
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }
}
