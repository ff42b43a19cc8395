/*
 * Holds a distance in metres between grid points, together with a 3D distance and a height
 * difference that are worked out lazily. The constructors set the flat distance in one of four
 * ways: from a value and unit, from a height and unit, from two points, or from one point and a
 * line. The two-point case uses plain Cartesian maths on a shared square grid and otherwise
 * converts to WGS84 and uses Vincenty. The 3D and height fields start at the UnknownDistance
 * sentinel and are filled in on first read by the getters or ToString methods, using the two
 * cloned points that only the two-point constructor stores. The formatters convert metres into
 * whatever units StaticSettings holds at the moment of the call. The persistence methods store the
 * flat and 3D values only, and loading resets the height difference to the sentinel.
 */
using System;
using System.IO;

using OMN3.Util;
using OMN2.Grids.GPs;
using OMN2.Grids.Height;
using OMN2Core.Grids;

namespace OMN2.Grids
{
    /// <summary>
    /// Distance object that stores metres internally; every display conversion happens in the
    /// Format methods.
    /// </summary>
    [Serializable]
    public class GD : IPersistObject<GDElement>
    {
        /// <summary>
        /// Stays at UnknownDistance until CalculateDistance3D_AnyDatum sets it; after that the
        /// cached value is returned without recalculating.
        /// </summary>
        private double distance3D;
        /// <summary>
        /// The height constructor sets this directly; every other path leaves it at the sentinel
        /// for CalculateHeightDifferenceNatGridUK to fill in.
        /// </summary>
        private double heightDifference;

        /// <summary>
        /// Conversion factors used in both directions, for example 2 miles * 1.609344 * 1000 =
        /// 3218.688 m.
        /// </summary>
        private const double KmPerMile = 1.609344;
        private const double MetrePerFoot = 0.3048;

        /// <summary>
        /// Thousands separator with two decimals, so 1234.5 is formatted as "1,234.50".
        /// </summary>
        private const string LongDistanceFormat = "###,##0.00";
        private const string ShortDistanceFormat = "###,##0";
        /// <summary>
        /// ToStringHeightDifference compares against this text to decide whether to append a unit,
        /// so the two must stay identical.
        /// </summary>
        private string NoHeightData = "No Height Data";

        /// <summary>
        /// Marker for a value not yet known; it is tested with exact ==, so it must be assigned
        /// from this constant only.
        /// </summary>
        private const double UnknownDistance = -9999.9;

        /// <summary>
        /// Written first by both save paths as the object type tag, followed by ObjVersion in the
        /// binary form.
        /// </summary>
        private int ObjType = 4;
        private int ObjVersion = 100;

        /// <summary>
        /// Only the two-point constructor sets gp0 and gp1; for every other instance they are null,
        /// which sends the 3D and height calculations down their fallback branches.
        /// </summary>
        private readonly GP gp0;
        private readonly GP gp1;

        /// <summary>
        /// Empty distance: the flat distance is 0, and the 3D and height values are unknown until a
        /// calculation or a load sets them.
        /// </summary>
        public GD()
        {
            GetFlatDistance = 0;
            distance3D = UnknownDistance;
            heightDifference = UnknownDistance;
        }

        // ctor for GD Obj readback

        public GD(GDElement gdElement)
        {
            // Restores the persisted flat and 3D values; the height difference is not persisted,
            // so it is reset to unknown.
            GetFlatDistance = gdElement.Distance;
            distance3D = gdElement.Distance3D;
            heightDifference = UnknownDistance;
        }

        // ctor for single distance value with unit

        public GD(double distanceValue, GDDistanceUnit dUnit)
        {
            // Converts to metres, with each L variant treated like its plain unit: 10 ft gives
            // 3.048 m, 2 km gives 2000 m, and an unlisted unit is taken as metres.
            switch (dUnit)
            {
                case GDDistanceUnit.Metres:
                case GDDistanceUnit.MetresL:
                    GetFlatDistance = distanceValue;
                    break;
                case GDDistanceUnit.Km:
                case GDDistanceUnit.KmL:
                    GetFlatDistance = distanceValue * 1000;
                    break;
                case GDDistanceUnit.Feet:
                case GDDistanceUnit.FeetL:
                    GetFlatDistance = distanceValue * MetrePerFoot; // 1 Foot = 12 x 25.4 /1000 = 0.3048 metres.
                    break;
                case GDDistanceUnit.Miles:
                case GDDistanceUnit.MilesL:
                    GetFlatDistance = distanceValue * KmPerMile * 1000;
                    break;
                default:
                    GetFlatDistance = distanceValue;
                    break;
            }
            distance3D = UnknownDistance;
            heightDifference = UnknownDistance;
        }

