using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using OMN2.Map;
using OMN3Core.Utils;

namespace OMN2Core.GPX.GPX11
{
    /// <summary>
    /// Distance, height, time and area figures. On a waypoint they describe the leg from the
    /// waypoint before it plus the totals up to it; on a route, track segment, track or GPX they
    /// describe the whole item. Each figure is computed on first request: a Get method runs
    /// CalculateStats when its field is unset, and StatsReset unsets every field.
    /// Distances are in metres, heights in metres, the bearing in radians and the area in square
    /// metres; the Formatted members show them in the units chosen in the settings.
    /// </summary>
    public abstract class Statistics
    {
        private const double EarthRadius = 6378137.0;

        protected double? _distance;
        protected double? _totalDistance;
        protected double? _hiddenDistance;
        protected double? _totalHiddenDistance;
        protected double? _minHeight;
        protected double? _maxHeight;
        protected double? _cumulativeMinHeight;
        protected double? _cumulativeMaxHeight;
        protected double? _ascent;
        protected double? _totalAscent;
        protected double? _descent;
        protected double? _totalDescent;
        protected TimeSpan? _estimatedTime;
        protected TimeSpan? _totalEstimatedTime;
        protected double? _area;
        protected double? _bearing;

        [XmlIgnore]
        public bool IsReversed { get; set; }

        [XmlIgnore]
        public double? Distance
        {
            get { return _distance; }
            set { _distance = value; }
        }

        /// <summary>
        /// The distance over the ground, following the terrain heights, rather than on the flat.
        /// </summary>
        [XmlIgnore]
        public double? HiddenDistance
        {
            get { return _hiddenDistance; }
            set { _hiddenDistance = value; }
        }

        [XmlIgnore]
        public double? TotalDistance
        {
            get { return _totalDistance; }
            set { _totalDistance = value; }
        }

        [XmlIgnore]
        public double? Bearing
        {
            get { return _bearing; }
            set { _bearing = value; }
        }

        [XmlIgnore]
        public string DistanceFormatted { get; private set; }

        [XmlIgnore]
        public string HiddenDistanceFormatted { get; private set; }

        [XmlIgnore]
        public string CumulativeDistanceFormatted { get; private set; }

        [XmlIgnore]
        public string CumulativeHiddenDistanceFormatted { get; private set; }

        [XmlIgnore]
        public string MinHeightFormatted { get; private set; }

        [XmlIgnore]
        public string MaxHeightFormatted { get; private set; }

        [XmlIgnore]
        public string AscentFormatted { get; private set; }

        [XmlIgnore]
        public string DescentFormatted { get; private set; }

        [XmlIgnore]
        public string TotalAscentFormatted { get; private set; }

        [XmlIgnore]
        public string TotalDescentFormatted { get; private set; }

        [XmlIgnore]
        public string EstimatedTimeFormatted { get; private set; }

        [XmlIgnore]
        public string TotalEstimatedTimeFormatted { get; private set; }

        [XmlIgnore]
        public string BearingFormatted { get; private set; }

        [XmlIgnore]
        public string AreaFormatted { get; private set; }

        /// <summary>
        /// Fills the fields. Items without figures of their own, such as the waypoints node, leave
        /// them unset.
        /// </summary>
        public virtual Task CalculateStats()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unsets every figure, so the next Get computes it again. IsReversed is kept.
        /// </summary>
        public void StatsReset()
        {
            _distance = null;
            _totalDistance = null;
            _hiddenDistance = null;
            _totalHiddenDistance = null;
            _minHeight = null;
            _maxHeight = null;
            _cumulativeMinHeight = null;
            _cumulativeMaxHeight = null;
            _ascent = null;
            _totalAscent = null;
            _descent = null;
            _totalDescent = null;
            _estimatedTime = null;
            _totalEstimatedTime = null;
            _area = null;
            _bearing = null;
        }

