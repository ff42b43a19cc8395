/*
 * Holds one GPS fix as a bindable view model, with every property setter going through SetProperty
 * from the base class. The constructors copy a fix out of a stored RealmGPSLocation or
 * RealmTrackpoint. Those types keep Altitude as a plain double, while here it is nullable, so the
 * copy maps Double.MinValue to null. Wgs84Pt and GridPoint build fresh point objects from the
 * current coordinates on each read, passing longitude before latitude.
 */
using System;
using OMN3.Map;
using OMN2;
using OMN2.Grids.GPs;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3Core.DataObject
{
    public class GPSLocation: OMN2Core.GPX.GPX11.BaseViewModel
    {
        public GPSLocation()
        {
        }

        public GPSLocation(double latitude, double longitude)
        {
            // Any exception from setting the coordinates is passed to LoggingHelper.LogException,
            // and whatever that call returns is thrown.
            try
            {
                Latitude = latitude;
                Longitude = longitude;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }

        }

        public GPSLocation(RealmGPSLocation location)
        {
            try
            {
                // A null location returns early, leaving the coordinates, accuracies, heading and
                // speed at zero, Altitude null and Timestamp at its default, rather than throwing.
                if (location == null)
                {
                    return;
                }

                Accuracy = location.Accuracy;
                Heading = location.Heading;
                // Double.MinValue in the stored altitude is read as no altitude: a stored 123.4
                // becomes 123.4, and Double.MinValue becomes null.
                Altitude = (location.Altitude == Double.MinValue ? null : (double?)location.Altitude);
                AltitudeAccuracy = location.AltitudeAccuracy;
                Latitude = location.Latitude;
                Longitude = location.Longitude;
                Speed = location.Speed;
                Timestamp = location.Timestamp;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }

        }

        /// <summary>
        /// Performs the same field-for-field copy as the RealmGPSLocation constructor, including
        /// the Double.MinValue altitude rule, and a null trackpoint likewise leaves the defaults.
        /// </summary>
        public GPSLocation(RealmTrackpoint location)
        {
            try
            {
                if (location == null)
                {
                    return;
                }

                Accuracy = location.Accuracy;
                Heading = location.Heading;
                Altitude = (location.Altitude == Double.MinValue ? null : (double?)location.Altitude);
                AltitudeAccuracy = location.AltitudeAccuracy;
                Latitude = location.Latitude;
                Longitude = location.Longitude;
                Speed = location.Speed;
                Timestamp = location.Timestamp;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }

        }

        private double _latitude;
        public double Latitude
        {
            get { return _latitude; }
            set { SetProperty(ref _latitude, value); }
        }

        private double _longitude;
        public double Longitude
        {
            get { return _longitude; }
            set { SetProperty(ref _longitude, value); }
        }

        private double _accuracy;
        public double Accuracy
        {
            get { return _accuracy; }
            set { SetProperty(ref _accuracy, value); }
        }

        private double? _altitude;
        public double? Altitude
        {
            get { return _altitude; }
            set { SetProperty(ref _altitude, value); }
        }

        private double _altitudeAccuracy;
        public double AltitudeAccuracy
        {
            get { return _altitudeAccuracy; }
            set { SetProperty(ref _altitudeAccuracy, value); }
        }

        private double _heading;
        public double Heading
        {
            get { return _heading; }
            set { SetProperty(ref _heading, value); }
        }

        private double _speed;
        public double Speed
        {
            get { return _speed; }
            set { SetProperty(ref _speed, value); }
        }

        private DateTimeOffset _timestamp;
        public DateTimeOffset Timestamp
        {
            get { return _timestamp; }
            set { SetProperty(ref _timestamp, value); }
        }

        /// <summary>
        /// Each read rebuilds the point, so later changes to Latitude or Longitude show up at once;
        /// the argument order is longitude, then latitude.
        /// </summary>
        public wgs84Pt Wgs84Pt => new wgs84Pt(Longitude, Latitude);

        /// <summary>
        /// Fixes the datum at WGS84 and passes longitude before latitude, as Wgs84Pt does.
        /// </summary>
        public GP GridPoint => new GP(GPDatum.WGS84, Longitude, Latitude);

    }

}