        /// <summary>
        /// Height-only distance: the flat distance keeps its default of 0, and because
        /// heightDifference is no longer the sentinel, the getter returns it unchanged (100 ft is
        /// stored as 30.48 m).
        /// </summary>
        public GD(double heightValue, GPHeightUnit hUnit)
        {
            switch (hUnit)
            {
                case GPHeightUnit.Metres:
                case GPHeightUnit.MetresL:
                    heightDifference = heightValue;
                    break;
                case GPHeightUnit.Feet:
                case GPHeightUnit.FeetL:
                    heightDifference = heightValue * MetrePerFoot;
                    break;
                default:
                    heightDifference = heightValue;
                    break;
            }
            distance3D = UnknownDistance;
        }

        // --- memeber functions that generate data
        #region GD(GP gp0, GP gp1)

        public GD(GP gp0, GP gp1)
        {
            // Keeps clones of the points for the lazy 3D and height calculations, which may run
            // long after construction.
            this.gp0 = (GP)gp0.Clone();
            this.gp1 = (GP)gp1.Clone();

            // Both values stay at the sentinel so the first read of GetDistance3D or
            // GetHeightDifference calculates them from the stored points.
            distance3D = UnknownDistance;
            heightDifference = UnknownDistance;

            // For Flat Distance, use same datum
            if (gp0.IsSquareGrid && (gp0.Datum() == gp1.Datum()))
            {
                // Grid squares are metres in x and y so simple cartesian calc
                GetFlatDistance = CalculateSquareGridFlatDistance(gp0.xValue, gp0.yValue, gp1.xValue, gp1.yValue);
            }
            else
            {
                // Need to convert to WGS84 then use Vincenty
                CalculateNonSquareGridFlatDistance(gp0, gp1);
            }
        }

        #endregion

        #region GD(GP gp0, GP lineStartGP, GP lineEndGP)

        // ctor for distance of a point from a line

        public GD(GP gp0, GP lineStartGP, GP lineEndGP)
        {
            // The points are not stored here, so gp0 and gp1 remain null: the 3D distance later
            // falls back to the flat distance and the height difference stays unknown.
            distance3D = UnknownDistance;
            heightDifference = UnknownDistance;

            // Square grid calc only when all three points share the datum
            if (gp0.IsSquareGrid && (lineStartGP.Datum() == lineEndGP.Datum()) && (lineStartGP.Datum() == gp0.Datum()))
            {
                // Planar calculation, used only when gp0 is a square grid and all three points
                // share its datum.
                GetFlatDistance = Distance_GP_line_Squaregrid(gp0, lineStartGP, lineEndGP);
            }
            else
            {
                // In every other case the geometry is projected onto a local plane built from
                // Vincenty distances and azimuths.
                GetFlatDistance = Distance_GP_line_NonSquaregrid(gp0, lineStartGP, lineEndGP);
            }
        }

        #endregion

        #region SquareGrid

