using System;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Seven-parameter Helmert shift between WGS84 (taken as ETRS89 on GRS80) and a local datum,
    /// in the form of the Ordnance Survey's guide: translations in metres, scale in parts per
    /// million and small rotations in arc seconds, given in the WGS84 to local direction. The
    /// local to WGS84 direction applies the same parameters with their signs reversed, as the
    /// guide does; the two directions agree to a few millimetres. Latitudes and longitudes are in
    /// degrees, heights are ellipsoid heights in metres.
    /// </summary>
    [Serializable]
    public class DatumShift
    {
        const double DegToRad = Math.PI / 180.0;
        const double ArcSecondsPerRadian = 180.0 * 3600.0 / Math.PI;

        /// <summary>
        /// WGS84 to OSGB36 on Airy 1830 (OS guide, table 6); good to a few metres across Great
        /// Britain. GridConversion holds the same shift for the WGS84 to national grid direction.
        /// </summary>
        public static readonly DatumShift Osgb36 =
            new DatumShift(Ellipsoid.Airy1830, -446.448, 125.157, -542.060, 20.4894, -0.1502, -0.2470, -0.8421);

        /// <summary>
        /// WGS84 to Ireland 1965 on Airy Modified (the datum of the Irish grid), the parameters
        /// Ordnance Survey Ireland publishes for ETRS89 to the Irish grid; good to about 2 metres.
        /// </summary>
        public static readonly DatumShift Ireland1965 =
            new DatumShift(Ellipsoid.AiryModified, -482.530, 130.596, -564.557, -8.150, 1.042, 0.214, 0.631);

        readonly double _tx, _ty, _tz, _s, _rx, _ry, _rz;

        public DatumShift(Ellipsoid localEllipsoid, double tx, double ty, double tz, double scalePpm,
            double rxSeconds, double rySeconds, double rzSeconds)
        {
            LocalEllipsoid = localEllipsoid;
            _tx = tx;
            _ty = ty;
            _tz = tz;
            _s = scalePpm * 1e-6;
            _rx = rxSeconds / ArcSecondsPerRadian;
            _ry = rySeconds / ArcSecondsPerRadian;
            _rz = rzSeconds / ArcSecondsPerRadian;
        }

        /// <summary>
        /// The ellipsoid of the local datum.
        /// </summary>
        public Ellipsoid LocalEllipsoid { get; }

        /// <summary>
        /// WGS84 latitude, longitude and height to the local datum.
        /// </summary>
        public void FromWgs84(double latitude, double longitude, double height,
            out double localLatitude, out double localLongitude, out double localHeight)
        {
            Shift(Ellipsoid.GRS80, LocalEllipsoid, 1.0, latitude, longitude, height,
                out localLatitude, out localLongitude, out localHeight);
        }

        /// <summary>
        /// Local datum latitude, longitude and height to WGS84.
        /// </summary>
        public void ToWgs84(double localLatitude, double localLongitude, double localHeight,
            out double latitude, out double longitude, out double height)
        {
            Shift(LocalEllipsoid, Ellipsoid.GRS80, -1.0, localLatitude, localLongitude, localHeight,
                out latitude, out longitude, out height);
        }

        /// <summary>
        /// Geodetic to cartesian on the source ellipsoid, the Helmert transform with every
        /// parameter times sign, then back to geodetic on the target ellipsoid.
        /// </summary>
        void Shift(Ellipsoid from, Ellipsoid to, double sign, double latitude, double longitude, double height,
            out double toLatitude, out double toLongitude, out double toHeight)
        {
            from.ToCartesian(latitude * DegToRad, longitude * DegToRad, height, out double x1, out double y1, out double z1);

            double s1 = 1 + sign * _s;
            double rx = sign * _rx, ry = sign * _ry, rz = sign * _rz;
            double x2 = sign * _tx + s1 * x1 - rz * y1 + ry * z1;
            double y2 = sign * _ty + rz * x1 + s1 * y1 - rx * z1;
            double z2 = sign * _tz - ry * x1 + rx * y1 + s1 * z1;

            to.FromCartesian(x2, y2, z2, out double phi, out double lambda, out toHeight);
            toLatitude = phi / DegToRad;
            toLongitude = lambda / DegToRad;
        }
    }
}
