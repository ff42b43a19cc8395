// Stand-in for Xamarin.Essentials Location: the great-circle distance between two points.
using System;

namespace Xamarin.Essentials
{
    public class Location
    {
        const double EarthRadiusKilometers = 6371.0;
        const double MilesPerKilometer = 0.621371192;

        /// <summary>Haversine distance on a sphere of the Earth's mean radius, in the units asked.</summary>
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            var dLat = Radians(latitudeEnd - latitudeStart);
            var dLon = Radians(longitudeEnd - longitudeStart);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(Radians(latitudeStart)) * Math.Cos(Radians(latitudeEnd)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var kilometers = EarthRadiusKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            switch (units)
            {
                case DistanceUnits.Kilometers:
                    return kilometers;
                case DistanceUnits.Miles:
                    return kilometers * MilesPerKilometer;
                default:
                    throw new ArgumentOutOfRangeException(nameof(units));
            }
        }

        static double Radians(double degrees) => degrees * Math.PI / 180.0;
    }

    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }
}