        /// <summary>
        /// Shortest distance from a point to a segment: the distance to the start if the segment
        /// has effectively no length, the perpendicular distance if the foot falls inside the
        /// segment, and otherwise the nearer endpoint. For the segment (0,0)-(10,0) and the point
        /// (15,3), u = 1.5, so the result is min(√234 ≈ 15.30, √34 ≈ 5.83) = 5.83.
        /// </summary>
        private double MinimumDistancePointLine(Point gpPoint, Point lineStart, Point lineEnd)
        {
            // Below is for when points are close together
            //and projected point doesn't lie on line so answer to far off
            //
            if (CalculateSquareGridFlatDistance(lineStart.x, lineStart.y, lineEnd.x, lineEnd.y) <= 0.0001)
            {
                // Handling this case here also keeps DistancePointLine from dividing by a zero
                // squared length.
                return CalculateSquareGridFlatDistance(lineStart.x, lineStart.y, gpPoint.x, gpPoint.y);
            }

            // problem, if points are close then calc doesn't lie on the line

            double distanceFromLine = DistancePointLine(gpPoint, lineStart, lineEnd);
            // NaN from DistancePointLine means the perpendicular foot lies beyond an end of the
            // segment.
            if (!Double.IsNaN(distanceFromLine))
                return distanceFromLine;

            double distanceFromStart = CalculateSquareGridFlatDistance(gpPoint.x, gpPoint.y, lineStart.x, lineStart.y);
            double distanceFromEnd = CalculateSquareGridFlatDistance(gpPoint.x, gpPoint.y, lineEnd.x, lineEnd.y);
            return Math.Min(distanceFromStart, distanceFromEnd);
        }

        private double Distance_GP_line_Squaregrid(GP gp0, GP lineStartGP, GP lineEndGP)
        {
            // The int casts drop the fractional part of each coordinate, so 1234.9 becomes 1234
            // before the planar calculation.
            Point gpPoint = new Point((int)gp0.xValue, (int)gp0.yValue);
            Point lineStart = new Point((int)lineStartGP.xValue, (int)lineStartGP.yValue);
            Point lineEnd = new Point((int)lineEndGP.xValue, (int)lineEndGP.yValue);

            double dist = MinimumDistancePointLine(gpPoint, lineStart, lineEnd);
            return dist;
        }

        #endregion

        #region Non_SquareGrid

        /// <summary>
        /// Builds a local plane with the line start at the origin and the line along angle 0. The
        /// end of the line sits at its Vincenty length, and the point sits at its Vincenty distance
        /// from the start, at the angle between the two back azimuths. The planar point-to-segment
        /// routine then runs on these coordinates.
        /// </summary>
        private double Distance_GP_line_NonSquaregrid(GP gp0, GP lineStartGP, GP lineEndGP)
        {
            // Clones are converted so that ConvertTo acts on copies and not on the caller's
            // arguments.
            GP GPTemp1 = (GP)gp0.Clone();
            GPTemp1.ConvertTo(GPDatum.WGS84);
            GP GPTemp2 = (GP)lineStartGP.Clone();
            GPTemp2.ConvertTo(GPDatum.WGS84);
            GP GPTemp3 = (GP)lineEndGP.Clone();
            GPTemp3.ConvertTo(GPDatum.WGS84);

            double forwardAzimuth = 0.0;
            double backAzimuth = 0.0;
            double distFrom0to0 = 0.0;
            PolarPoint ptStartLinePolar = new PolarPoint(0, 0);

            // Convert from lat/long to x,y so we can do Point to line in vincenty space
            // Need polar coordinate in order to convert to x,y

            // make start line point to be 0,0 i.e. start of line is 'x'=0,'y'=0
            distFrom0to0 = Vincenty.vincentyFormula(GPTemp2.yValue, GPTemp2.xValue, GPTemp3.yValue, GPTemp3.xValue, ref forwardAzimuth, ref backAzimuth);
            // The end of the line at its geodesic length from the start, at angle 0.
            PolarPoint ptEndLinePolar = new PolarPoint(distFrom0to0, 0.0, PolarPoint.PointRepresentation.Polar);


            double forwardAzimuthGPoint = 0.0;
            double backAzimuthGPoint = 0.0;
            distFrom0to0 = Vincenty.vincentyFormula(GPTemp2.yValue, GPTemp2.xValue, GPTemp1.yValue, GPTemp1.xValue, ref forwardAzimuthGPoint, ref backAzimuthGPoint);
            // The point's angle is measured relative to the line direction, so its polar position
            // is relative to the line and not to north.
            double azimuthDiff = backAzimuthGPoint - backAzimuth;
            PolarPoint ptGP0Polar = new PolarPoint(distFrom0to0, azimuthDiff, PolarPoint.PointRepresentation.Polar);

            //
            Point ptStartLinetemp = ptStartLinePolar.RectangularPoint();
            // The polar points become rectangular coordinates so the same planar code as the
            // square-grid path can be used.
            Point ptEndLinetemp = ptEndLinePolar.RectangularPoint();
            Point ptGPtemp_forApp = ptGP0Polar.RectangularPoint();

            double dist = MinimumDistancePointLine(ptGPtemp_forApp, ptStartLinetemp, ptEndLinetemp);
            return dist;
        }

