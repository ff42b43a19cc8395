// Stand-in for the phone's GPS receiver behind Plugin.Geolocator: the points of a GPX file, one fix after another.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    /// <summary>
    /// Reads the track points of a GPX file (else its route points, else its waypoints): lat, lon,
    /// ele, time, and where present course, speed and an "accuracy" element (metres, e.g. in extensions).
    /// </summary>
    sealed class GpxReplay
    {
        const double EarthRadiusMetres = 6371000.0;

        readonly List<Point> points;
        int next;
        Position last;

        /// <summary>Reads every point now, so a bad file fails here rather than halfway through.</summary>
        public GpxReplay(string path)
        {
            Path = path;
            var root = XDocument.Load(path).Root;
            points = new[] { "trkpt", "rtept", "wpt" }
                .Select(name => root.Descendants().Where(e => e.Name.LocalName == name).Select(Read).ToList())
                .FirstOrDefault(list => list.Count > 0) ?? new List<Point>();
        }

        public string Path { get; }

        /// <summary>The next point at least minimumDistance metres from the last fix given, or null when the file is done.</summary>
        public Position Next(double minimumDistance)
        {
            while (next < points.Count)
            {
                var point = points[next++];
                var position = new Position
                {
                    Latitude = point.Latitude,
                    Longitude = point.Longitude,
                    Altitude = point.Altitude,
                    Accuracy = point.Accuracy,
                    Heading = point.Course ?? 0,
                    Speed = point.Speed ?? 0,
                    Timestamp = point.Time ?? DateTimeOffset.UtcNow
                };
                if (last != null)
                {
                    var metres = Distance(last, position);
                    if (metres < minimumDistance)
                        continue;
                    var seconds = (position.Timestamp - last.Timestamp).TotalSeconds;
                    if (point.Course == null && metres > 0)
                        position.Heading = Bearing(last, position);
                    if (point.Speed == null && seconds > 0)
                        position.Speed = metres / seconds;
                }
                last = position;
                return position;
            }
            return null;
        }

        sealed class Point
        {
            public double Latitude;
            public double Longitude;
            public double Altitude;
            public double Accuracy;
            public double? Course;
            public double? Speed;
            public DateTimeOffset? Time;
        }

        static Point Read(XElement e)
        {
            var time = Child(e, "time");
            return new Point
            {
                Latitude = Number((string)e.Attribute("lat")) ?? throw new FormatException("A GPX point has no lat."),
                Longitude = Number((string)e.Attribute("lon")) ?? throw new FormatException("A GPX point has no lon."),
                Altitude = Number(Child(e, "ele")) ?? 0,
                Accuracy = Number(Child(e, "accuracy")) ?? 0,
                Course = Number(Child(e, "course")),
                Speed = Number(Child(e, "speed")),
                Time = time == null ? null : DateTimeOffset.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal)
            };
        }

        static string Child(XElement point, string name)
        {
            return point.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim();
        }

        static double? Number(string text)
        {
            return text == null ? null : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static double Radians(double degrees) => degrees * Math.PI / 180.0;

        /// <summary>Haversine distance in metres.</summary>
        static double Distance(Position a, Position b)
        {
            var dLat = Radians(b.Latitude - a.Latitude);
            var dLon = Radians(b.Longitude - a.Longitude);
            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(Radians(a.Latitude)) * Math.Cos(Radians(b.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusMetres * 2 * Math.Atan2(Math.Sqrt(h), Math.Sqrt(1 - h));
        }

        /// <summary>Initial bearing from a to b, degrees clockwise from true north.</summary>
        static double Bearing(Position a, Position b)
        {
            var lat1 = Radians(a.Latitude);
            var lat2 = Radians(b.Latitude);
            var dLon = Radians(b.Longitude - a.Longitude);
            var y = Math.Sin(dLon) * Math.Cos(lat2);
            var x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            return (Math.Atan2(y, x) * 180.0 / Math.PI + 360.0) % 360.0;
        }
    }
}
