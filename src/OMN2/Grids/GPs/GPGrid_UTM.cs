using System;
using System.Globalization;
using System.Text.RegularExpressions;
using OMN3.Util;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// An grid coordinate in the OS GPS UTM Wgs84 coordinate system
    /// </summary>
    [Serializable]
    public class GPGrid_UTM : GPBaseProjection
    {
        IFormatProvider _format = new CultureInfo("en-US", true);

        #region Constructors
        public GPGrid_UTM()
        {
        }

        public GPGrid_UTM(IGPElement igpElement)
            : base(igpElement)
        { }

        #endregion

        #region Properties (Zone and IsNorth)
        /// <summary>
        /// Returns UTM zone
        /// </summary>
        /// 
        public int Zone { get; set; }

        /// <summary>
        /// Returns is north (or south) flag
        /// </summary>
        /// 
        public bool IsNorth { get; set; }
        #endregion

        #region IGP inherited methods + properties
        public override string GridType
        {
            get
            {
                return "UTM";
            }
        }

        public override enGridType iGridType
        {
            get
            {
                return enGridType.UTM;
            }
        }

        public override int ObjType
        {
            get
            {
                return 109;
            }
        }
        #endregion

        #region StaticMethods
        /// <summary>
        /// Create a GPGrid_UTM coordinate object
        /// </summary>
        /// <param name="zone">UTM zone</param>
        /// <param name="latitudeBand">Possible latitude band letter, north or south (>= N indicates north)</param>
        /// <param name="x">Easting</param>
        /// <param name="y">Northing</param>
        /// <returns>GPGrid_UTM object</returns>
        /// 
        public static GPGrid_UTM Create(int zone, char latitudeBand, double x, double y)
        {
            // Any band letter from 'N' onward counts as north. Lowercase letters are compared
            // as their uppercase form.
            return new GPGrid_UTM() { xValue = x, yValue = y, heightValue = 0.0, Zone = zone, IsNorth = (char.ToUpperInvariant(latitudeBand) >= 'N') };
        }

        public static GPGrid_UTM Create(int zone, char latitudeBand, double x, double y, double height)
        {
            return new GPGrid_UTM() { xValue = x, yValue = y, heightValue = height, Zone = zone, IsNorth = (char.ToUpperInvariant(latitudeBand) >= 'N') };
        }
        #endregion

        #region Virtual methods

        /// <summary>
        /// Returns grid datum type
        /// </summary>
        /// <returns>GPDatum gridDatum</returns>
        public override GPDatum Datum()
        {
            return GPDatum.UTM;
        }

        /// <summary>
        /// Returns coordinate grid units
        /// </summary>
        /// <returns>string coordinate grid units</returns>
        public override string ToStringUnit()
        {
            string stringUnit = "M M (UTM)";

            return stringUnit;
        }

        public static bool CheckCoordinateInput(string easting, string northing, string zoneS)
        {
            try
            {
                // Only the caller's strings are checked. No value is stored by this method.
                if (easting == null || northing == null || zoneS == null)
                    return false;

                string s2 = Regex.Replace(easting, @"\s+", "");
                string s3 = Regex.Replace(northing, @"\s+", "");

                // After whitespace is removed, easting and northing must have the same number of
                // characters, so "500000" with "5700000" is rejected.
                if (s2.Length != s3.Length)
                    return false;

                // Parsing uses the current culture, so the accepted decimal separator depends on
                // the device locale.
                Double.Parse(s2);
                Double.Parse(s3);
                int z = Int32.Parse(zoneS);

                // Zone 0 passes this check, although real UTM zones run from 1 to 60.
                if (z < 0 || z > 60)
                    return false;
            }
            catch { return false; }            

            return true;
        }
        /// <summary>
        /// Returns coordinates as a formatted String.
        /// </summary>
        /// <returns>string</returns>
        /// 
        public override string ToString()
        {
            double easting = (double)xValue;
            double northing = (double)yValue;

            NumberFormatInfo provider = new NumberFormatInfo
            {
                NumberDecimalSeparator = ".",
                NumberGroupSeparator = "."
            };

            string sUTM;
            // With precision 8, prec is 10 and each part keeps prec / 2 = 5 leading digits.
            int prec = StaticSettings.UtmPrecision + 2;
            // Truncation drops the fraction, and padding to 7 digits makes 500000 become
            // "0500000".
            string sEast = Math.Truncate(easting).ToString();
            string sNorth = Math.Truncate(northing).ToString();

            while (sEast.Length < 7)
                sEast = "0" + sEast;

            while (sNorth.Length < 7)
                sNorth = "0" + sNorth;

            string strNorth = "S";
            if (IsNorth)
            {
                strNorth = "N";
            }

            try
            {
                // For a northing longer than 7 digits, the extra digits are added to the kept
                // length. If prec / 2 is more than the string length, Substring throws and
                // "Error!" is shown instead.
                sUTM = Zone.ToString() + " " + strNorth + " " + sEast.Substring(0, prec/2) + " " + sNorth.Substring(0, prec/2 + sNorth.Length - 7);
            }
            catch 
            {
                sUTM = "Error!";
            }

            return sUTM;
        }
        #endregion

        #region Conversion
        /// <summary>
        /// Convert this UTM point to another coordinate system
        /// </summary>
        /// <param name="sourcePoint">Target point: Any GP coordinate will suffice - its type determines the conversion destination</param>
        /// <returns>Ref to converted point</returns>
        /// 
        public override IGP ConvertToGeneric(ref IGP sourcePoint)
        {
            if (sourcePoint is GPGrid_WGS84)
                return ConvertToSpecific((GPGrid_WGS84)sourcePoint);

            // A target of any other grid type is reached through WGS84. The target's existing
            // values are not used as input.
            if (!(sourcePoint is GPGrid_UTM))
            {
                GPGrid_WGS84 targetPoint = new GPGrid_WGS84();

                double lat, lon;
                TransformIGN.UtmToWsg84(out lat, out lon, xValue, yValue, Zone, IsNorth);
                targetPoint.latitudeValue = lat;
                targetPoint.longitudeValue = lon;

                try
                {
                    sourcePoint = targetPoint.ConvertToGeneric(ref sourcePoint);
                }
                catch (Exception)
                {
                    // A conversion failure is reported as null rather than an exception.
                    return null;
                }

            }
            else
                sourcePoint = Clone();
            return sourcePoint;
        }

        /// <summary>
        /// Convert UTM to Wgs84
        /// </summary>
        /// <param name="targetCoordinate"></param>
        /// <returns>IGP target (Wgs84)</returns>
        private IGP ConvertToSpecific(GPGrid_WGS84 targetCoordinate)
        {
            double lat, lon;
            TransformIGN.UtmToWsg84(out lat, out lon, xValue, yValue, Zone, IsNorth);
            targetCoordinate.latitudeValue = lat;
            targetCoordinate.longitudeValue = lon;
            return targetCoordinate;
        }
        #endregion
    }
}