        #endregion

        /// <summary>
        /// Projects the point onto the line as u = ((P−A)·(B−A)) / |B−A|² and returns NaN when u
        /// lies outside 0..1. Otherwise it returns the distance from the point to the foot A +
        /// u(B−A). For A(0,0), B(10,0) and P(4,3), u = 0.4, the foot is (4,0) and the result is 3.
        /// </summary>
        private double DistancePointLine(Point gpPoint, Point lineStart, Point lineEnd)
        {
            double magnitude, lineSegment;
            Point intersection = new Point();
            // Set a temporary == magnitude of lineStart to LineEnd
            magnitude = Magnitude(lineEnd, lineStart);

            double u1 = gpPoint.x - lineStart.x;
            double u2 = lineEnd.x - lineStart.x;

            double u3 = gpPoint.y - lineStart.y;
            double u4 = lineEnd.y - lineStart.y;

            double u1u2 = u1 * u2;
            double u3u4 = u3 * u4;

            double u1u2AddN3u4 = u1u2 + u3u4;

            // The caller must make sure the magnitude is not zero, or this division gives NaN or
            // infinity.
            lineSegment = u1u2AddN3u4 / (magnitude * magnitude);

            //Intersection invalid, 0 <= u <= 1;
            if (lineSegment < 0.00000 || lineSegment > 1.00000)
                return double.NaN;

            //Intersection coordinate
            double uXLineEndMinusStart = lineSegment * (lineEnd.x - lineStart.x);
            // The foot is truncated to whole coordinates, which can shift the result by up to
            // about one unit.
            intersection.x = (int)(lineStart.x + uXLineEndMinusStart);
            double uXLineEndMinusStartY = lineSegment * (lineEnd.y - lineStart.y);
            intersection.y = (int)(lineStart.y + uXLineEndMinusStartY);

            return Magnitude(gpPoint, intersection);
        }

        /// <summary>
        /// Euclidean length between the two points; the order of the arguments does not matter.
        /// </summary>
        double Magnitude(Point point1, Point point2)
        {
            double vecx = point2.x - point1.x;
            double vecy = point2.y - point1.y;

            return Math.Sqrt(vecx * vecx + vecy * vecy);
        }

        /// <summary>
        /// Pythagoras on grid coordinates, so (0,0) to (3,4) gives 5.
        /// </summary>
        private double CalculateSquareGridFlatDistance(double x0, double y0, double x1, double y1)
        {
            double partA = Math.Pow(Math.Abs(x1 - x0), 2.0);
            double partB = Math.Pow(Math.Abs(y1 - y0), 2.0);
            return Math.Sqrt(partA + partB);
        }

        /// <summary>
        /// Flat distance in metres, set only by the constructors and the load methods.
        /// </summary>
        public double GetFlatDistance { get; private set; }
        /// <summary>
        /// Reading this property can trigger the one-time 3D calculation, so it has a side effect
        /// on its first read.
        /// </summary>
        public double GetDistance3D
        {
            get
            {
                CalculateDistance3D_AnyDatum();
                return distance3D;
            }
        }

        /// <summary>
        /// Reading this property calculates the height difference whenever it is still unknown.
        /// </summary>
        public double GetHeightDifference
        {
            get
            {
                CalculateHeightDifferenceNatGridUK();

                return heightDifference;
            }
        }

        /// <summary>
        /// Writes the flat and 3D values as they are now; if GetDistance3D was never read, the 3D
        /// value is saved as the sentinel.
        /// </summary>
        public GDElement Save()
        {
            var gdElement = new GDElement
            {
                ObjType = ObjType,
                Distance = GetFlatDistance,
                Distance3D = distance3D
            };
            return gdElement;
        }

        #region CalculateDistance