        /// <summary>
        /// Figures of a route or track segment from its points. The points are taken in order, so
        /// each one builds its totals on those of the point before; the last point then holds the
        /// totals of the whole collection. The area is that of the polygon the points outline.
        /// </summary>
        protected async Task CalculateCollectionStats(DirtyCollection<Waypoint> aPoints)
        {
            List<Waypoint> tPoints;
            lock (aPoints)
            {
                tPoints = aPoints.ToList();
            }

            foreach (Waypoint tPoint in tPoints)
            {
                // The leg of each point is measured from the point before it in this collection.
                tPoint.Parent = aPoints;
                await tPoint.GetTotalDistance();
            }

            Waypoint tLast = tPoints.LastOrDefault();
            if (tLast == null)
            {
                _distance = _totalDistance = 0;
                _hiddenDistance = _totalHiddenDistance = 0;
                _minHeight = _cumulativeMinHeight = double.MaxValue;
                _maxHeight = _cumulativeMaxHeight = double.MinValue;
                _ascent = _totalAscent = 0;
                _descent = _totalDescent = 0;
                _estimatedTime = _totalEstimatedTime = TimeSpan.Zero;
                _area = 0;
                return;
            }

            _distance = _totalDistance = await tLast.GetTotalDistance();
            _hiddenDistance = _totalHiddenDistance = await tLast.GetTotalHiddenDistance();
            _minHeight = _cumulativeMinHeight = await tLast.GetCumulativeMinHeight();
            _maxHeight = _cumulativeMaxHeight = await tLast.GetCumulativeMaxHeight();
            _ascent = _totalAscent = (await tLast.GetTotalAscent()).GetValueOrDefault();
            _descent = _totalDescent = (await tLast.GetTotalDescent()).GetValueOrDefault();
            _estimatedTime = _totalEstimatedTime = await tLast.GetTotalEstimatedTime();
            _area = PolygonArea(tPoints);
        }

        /// <summary>
        /// Area on the sphere of the polygon closed from the last point back to the first; fewer
        /// than three points enclose nothing.
        /// </summary>
        private static double PolygonArea(List<Waypoint> aPoints)
        {
            if (aPoints.Count < 3)
            {
                return 0;
            }

            double tSum = 0;
            for (int i = 0; i < aPoints.Count; i++)
            {
                Waypoint p1 = aPoints[i];
                Waypoint p2 = aPoints[(i + 1) % aPoints.Count];
                tSum += (ToRadians(p2.lon) - ToRadians(p1.lon)) * (2 + Math.Sin(ToRadians(p1.lat)) + Math.Sin(ToRadians(p2.lat)));
            }
            return Math.Abs(tSum * EarthRadius * EarthRadius / 2.0);
        }

        private static double ToRadians(double aDegrees)
        {
            return aDegrees * Math.PI / 180.0;
        }

        private async Task Ensure(bool aSet)
        {
            if (!aSet)
            {
                await CalculateStats();
            }
        }

        public async Task<double> GetDistance()
        {
            await Ensure(_distance.HasValue);
            return _distance.GetValueOrDefault();
        }

        public async Task<double> GetTotalDistance()
        {
            await Ensure(_totalDistance.HasValue);
            return _totalDistance.GetValueOrDefault();
        }

        public async Task<double> GetTotalHiddenDistance()
        {
            await Ensure(_totalHiddenDistance.HasValue);
            return _totalHiddenDistance.GetValueOrDefault();
        }

        /// <summary>
        /// The lowest height up to this point; double.MaxValue when no height is known.
        /// </summary>
        public async Task<double> GetCumulativeMinHeight()
        {
            await Ensure(_cumulativeMinHeight.HasValue);
            return _cumulativeMinHeight ?? double.MaxValue;
        }

        /// <summary>
        /// The highest height up to this point; double.MinValue when no height is known.
        /// </summary>
        public async Task<double> GetCumulativeMaxHeight()
        {
            await Ensure(_cumulativeMaxHeight.HasValue);
            return _cumulativeMaxHeight ?? double.MinValue;
        }

        /// <summary>
        /// Null on the first point of a collection, which has no leg.
        /// </summary>
        public async Task<double?> GetAscent()
        {
            await Ensure(_ascent.HasValue);
            return _ascent;
        }

