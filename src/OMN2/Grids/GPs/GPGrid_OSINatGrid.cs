/*
 * Holds an Irish national grid point as easting x, northing y and height, built from numbers, from
 * a stored IGPElement or from a digit string whose values are multiplied by 100. ToString
 * truncates and pads the numbers and cuts them to the precision in StaticSettings.
 * ConvertToGeneric passes grid reference and Irish lat/long targets to GPConvert. It converts to
 * WGS84 itself through TransformIrish, writing into the target it was given. CheckCoordinateInput
 * checks user digits against the grid's numeric range, and persistence writes and reads x, y and
 * height in a fixed order.
 */
using System;
using System.IO;
using System.Globalization;

namespace OMN2.Grids.GPs
{
    [Serializable]
    public class GPGrid_OSINatGrid : IPersistObject<IGPElement>, IGP
    {
        private double height = 0;

        private double x = 0;
        private double y = 0;

        /// <summary>
        /// Written as the second int32 of each stream record, right after objTypeValue.
        /// </summary>
        private int ObjVersion = 100;

        // Implement Interface method
        public int objTypeValue { get; } = 107;

        public string GridType { get; }= "OSI National Grid";

        // Constructors
        public GPGrid_OSINatGrid()
        {
            x = 0;
            y = 0;
            height = 0;
        }

        public GPGrid_OSINatGrid(IGPElement igpElement)
        {
            int aObjType = igpElement.ObjType;
            x = igpElement.x;
            y = igpElement.y;
            height = igpElement.Height;
        }

        /// <summary>
        /// With a space, the first two space-separated parts are the easting and northing. Without
        /// one, the first floor(n/2) characters are the easting and the rest the northing. Any
        /// failed parse sets both to 0, including an empty string or a trailing space. Both are
        /// then multiplied by 100, so "123 456" gives 12300, 45600 and "1234567" gives 12300,
        /// 456700.
        /// </summary>
        public GPGrid_OSINatGrid(string aCords)
        {
            char[] splitSeparator = new char[] { ' ' };

            if (aCords.IndexOf(' ') != -1)
            {
                string[] points = aCords.Split(splitSeparator);
                if (!DoubleTryParse(points[0], out x))
                {
                    x = 0;
                    y = 0;
                }
                else if (!DoubleTryParse(points[1], out y))
                {
                    y = 0;
                    x = 0;
                }
            }
            else if (!DoubleTryParse(aCords.Substring(0, Convert.ToInt32(Math.Floor(aCords.Length / 2.0), System.Globalization.CultureInfo.InvariantCulture)),
                out x))
            {
                x = 0;
                y = 0;
            }
            else if (!DoubleTryParse(aCords.Substring(Convert.ToInt32(Math.Floor(aCords.Length / 2.0)),
                Convert.ToInt32(Math.Ceiling(aCords.Length / 2.0), System.Globalization.CultureInfo.InvariantCulture)), out y))
            {
                y = 0;
                x = 0;
            }

            // The scaling runs on every path, so a failed parse still ends at 0, 0.
            x = x * 100.0;
            y = y * 100.0;
        }

        public GPGrid_OSINatGrid(double xValue, double yValue)
        {
            x = xValue;
            y = yValue;
            height = 0;
        }

        public GPGrid_OSINatGrid(double xValue, double yValue, double heightValue)
        {
            x = xValue;
            y = yValue;
            height = heightValue;
        }

        public string ToString(int aPrecision, bool aSpaces = true)
        {
            throw new NotImplementedException();
        }
        public string Easting(bool aConvert = true)
        {
            throw new NotImplementedException();
        }
        public string Northing(bool aConvert = true)
        {
            throw new NotImplementedException();
        }

        public string ToStringUnit()
        {
            var aOutStr = "National Grid";
            return aOutStr;
        }

        public double xValue
        {
            get { return x; }
            set { x = value; }
        }

        public double yValue
        {
            get { return y; }
            set { y = value; }
        }

        public double heightValue
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// Parses with en-US rules, so a dot is the decimal separator and commas are accepted as
        /// thousands separators. Any exception gives false, with the value left at 0.
        /// </summary>
        private bool DoubleTryParse(string doublestring, out double doublevalue)
        {
            IFormatProvider aProvider = new System.Globalization.CultureInfo("en-US", true);
            doublevalue = 0;
            try
            {
                // easting + northing
                doublevalue = double.Parse(doublestring, aProvider);

                return true;
            }
            catch //if the parse failed
            {
                return false;
            }
        }

        /// <summary>
        /// Each part must be digit-only, with an empty part treated as 0. Times
        /// precisionMultiplier, the easting must lie within 0..700000 and the northing within
        /// 0..1300000. For example, 1234 and 5678 with multiplier 100 give 123400 and 567800 and
        /// pass. A digit run too long for a long makes long.Parse throw.
        /// </summary>
        public static Boolean CheckCoordinateInput(string iEast, string iNorth, long precisionMultiplier)
        {
            foreach (char c in iEast)
            {
                if (!Char.IsDigit(c))
                {
                    return false;
                }
            }
            foreach (char c in iNorth)
            {
                if (!Char.IsDigit(c))
                {
                    return false;
                }
            }
            if (iEast == "") iEast = "0";
            if (iNorth == "") iNorth = "0";
            long easting = long.Parse(iEast) * precisionMultiplier;
            if (easting < 0 || easting > 700000) return false;
            long northing = long.Parse(iNorth) * precisionMultiplier;
            if (northing < 0 || northing > 1300000) return false;

            return true;
        }