        /// <summary>
        /// Clones both points, converts the clones to WGS84 and stores the Vincenty distance as the
        /// flat distance; the azimuths are discarded.
        /// </summary>
        private void CalculateNonSquareGridFlatDistance(GP gp0, GP gp1)
        {
            // Need to convert to WGS84 then use Vincenty

            GP GPTemp2 = (GP)gp0.Clone();
            GPTemp2.ConvertTo(GPDatum.WGS84);
            GP GPTemp3 = (GP)gp1.Clone();
            GPTemp3.ConvertTo(GPDatum.WGS84);

            double forwardAzimuth = 0.0;
            double backAzimuth = 0.0;
            GetFlatDistance = Vincenty.vincentyFormula(GPTemp2.yValue, GPTemp2.xValue, GPTemp3.yValue, GPTemp3.xValue, ref forwardAzimuth, ref backAzimuth);
        }



        /// <summary>
        /// Runs its calculation only while distance3D is the sentinel. Without stored points it
        /// uses the flat distance; with them it uses the sampled value from HeightIOCHelper.
        /// </summary>
        private void CalculateDistance3D_AnyDatum()
        {
            if (distance3D != UnknownDistance)
                return;

            if (gp0 == null || gp1 == null)
            {
                distance3D = GetFlatDistance;
                return;
            }


            distance3D = HeightIOCHelper.SampledDistance3DIOC(gp0, gp1);
        }

        /// <summary>
        /// Absolute height difference, computed only when both heights are zero or more, so 120 and
        /// 45 give 75. A negative height is treated as missing, and because the result then stays
        /// at the sentinel, the check is repeated on each call.
        /// </summary>
        private void CalculateHeightDifferenceNatGridUK()
        {
            if (heightDifference != UnknownDistance)
                return;

            if (gp0 == null || gp1 == null)
            {
                heightDifference = UnknownDistance;
                return;
            }
            if (gp0.heightValue >= 0 && gp1.heightValue >= 0)
            {
                heightDifference = Math.Abs(gp0.heightValue - gp1.heightValue);
            }
            else
            {
                heightDifference = UnknownDistance;
            }
        }

        #endregion

        #region ToString

        public string ToStringFlatDistance()
        {
            // Value text plus the localized unit, for example "1,234.50 m".
            string buffer = ToStringFlatDistanceValue() + ToStringDistanceUnit();
            return buffer;
        }

        public string ToStringDistance3D()
        {
            string buffer = ToStringDistance3DValue() + ToStringDistanceUnit();
            return buffer;
        }

        public string ToStringHeightDifference()
        {
            String buffer = ToStringHeightDifferenceValue();
            // The unit is appended only when a number was produced, never after the no-data text.
            if (buffer != NoHeightData)
                buffer += ToStringHeightUnit();
            return buffer;
        }

        public string ToStringFlatDistanceValue()
        {
            // removed sign - never want +xx unless ele
            String buffer;

            buffer = FormatDistanceValue(GetFlatDistance);

            return buffer;
        }

        public string ToStringDistance3DValue()
        {
            // Calculates first, so the text reflects the lazy value even if GetDistance3D was
            // never read.
            CalculateDistance3D_AnyDatum();

            string buffer;
            if (distance3D != UnknownDistance)
            {
                buffer = FormatDistanceValue(distance3D);
            }
            else
            {
                // When the value is still unknown after calculating, the localized not-applicable
                // text is shown instead, with the same leading space the unit strings use.
                buffer = " " + StaticSettings.AppResources.GetString("NotApplicable");
            }

            return buffer;
        }

        public string ToStringHeightDifferenceValue()
        {
            CalculateHeightDifferenceNatGridUK();
            // NaN, infinity and the sentinel are all shown as the no-data text.
            if (Double.IsNaN(heightDifference) ||
                Double.IsInfinity(heightDifference) ||
                heightDifference == UnknownDistance)
            {
                return NoHeightData;
            }

            string buffer = FormatHeightValue(heightDifference);
            return buffer;
        }

        public String ToStringDistanceUnit()
        {
            string buffer = FormatDistanceUnit();
            return buffer;
        }

        public string ToStringHeightUnit()
        {
            string buffer = FormatHeightUnit();
            return buffer;
        }

        public string ToStringDistanceUnitShort()
        {
            // Uses the static short-unit formatter with the current setting, so the result comes
            // from fixed abbreviations rather than resources.
            string buffer = FormatDistanceUnitShort(StaticSettings.DistanceUnit);
            return buffer;
        }