        public async Task<double?> GetDescent()
        {
            await Ensure(_descent.HasValue);
            return _descent;
        }

        public async Task<double?> GetTotalAscent()
        {
            await Ensure(_totalAscent.HasValue);
            return _totalAscent;
        }

        public async Task<double?> GetTotalDescent()
        {
            await Ensure(_totalDescent.HasValue);
            return _totalDescent;
        }

        public async Task<TimeSpan> GetTotalEstimatedTime()
        {
            await Ensure(_totalEstimatedTime.HasValue);
            return _totalEstimatedTime.GetValueOrDefault();
        }

        public async Task<double> GetArea()
        {
            await Ensure(_area.HasValue);
            return _area.GetValueOrDefault();
        }

        public async Task<string> GetDistanceFormatted()
        {
            await Ensure(_distance.HasValue);
            DistanceFormatted = DisplayStrings.Distance(_distance);
            return DistanceFormatted;
        }

        public async Task<string> GetHiddenDistanceFormatted()
        {
            await Ensure(_hiddenDistance.HasValue);
            HiddenDistanceFormatted = DisplayStrings.Distance(_hiddenDistance);
            return HiddenDistanceFormatted;
        }

        public async Task<string> GetCumulativeDistanceFormatted()
        {
            await Ensure(_totalDistance.HasValue);
            CumulativeDistanceFormatted = DisplayStrings.Distance(_totalDistance);
            return CumulativeDistanceFormatted;
        }

        public async Task<string> GetCumulativeHiddenDistanceFormatted()
        {
            await Ensure(_totalHiddenDistance.HasValue);
            CumulativeHiddenDistanceFormatted = DisplayStrings.Distance(_totalHiddenDistance);
            return CumulativeHiddenDistanceFormatted;
        }

        public async Task<string> GetMinHeightFormatted()
        {
            await Ensure(_minHeight.HasValue);
            MinHeightFormatted = DisplayStrings.Height(_minHeight);
            return MinHeightFormatted;
        }

        public async Task<string> GetMaxHeightFormatted()
        {
            await Ensure(_maxHeight.HasValue);
            MaxHeightFormatted = DisplayStrings.Height(_maxHeight);
            return MaxHeightFormatted;
        }

        public async Task<string> GetAscentFormatted()
        {
            AscentFormatted = DisplayStrings.Height(await GetAscent());
            return AscentFormatted;
        }

        public async Task<string> GetDescentFormatted()
        {
            DescentFormatted = DisplayStrings.Height(await GetDescent());
            return DescentFormatted;
        }

        public async Task<string> GetTotalAscentFormatted()
        {
            TotalAscentFormatted = DisplayStrings.Height(await GetTotalAscent());
            return TotalAscentFormatted;
        }

        public async Task<string> GetTotalDescentFormatted()
        {
            TotalDescentFormatted = DisplayStrings.Height(await GetTotalDescent());
            return TotalDescentFormatted;
        }

        public async Task<string> GetEstimatedTimeFormatted()
        {
            await Ensure(_estimatedTime.HasValue);
            EstimatedTimeFormatted = DisplayStrings.TimeSpan(_estimatedTime);
            return EstimatedTimeFormatted;
        }

        public async Task<string> GetTotalEstimatedTimeFormatted()
        {
            await Ensure(_totalEstimatedTime.HasValue);
            TotalEstimatedTimeFormatted = DisplayStrings.TimeSpan(_totalEstimatedTime);
            return TotalEstimatedTimeFormatted;
        }

        /// <summary>
        /// The bearing is measured with the distance, so it is known once the distance is; a
        /// point without a leg has none.
        /// </summary>
        public async Task<string> GetBearingFormatted()
        {
            await Ensure(_distance.HasValue);
            BearingFormatted = DisplayStrings.Bearing(_bearing);
            return BearingFormatted;
        }

        public async Task<string> GetAreaFormatted()
        {
            AreaFormatted = DisplayStrings.Area(await GetArea());
            return AreaFormatted;
        }
    }
}