        // Implement the Interface method
        public enGridType iGridType
        {
            get
            {
                return enGridType.OSINatGrid;
            }
        }

        /// <summary>
        /// Truncates toward zero, left-pads each value to six digits and keeps precision / 2
        /// leading digits. For example, x 12345.9 and y 234567 at precision 6 give 012 234, or
        /// 012234 without spaces. A precision that asks for more digits than a string holds, or a
        /// negative one, is caught and yields Error!.
        /// </summary>
        public override string ToString()
        {
            double aEast;
            double aNorth;

            string tempEasting, tempNorthing;

            int aPrecision = OMN3.Util.StaticSettings.IngPrecision;
            bool aSpaces = OMN3.Util.StaticSettings.IngUseSpaces;
            string aEastNorth;

            aEast = x;
            aNorth = y;

            tempEasting = System.Math.Truncate(aEast).ToString();
            tempNorthing = System.Math.Truncate(aNorth).ToString();

            while (tempEasting.Length < 6)
            {
                tempEasting = "0" + tempEasting;
            }

            while (tempNorthing.Length < 6)
            {
                tempNorthing = "0" + tempNorthing;
            }

            try
            {
                // The Irish grid precision keeps precision / 2 leading digits of each (10 gives
                // 5); a northing longer than six digits keeps the extra digits.
                if (aSpaces)
                    aEastNorth = tempEasting.Substring(0, aPrecision / 2) + " " + tempNorthing.Substring(0, (aPrecision / 2) + tempNorthing.Length - 6);
                else
                    aEastNorth = tempEasting.Substring(0, aPrecision / 2) + tempNorthing.Substring(0, (aPrecision / 2) + tempNorthing.Length - 6);
            }
            catch
            {
                aEastNorth = "Error!";
            }
            return aEastNorth;
        }

        /// <summary>
        /// Fills ObjType, x, y and Height, the fields the IGPElement constructor reads back.
        /// </summary>
        public IGPElement Save()
        {
            IGPElement elem = new IGPElement();
            elem.ObjType = objTypeValue;
            elem.x = x;
            elem.y = y;
            elem.Height = height;

            return elem;
        }

        /// <summary>
        /// The layout is int32 type, int32 version, then x, y and height as doubles;
        /// CustomLoadFromStream must follow this order.
        /// </summary>
        public void CustomSaveToStream(BinaryWriter aWriter)
        {
            aWriter.Write(objTypeValue);
            aWriter.Write(ObjVersion);
            aWriter.Write(x);
            aWriter.Write(y);
            aWriter.Write(height);
        }

        public void CustomLoadFromStream(BinaryReader aReader)
        {
            // The header ints are consumed so the three doubles line up with the writer's order.
            int aObjectType = aReader.ReadInt32();

            int aVersion = aReader.ReadInt32();

            double xvalue = aReader.ReadDouble();
            x = xvalue;

            double yvalue = aReader.ReadDouble();
            y = yvalue;

            double heightvalue = aReader.ReadDouble();
            height = heightvalue;
        }

        public IGP Clone()
        {
            // All fields are doubles or ints, so the member-wise copy shares no state with the
            // original.
            var clone = (GPGrid_OSINatGrid)this.MemberwiseClone();
            return clone;
        }

        /// <summary>
        /// Compares x, y and height exactly, with no tolerance.
        /// </summary>
        public Boolean Equals(double x, double y, double height)
        {
            if (this.x != x) return false;
            if (this.y != y) return false;
            if (this.height != height)
            {
                return false;
            }

            return true;
        }

        public Boolean Equals(IGP gp)
        {
            return gp.Equals(x, y, height);
        }

        public GPDatum Datum()
        {
            return GPDatum.NatGridIreland;
        }

        public IGP ConvertToGeneric(ref IGP targetPoint)
        {
            if (targetPoint is GPGrid_OSI)
            {
                GPGrid_OSI aTargetPoint = (GPGrid_OSI)targetPoint;
                GPConvert.ConvertToSpecific(this, ref aTargetPoint);  // Convert to the actual type
                return aTargetPoint;
            }
            else if (targetPoint is GPGrid_OSILatLon)
            {
                GPGrid_OSILatLon aTargetPoint = (GPGrid_OSILatLon)targetPoint;
                GPConvert.ConvertToSpecific(this, ref aTargetPoint);  // Convert to the actual type
                return aTargetPoint;
            }
            else if (targetPoint is GPGrid_WGS84)
            {
                GPGrid_WGS84 aTargetPoint = (GPGrid_WGS84)targetPoint;
                return ConvertToSpecific(aTargetPoint);
            }

            // Any other target type is returned unchanged and unconverted.
            return targetPoint;
        }

        /// <summary>
        /// Projects x and y through TransformIrish and stores the resulting latitude and longitude
        /// in the passed WGS84 instance itself; the OSI grid reference conversion depends on this.
        /// Only latitude and longitude are written.
        /// </summary>
        private IGP ConvertToSpecific(GPGrid_WGS84 targetCoordinate)
        {
            double latitude;
            double longitude;

            TransformIrish.IrishGridToWsg84(out latitude, out longitude, xValue, yValue);

            targetCoordinate.latitudeValue = latitude;
            targetCoordinate.longitudeValue = longitude;

            return targetCoordinate;
        }
    }
}