        public string ToStringHeightUnitShort()
        {
            string buffer = FormatHeightUnitShort();
            return buffer;
        }
        #endregion

        #region Conversion

        // Static as some also used in GP
        public static double Km2Miles(double km)
        {
            // Divides because the constant is kilometres per mile: 3.218688 km gives 2 miles.
            return km / KmPerMile;
        }

        public static double Miles2Km(double miles)
        {
            return miles * KmPerMile;
        }

        public static double Feet2Metres(double feet)
        {
            return feet * MetrePerFoot;
        }

        public static double Metres2Feet(double metres)
        {
            // 3.048 m divided by 0.3048 gives 10 ft.
            return metres / MetrePerFoot;
        }
        #endregion

        #region Format
        /// <summary>
        /// Converts metres into the current StaticSettings.DistanceUnit, with every unit using two
        /// decimals. For example, 3218.688 m in Miles gives 3.218688 km, then 2, shown as "2.00".
        /// The thousands and decimal separators follow the current culture.
        /// </summary>
        private String FormatDistanceValue(double distanceValue)
        {
            string buffer;
            switch (StaticSettings.DistanceUnit)
            {
                case GDDistanceUnit.Metres:
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
                case GDDistanceUnit.MetresL:
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
                case GDDistanceUnit.Km:
                    distanceValue /= 1000d;
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
                case GDDistanceUnit.KmL:
                    distanceValue /= 1000d;
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
                case GDDistanceUnit.Feet:
                    distanceValue /= MetrePerFoot;
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
                case GDDistanceUnit.FeetL:
                    distanceValue /= MetrePerFoot;
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
                case GDDistanceUnit.Miles:
                    distanceValue = distanceValue / 1000d / KmPerMile;
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
                case GDDistanceUnit.MilesL:
                    distanceValue = distanceValue / 1000d / KmPerMile;
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
                default:
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
            }
            return buffer;
        }

        /// <summary>
        /// Same conversion as FormatDistanceValue, but for heights in metres using
        /// StaticSettings.HeightUnit; only feet change the value.
        /// </summary>
        private String FormatHeightValue(double distanceValue)
        {
            string buffer;
            switch (StaticSettings.HeightUnit)
            {
                case GPHeightUnit.Metres:
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
                case GPHeightUnit.MetresL:
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
                case GPHeightUnit.Feet:
                    distanceValue /= MetrePerFoot;
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
                case GPHeightUnit.FeetL:
                    distanceValue /= MetrePerFoot;
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
                default:
                    buffer = distanceValue.ToString(LongDistanceFormat);
                    break;
            }
            return buffer;
        }

        /// <summary>
        /// Looks up localized unit labels, each with a leading space, so the labels can differ by
        /// language, unlike the fixed height labels.
        /// </summary>
        private String FormatDistanceUnit()
        {
            string buffer;
            switch (StaticSettings.DistanceUnit)
            {
                case GDDistanceUnit.Metres:
                case GDDistanceUnit.MetresL:
                    buffer = " " + StaticSettings.AppResources.GetString("m");
                    break;
                case GDDistanceUnit.Km:
                case GDDistanceUnit.KmL:
                    buffer = " " + StaticSettings.AppResources.GetString("km");
                    break;
                case GDDistanceUnit.Feet:
                case GDDistanceUnit.FeetL:
                    buffer = " " + StaticSettings.AppResources.GetString("ft");
                    break;
                case GDDistanceUnit.Miles:
                case GDDistanceUnit.MilesL:
                    buffer = " " + StaticSettings.AppResources.GetString("Mi");
                    break;
                default:
                    buffer = " " + StaticSettings.AppResources.GetString("m");
                    break;
            }
            return buffer;
        }

        private string FormatHeightUnit()
        {
            string buffer;
            GPHeightUnit hu = StaticSettings.HeightUnit;
            switch (hu)
            {
                case GPHeightUnit.Metres:
                case GPHeightUnit.MetresL:
                    buffer = " m";
                    break;
                case GPHeightUnit.Feet:
                case GPHeightUnit.FeetL:
                    buffer = " ft";
                    break;
                default:
                    buffer = " m";
                    break;
            }
            return buffer;
        }

