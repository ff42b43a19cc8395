/*
 * Holds a WGS84 position as decimal-degree latitude, longitude and height, and converts it into
 * other grids. Constructors take decimal degrees, degrees-minutes-seconds or an IGPElement, and
 * Save and the binary stream methods persist the same three values. xValue and yValue expose
 * longitude and latitude under the grid-neutral names that conversions and the other grid classes
 * use. ConvertToGeneric picks a conversion from the runtime type of a target point and fills that
 * target in place, either here or through GPConvert, TransformIGN and TransformIrish. The caller
 * supplies the target object and gets it back.
 */
using System;
using System.Linq;
using System.IO;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Represents a grid coordinate in the Wgs84 coordinate system
    /// </summary>
    [Serializable]
    public class GPGrid_WGS84 : IGP, IPersistObject<IGPElement>
    {
        #region Members
        /// <summary>
        /// Reported through objTypeValue and written first by Save and CustomSaveToStream, so it
        /// marks a persisted record as this grid type.
        /// </summary>
        private int objType = 104;

        /// <summary>
        /// Written after objType as the second int of the binary record.
        /// </summary>
        private int ObjVersion = 100;

        private double height;

        private double latitude;

        private double longitude;
        #endregion

        #region Constructors

        /// <summary>
        /// Reads the same three values that Save writes, so a Save and then this constructor
        /// round-trips a point; ObjType and the grid fields of the element are ignored.
        /// </summary>
        public GPGrid_WGS84(IGPElement igpElement)
        {
            this.latitude = igpElement.Latitude;
            this.longitude = igpElement.Longitude;
            this.height = igpElement.Height;
        }

        public GPGrid_WGS84()
        {
            latitude = 0.0;
            longitude = 0.0;
            height = 0.0;
        }

        public GPGrid_WGS84(double latitudeValue, double longitudeValue)
        {
            latitude = latitudeValue;
            longitude = longitudeValue;
            height = 0.0;
        }

        public GPGrid_WGS84(double latitudeValue, double longitudeValue, double heightValue)
        {
            latitude = latitudeValue;
            longitude = longitudeValue;
            height = heightValue;
        }

        /* Convert from Latitude and Longitude Deg,Min,Sec to decimal */

        public GPGrid_WGS84(double latDegree, double latMin, double latSec, double longDegree, double longMin, double longSec)
        {
            // A negative sign on any of the three longitude parts makes the whole longitude
            // negative, and the parts are then used as magnitudes. For example -2, 30, 0 gives -(2
            // + 1800/3600) = -2.5. Height is not set here and keeps the field default of 0.
            double longDir = 1.0;
            if (longDegree < 0.0 || longMin < 0.0 || longSec < 0.0)
            {
                longDir = -1.0;
            }
            longDegree = Math.Abs(longDegree);
            longMin = Math.Abs(longMin);
            longSec = Math.Abs(longSec);

            // The same sign rule applies to latitude: 0, -30, 0 gives -0.5, because the minus on
            // the minutes carries over to the whole value.
            double latDir = 1.0;
            if (latDegree < 0.0 || latMin < 0.0 || latSec < 0.0)
            {
                latDir = -1.0;
            }
            latDegree = Math.Abs(latDegree);
            latMin = Math.Abs(latMin);
            latSec = Math.Abs(latSec);

            latitude = latDir * (Math.Abs(latDegree) + (((latMin * 60.0) + latSec) / 3600.0));
            longitude = longDir * (Math.Abs(longDegree) + (((longMin * 60.0) + longSec) / 3600.0));
        }

        public GPGrid_WGS84(double latDegree, double latMin, double latSec, double longDegree, double longMin, double longSec, double heightValue)
        {
            // Minutes and seconds are always added to the degree value with no sign handling, so
            // -1, 30, 0 gives -1 + 0.5 = -0.5.
            latitude = latDegree + (((latMin * 60.0) + latSec) / 3600.0);
            longitude = longDegree + (((longMin * 60.0) + longSec) / 3600.0);
            height = heightValue;
        }

        public GPGrid_WGS84(double latDegree, double latMin, double latSec, double longDegree, double longMin, double longSec, double heightValue, bool Dummy)
        {
            // The sign comes from the degree value; a degree value of 0 keeps the minutes and
            // seconds, and -0 makes them negative.
            latitude = (double.IsNegative(latDegree) ? -1.0 : 1.0) * (Math.Abs(latDegree) + (((latMin * 60.0) + latSec) / 3600.0));
            // Longitude follows the same rule as latitude. double.IsNegative sees the sign bit, so
            // -0.0 counts as negative.
            longitude = (double.IsNegative(longDegree) ? -1.0 : 1.0) * (Math.Abs(longDegree) + (((longMin * 60.0) + longSec) / 3600.0));
            height = heightValue;
        }
        #endregion

        #region Properties (latitude and longitude)

        /// <summary>
        /// Gets or sets the latitudeValue value.
        /// </summary>
        public double latitudeValue
        {
            get
            {
                return latitude;
            }

            set
            {
                latitude = value;
            }
        }

        /// <summary>
        /// Gets or sets the longitudeValue value.
        /// </summary>
        public double longitudeValue
        {
            get
            {
                return longitude;
            }

            set
            {
                longitude = value;
            }
        }
        #endregion

        #region IGP inherited methods + properties

        /// <summary>
        /// Returns the fixed 104 from objType and has no setter.
        /// </summary>
        public int objTypeValue
        {
            get
            {
                return objType;
            }
        }

        public string GridType
        {
            get
            {
                return "Lat/Long";
            }
        }

        /// <summary>
        /// Returns GPs coordinate as a formatted string
        /// </summary>
        /// <returns>string</returns>
        /// 
        public override string ToString()
        {
            string latLabel, lonLabel, rtnStrValue;
            double ddLat;
            int degLat;
            int minLat;
            double secLat;
            double minFracLat;

            // Char codes 176, 39 and 34 are the degree sign, the apostrophe and the double quote,
            // used as the degree, minute and second marks.
            char idegree = (char)176;
            char imin = (char)39;
            char isec = (char)34;

            ddLat = latitude;

            // The sign becomes a hemisphere letter and the value is made positive, so the degree,
            // minute and second parts below are never negative.
            if (ddLat < 0)
            {
                latLabel = "S";
                ddLat = -ddLat;
            }
            else
            {
                latLabel = "N";
            }

            minFracLat = ddLat;
            // The int cast truncates toward zero. For latitude -51.5 this gives S, 51 degrees, 30
            // minutes and 0 seconds, so the output is S 51°30'0".
            degLat = (int)minFracLat;

            minFracLat = (minFracLat - degLat) * 60;
            minLat = (int)minFracLat;

            secLat = (minFracLat - minLat) * 60;
            // Seconds are rounded to whole numbers, so a value can round up to 60. For 10.99999,
            // the minutes come out as 59 and the seconds as 59.964, which rounds to 60. The two
            // checks below carry this into 60 minutes and then into 11°0'0".
            secLat = Math.Round(secLat, 0);
            if (secLat == 60)//for rounding issue
            {
                minLat++;
                secLat = 0;
            }
            if (minLat == 60)
            {
                degLat++;
                minLat = 0;
            }

            string s = latLabel + ' ' + degLat + idegree + minLat + imin + secLat + isec;


            // Longitude goes through the same steps as latitude and reuses the same variables,
            // with W for negative values and E otherwise.
            ddLat = longitude;

            if (ddLat < 0)
            {
                lonLabel = "W";
                ddLat = -ddLat;
            }
            else
            {
                lonLabel = "E";
            }

            minFracLat = ddLat;
            degLat = (int)minFracLat;

            minFracLat = (minFracLat - degLat) * 60;
            minLat = (int)minFracLat;

            secLat = (minFracLat - minLat) * 60;
            secLat = Math.Round(secLat, 0);
            if (secLat == 60)//for rounding issue
            {
                minLat++;
                secLat = 0;
            }
            if (minLat == 60)
            {
                degLat++;
                minLat = 0;
            }

            string temp = lonLabel + ' ' + degLat + idegree + minLat + imin + secLat + isec;

            // Latitude comes before longitude, separated by one space.
            rtnStrValue = s + ' ' + temp;
            return rtnStrValue;
        }

        public string ToString(int aPrecision, bool aSpaces = true)
        {
            // Every call throws, so callers need the ToString overloads that take no argument or
            // only an int.
            throw new NotSupportedException();
        }

        public string Easting(bool aConvert = true)
        {
            throw new NotSupportedException();
        }

        public string Northing(bool aConvert = true)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns coordinate grid units
        /// </summary>
        /// <returns>string coordinate grid units</returns>
        /// 
        public string ToStringUnit()
        {
            string stringUnit = "Latitude/Longitude (WGS84)";

            return stringUnit;
        }
        /// <summary>
        /// Height is stored and persisted but takes no part in any conversion in this class.
        /// </summary>
        public double heightValue
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        /// <summary>
        /// X maps to longitude and Y maps to latitude, the east-west and north-south axes.
        /// </summary>
        public double xValue
        {
            get
            {
                return longitude;
            }
            set
            {
                longitude = value;
            }
        }

        public double yValue
        {
            get
            {
                return latitude;
            }
            set
            {
                latitude = value;
            }
        }

        public enGridType iGridType
        {
            get
            {
                return enGridType.WGS84;
            }
        }

        #endregion

        #region Serializing
        public IGPElement Save()
        {
            // Only ObjType, latitude, longitude and height are filled; the other IGPElement
            // properties keep their defaults.
            return new IGPElement() { ObjType = objTypeValue, Latitude = latitude, Longitude = longitude, Height = height };
        }

        /// <summary>
        /// The binary layout is int objType, int version, then latitude, longitude and height as
        /// doubles. CustomLoadFromStream must read in this exact order.
        /// </summary>
        public void CustomSaveToStream(BinaryWriter aWriter)
        {
            aWriter.Write((int)objType);
            aWriter.Write((int)ObjVersion);

            aWriter.Write((double)latitude);
            aWriter.Write((double)longitude);
            aWriter.Write((double)height);
        }

        public void CustomLoadFromStream(BinaryReader aReader)
        {
            // The type and version are read only to move the reader past them to the three
            // doubles.
            int tempObjType = aReader.ReadInt32();
            int tempVersion = aReader.ReadInt32();
            double tempLatitude = aReader.ReadDouble();
            latitude = tempLatitude;
            double tempLongitude = aReader.ReadDouble();
            longitude = tempLongitude;
            double tempHeight = aReader.ReadDouble();
            height = tempHeight;
        }
        #endregion

        public IGP Clone()
        {
            // Every field is a value type, so the shallow copy is fully independent of this point.
            var clone = (GPGrid_WGS84)this.MemberwiseClone();
            return clone;
        }

        /// <summary>
        /// x is compared with latitude and y with longitude, the order in which Equals(IGP) passes
        /// them. Each value must match exactly, with no tolerance, so values that differ by
        /// rounding are unequal.
        /// </summary>
        public bool Equals(double x, double y, double height)
        {
            if (this.latitude != x)
                return false;
            if (this.longitude != y)
                return false;
            if (this.height != height)
                return false;
            return true;
        }

        public bool Equals(IGP gp)
        {
            // The check is made by the other point's Equals, so the result depends on how that
            // type compares the latitude, longitude and height it is given.
            return gp.Equals(latitude, longitude, height);
        }

        /// <summary>
        /// Returns grid datum type
        /// </summary>
        /// <returns>GPDatum gridDatum</returns>
        /// 
        public GPDatum Datum()
        {
            return GPDatum.WGS84;
        }

        /// <summary>
        /// Returns coordinates as a formatted String.
        /// displayFormat:  0 = Raw, 1 = brief (Lat/Lon) and 2 = long (LatLongtitude/LongLongtitude)
        /// </summary>
        /// <returns>string</returns>
        /// 
        public string ToString(int displayFormat)
        {
            string latLabel, lonLabel, rtnStrValue;

            // Numbers use the default double formatting of the current culture. Format 1 gives
            // "Lat: ... Lon: ...", format 2 the long labels, and any other value, 0 included, only
            // the two numbers with two spaces between them.
            switch (displayFormat)
            {
                case 1:
                    latLabel = "Lat: ";
                    lonLabel = "Lon: ";
                    rtnStrValue = latLabel + latitude.ToString() + "  " + lonLabel + longitude.ToString();
                    break;
                case 2:
                    latLabel = "Latitude: ";
                    lonLabel = "Longitude: ";
                    rtnStrValue = latLabel + latitude.ToString() + "  " + lonLabel + longitude.ToString();
                    break;
                default:
                    rtnStrValue = latitude.ToString() + "  " + longitude.ToString();
                    break;
            }
            return rtnStrValue;
        }

        #region Conversion
        /// <summary>
        /// Convert this Wgs84 point to a generic coordinate system.
        /// Targets NatGridUK as a default output
        /// </summary>
        /// <returns>Ref to converted IGPCoordinate point</returns>
        /// 
        public IGP ConvertToGeneric()
        {
            return ConvertToGeneric(GPDatum.NatGridUK);
        }

        /// <summary>
        /// Convert this Wgs84 point to a generic coordinate system
        /// </summary>
        /// <param name="aDatum">Target output datum</param>
        /// <returns>Ref to converted IGPCoordinate point</returns>
        public IGP ConvertToGeneric(GPDatum aDatum)
        {
            // GP builds a target point for the datum, and the type of that point decides which
            // conversion branch below runs.
            GP targetPoint = new GP(aDatum);
            IGP iGPOutput = targetPoint.coordinatePoint;
            return ConvertToGeneric(ref iGPOutput);
        }

        /// <summary>
        /// Convert this Wgs84 point to another coordinate system 
        /// </summary>
        /// <param name="targetPoint">Target point: Any GP coordinate will suffice - its type determines the conversion destination</param>
        /// <returns>Ref to converted IGPCoordinate point</returns>
        /// 
        public IGP ConvertToGeneric(ref IGP targetPoint)
        {
            // Type tests run in this order and the first match wins. A target whose type matches
            // no test is returned unchanged.
            if (targetPoint is GPGrid_NatGridUK)
            {
                GPGrid_NatGridUK target = (GPGrid_NatGridUK)targetPoint;
                GPConvert.ConvertToSpecific(this, ref target);
                return target;
            }

            if (targetPoint is GPGrid_OSGB)
            {
                GPGrid_OSGB target = (GPGrid_OSGB)targetPoint;
                GPConvert.ConvertToSpecific(this, ref target);
                return target;
            }

            if (targetPoint is GPGrid_OSGBLatLon)
            {
                GPGrid_OSGBLatLon target = (GPGrid_OSGBLatLon)targetPoint;
                GPConvert.ConvertToSpecific(this, ref target);
                return target;
            }

            if (targetPoint is GPGrid_OSINatGrid)
            {
                GPGrid_OSINatGrid target = (GPGrid_OSINatGrid)targetPoint;
                return ConvertToSpecific(target);
            }

            if (targetPoint is GPGrid_OSI)
            {
                GPGrid_OSI target = (GPGrid_OSI)targetPoint;
                return ConvertToSpecific(target);
            }

            if (targetPoint is GPGrid_OSILatLon)
            {
                GPGrid_OSILatLon target = (GPGrid_OSILatLon)targetPoint;
                GPConvert.ConvertToSpecific(this, ref target);
                return target;
            }

            if (targetPoint is GPGrid_Lambert93)
            {
                return ConvertToSpecific((GPGrid_Lambert93)targetPoint);
            }

            if (targetPoint is GPGrid_UTM)
            {
                return ConvertToSpecific((GPGrid_UTM)targetPoint);
            }

            // Only the two coordinates are copied to a WGS84 target, so its height stays as it
            // was.
            if (targetPoint is GPGrid_WGS84)
            {
                targetPoint.xValue = xValue;
                targetPoint.yValue = yValue;
            }
            return targetPoint;
        }

        /// <summary>
        /// Converts Lat, Long Wgs84 to Cartesian UTM
        /// </summary>
        /// <param name="targetCoordinate"></param>
        /// <returns></returns>
        private IGP ConvertToSpecific(GPGrid_UTM targetCoordinate)
        {
            double easting, northing;
            int zone;
            bool isNorth;

            // Zone and hemisphere are computed from this position and overwrite any values already
            // on the target.
            TransformIGN.Wsg84ToUtm(out easting, out northing, out zone, out isNorth, this.latitudeValue, this.longitudeValue);
            targetCoordinate.xValue = easting;
            targetCoordinate.yValue = northing;
            targetCoordinate.Zone = zone;
            targetCoordinate.IsNorth = isNorth;
            return targetCoordinate;
        }

        /// <summary>
        /// Converts Lat, Long Wgs84 to Cartesian Lambert93
        /// </summary>
        /// <param name="targetCoordinate"></param>
        /// <returns></returns>
        private IGP ConvertToSpecific(GPGrid_Lambert93 targetCoordinate)
        {
            double easting, northing;

            TransformIGN.Wsg84ToLambert(out easting, out northing, this.latitudeValue, this.longitudeValue);
            targetCoordinate.xValue = easting;
            targetCoordinate.yValue = northing;
            return targetCoordinate;
        }

        /// <summary>
        /// Convert from Lat, Long Wgs84 to OSI Grid Point Coordinate type
        /// </summary>
        /// <param name="targetCoordinate"></param>
        /// <returns>IGP (OSI)</returns>
        private IGP ConvertToSpecific(GPGrid_OSI targetCoordinate)
        {
            // The Irish national grid is used as an intermediate step: this point goes there
            // first, and that result is then converted into the requested target.
            GPGrid_OSINatGrid targetCoordinateA = new GPGrid_OSINatGrid();
            ConvertToSpecific(targetCoordinateA);
            IGP iGPOutput = targetCoordinate;
            // The return value is not kept. The method returns the ref variable, which holds
            // whatever the intermediate conversion left in it.
            targetCoordinateA.ConvertToGeneric(ref iGPOutput);
            return iGPOutput;
        }

        private IGP ConvertToSpecific(GPGrid_OSINatGrid targetCoordinate)
        {
            double easting, northing;
            TransformIrish.Wsg84ToIrishGrid(out easting, out northing, this.latitudeValue, this.longitudeValue);
            targetCoordinate.xValue = easting;
            targetCoordinate.yValue = northing;
            return targetCoordinate;
        }
        #endregion
    }
}