        /// <summary>
        /// Static and driven by its argument, so it works without an instance; note that kilometres
        /// are labelled "Km" here.
        /// </summary>
        public static string FormatDistanceUnitShort(GDDistanceUnit GD_DISPLAY_FORMAT)
        {
            string buffer;
            switch (GD_DISPLAY_FORMAT)
            {
                case GDDistanceUnit.Metres:
                case GDDistanceUnit.MetresL:
                    buffer = " m";
                    break;
                case GDDistanceUnit.Km:
                case GDDistanceUnit.KmL:
                    buffer = " Km";
                    break;
                case GDDistanceUnit.Feet:
                case GDDistanceUnit.FeetL:
                    buffer = " ft";
                    break;
                case GDDistanceUnit.Miles:
                case GDDistanceUnit.MilesL:
                    buffer = " Mi";
                    break;
                default:
                    buffer = " m";
                    break;
            }
            return buffer;
        }

        /// <summary>
        /// Fixed short labels for the current height unit; each L variant matches its plain unit.
        /// </summary>
        string FormatHeightUnitShort()
        {
            string buffer;
            switch (StaticSettings.HeightUnit)
            {
                case GPHeightUnit.Metres:
                    buffer = " m";
                    break;
                case GPHeightUnit.MetresL:
                    buffer = " m";
                    break;
                case GPHeightUnit.Feet:
                    buffer = " ft";
                    break;
                case GPHeightUnit.FeetL:
                    buffer = " ft";
                    break;
                default:
                    buffer = " m";
                    break;
            }
            return buffer;
        }
        #endregion

        #region Obj_Read_Write

        /// <summary>
        /// Binary layout: an int type, an int version, the double flat distance, then the double 3D
        /// distance. CustomLoadFromStream(BinaryReader) must read these in the same order.
        /// </summary>
        public void CustomSaveToStream(BinaryWriter aWriter)
        {
            aWriter.Write(ObjType);
            aWriter.Write(ObjVersion);

            aWriter.Write(GetFlatDistance);
            aWriter.Write(distance3D);
        }

        // Forget the stream version - changed in v6.3 to an xml element
        public void CustomSaveToStream(GDElement gdElement)
        {
            // Element form of the save, carrying the same three values as Save() but filling an
            // existing element.
            gdElement.ObjType = ObjType;
            gdElement.Distance = GetFlatDistance;
            gdElement.Distance3D = distance3D;
        }

        public void CustomLoadFromStream(GDElement gdElement)
        {
            int obj_type = gdElement.ObjType;

            // Restores only what was saved; the height difference is always recalculated later.
            GetFlatDistance = gdElement.Distance;
            distance3D = gdElement.Distance3D;

            // forget old save file version, always calculate this
            heightDifference = UnknownDistance;
        }

        public void CustomLoadFromStream(BinaryReader aReader)
        {
            // Both header ints must be read to move the reader past them to the doubles.
            int obj_type = aReader.ReadInt32(); //Not used
            int obj_version = aReader.ReadInt32();

            GetFlatDistance = aReader.ReadDouble();
            distance3D = aReader.ReadDouble();

            // forget old save file version, always calculate this
            heightDifference = UnknownDistance;
        }

        #endregion

        public bool EqualsFlat(GD aDistance)
        {
            // Exact double equality, so two distances that differ by rounding are not equal.
            return GetFlatDistance == aDistance.GetFlatDistance;
        }

        public bool Equals3D(GD aDistance)
        {
            // Compares the stored fields without triggering the lazy calculation, so a distance
            // that was never read compares as the sentinel.
            return distance3D == aDistance.distance3D;
        }

        public bool GreaterFlatThan(GD aDistance)
        {
            return GetFlatDistance > aDistance.GetFlatDistance;
        }

        // returns true if this is greater than aDistance
        public bool Greater3DThan(GD aDistance)
        {
            // Like Equals3D, this uses the raw field, and a sentinel of -9999.9 is smaller than
            // any calculated distance.
            return distance3D > aDistance.distance3D;
        }


        public string GridType => null;

        public string ToString(int displayFormat)
        {
            return null;
        }

    }
}
