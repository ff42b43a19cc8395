/*
 * Holds an Irish grid point as a square name, easting, northing and height, plus a reference
 * string of letters and digits. That string is built from the other fields or supplied directly by
 * the caller. BuildCoordinateString derives the string from the square name and the rounded
 * numbers. The string constructors store the caller's text and normalise it with
 * AdjustCoordinateString, leaving x and y at 0. ToString reformats the string using the precision
 * and spacing settings in StaticSettings, and three static CheckCoordinateInput overloads validate
 * user input of different shapes. Conversion goes directly to Irish national grid and Irish
 * lat/long, and to WGS84 by way of a national grid point.
 */
using System;
using System.IO;

namespace OMN2.Grids.GPs
{
    [Serializable]
    public class GPGrid_OSI : IPersistObject<IGPElement>, IGP
    {
        private double height = 0;
        private string squareName = "";
        /// <summary>
        /// Reference text: leading square letters followed by equal-length easting and northing
        /// digit runs. ToString and AdjustCoordinateString split the text on that basis.
        /// </summary>
        private string stringCoordinate = "";
        private double x = 0; // easting
        private double y = 0; // northing

        private int ObjVersion = 100;

        // Implement Interface method
        public int objTypeValue { get; } = 105;

        public string GridType { get; }= "OSI Grid";

        // Constructors
        public GPGrid_OSI()
        {
            squareName = "";
            x = 0;
            y = 0;
            height = 0;
            stringCoordinate = "";
        }
        
        public GPGrid_OSI(IGPElement igpElement)
        {
            int aObjType = igpElement.ObjType;
            squareName = igpElement.SquareName;
            x = igpElement.x;
            y = igpElement.y;
            height = igpElement.Height;
            stringCoordinate = igpElement.StringCoordinate;
        }

        /// <summary>
        /// Height is set to 0 and the reference string is rebuilt from the arguments, so the string
        /// matches the square name and the rounded numbers at construction.
        /// </summary>
        public GPGrid_OSI(string squareNameValue, double xValue, double yValue)
        {
            squareName = squareNameValue;
            x = xValue;
            y = yValue;
            height = 0;
            BuildCoordinateString();
        }

        public GPGrid_OSI(string squareNameValue, double xValue, double yValue, double heightValue)
        {
            squareName = squareNameValue;
            x = xValue;
            y = yValue;
            height = heightValue;
            BuildCoordinateString();
        }

        /// <summary>
        /// x and y stay 0 here; only the reference string is stored and normalised. The text must
        /// have at least two characters, or the Substring call in AdjustCoordinateString throws.
        /// </summary>
        public GPGrid_OSI(string stringCoordinateValue)
        {
            squareName = "";
            x = 0;
            y = 0;
            height = 0;
            stringCoordinate = stringCoordinateValue;
            AdjustCoordinateString();
        }

        public GPGrid_OSI(string stringCoordinateValue, double heightValue)
        {
            squareName = "";
            x = 0;
            y = 0;
            height = heightValue;
            stringCoordinate = stringCoordinateValue;
            AdjustCoordinateString();
        }

        public string squareNameValue
        {
            get { return squareName; }
            set { squareName = value; }
        }

        public string stringCoordinateValue
        {
            get { return stringCoordinate; }
            set { stringCoordinate = value; }
        }

        /// <summary>
        /// Returns an empty string for a null or empty reference. Otherwise the first character is
        /// kept as the square and the rest is halved into easting and northing, so N1234567890 at
        /// precision 10 with spaces gives N 1234 6789. A precision of 0 or less, or one that needs
        /// more digits than a half holds, makes Substring throw.
        /// </summary>
        public override string ToString()
        {
            int aPrecision = OMN3.Util.StaticSettings.IngPrecision;
            bool aSpaces = OMN3.Util.StaticSettings.IngUseSpaces;
            string aEasting, aNorthing, aStringOut;
            string aStr;

            if (string.IsNullOrEmpty(stringCoordinate))
                return string.Empty;
            aStr = stringCoordinate.Substring(0, 1);
            aEasting = stringCoordinate.Substring(1, stringCoordinate.Length - 1);
            aNorthing = aEasting.Substring(aEasting.Length / 2, aEasting.Length / 2);

            aEasting = aEasting.Substring(0, aEasting.Length / 2);
            // The Irish grid precision gives (precision - 2) / 2 digits of each: 10 gives 4.
            aEasting = aEasting.Substring(0, (aPrecision - 2) / 2);

            aNorthing = aNorthing.Substring(0, (aPrecision - 2) / 2);

            if (aSpaces)
                aStringOut = aStr + " " + aEasting + " " + aNorthing;
            else
                aStringOut = aStr + aEasting + aNorthing;

            return aStringOut;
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
        /// Rounds x and y to whole numbers, with halves going to even, and left-pads each to five
        /// digits. For example, square N with 1234.6 and 567 gives N0123500567. A value above 99999
        /// keeps all its digits.
        /// </summary>
        public void BuildCoordinateString()
        {
            int aEasting = (int)Math.Round(xValue);
            int aNorthings = (int)Math.Round(yValue);

            string aEastingResult = aEasting.ToString();
            string aNorthingResult = aNorthings.ToString();

            while (aEastingResult.Length < 5)
            {
                aEastingResult = "0" + aEastingResult;
            }

            while (aNorthingResult.Length < 5)
            {
                aNorthingResult = "0" + aNorthingResult;
            }
            stringCoordinate = squareNameValue + aEastingResult + aNorthingResult;
        }

        /// <summary>
        /// Takes the first two characters as letters and splits the rest into halves, right-padding
        /// each with zeros to five digits. For example, NS1234 gives easting 12 and northing 34,
        /// stored as NS1200034000. Halves that already have five or more digits are kept as they
        /// are.
        /// </summary>
        public void AdjustCoordinateString()
        {
            string aLetters = stringCoordinate.Substring(0, 2);
            string aEasting, aNorthing, aCoords;
            aCoords = stringCoordinate.Substring(2, stringCoordinate.Length - 2);
            var aLength = (aCoords.Length % 2);
            aEasting = aCoords.Substring(0, aCoords.Length / 2);
            aNorthing = aCoords.Substring(aCoords.Length / 2, aCoords.Length / 2);

            for (; aEasting.Length < 5; aEasting += "0") { }
            for (; aNorthing.Length < 5; aNorthing += "0") { }

            stringCoordinate = aLetters + aEasting + aNorthing;
        }

        /// <summary>
        /// Accepts exactly two letters and a digit-only easting and northing, treating an empty
        /// part as 0. Each part times precisionMultiplier must fall in 0..99999, so 123 and 456
        /// with multiplier 100 give 12300 and 45600 and pass. A digit run too long for a long makes
        /// long.Parse throw instead of returning false.
        /// </summary>
        public static Boolean CheckCoordinateInput(string iLetters, string iEast, string iNorth, long precisionMultiplier)
        {
            if (iLetters.Length != 2) return false;
            foreach (char c in iLetters)
            {
                if (!Char.IsLetter(c))
                {
                    return false;
                }
            }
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
            if (easting < 0 || easting > 99999) return false;
            long northing = long.Parse(iNorth) * precisionMultiplier;
            if (northing < 0 || northing > 99999) return false;

            return true;
        }

        /// <summary>
        /// Both strings must be non-empty and parse as doubles in the current culture; no range is
        /// checked.
        /// </summary>
        public static Boolean CheckCoordinateInput(string easting, string northing)
        {
            if (String.IsNullOrEmpty(northing) || String.IsNullOrEmpty(easting)) return false;
            try
            {
                // easting + northing
                double.Parse(northing);
                double.Parse(easting);

                return true;
            }
            catch //if the parse failed
            {
                return false;
            }
        }

        public static Boolean CheckCoordinateInput(string advanced)
        {
            try
            {
                // get 'letters'
                char letterSquareChar = advanced[0];
                if (!Char.IsLetter(letterSquareChar) || Char.ToUpper(letterSquareChar) == 'I')
                {
                    return false;
                }

                // get coords in easting/northing
                string coordinateString = advanced.Substring(1, advanced.Length - 1).Trim();
                string[] coordinates;

                coordinates = coordinateString.Split(' ');
                if (coordinates.Length < 2)
                {
                    return false;
                }

                // easting + northing
                double.Parse(coordinates[0]);
                double.Parse(coordinates[1]);

                return true;
            }
            catch //if the parse failed
            {
                return false;
            }

        }

        // Implement the Interface method
        public enGridType iGridType
        {
            get
            {
                return enGridType.OSI;
            }
        }

        /// <summary>
        /// Copies all five fields, including the reference string, into the element that the
        /// IGPElement constructor reads back.
        /// </summary>
        public IGPElement Save()
        {
            IGPElement elem = new IGPElement();
            elem.ObjType = objTypeValue;
            elem.SquareName = squareName;
            elem.x = x;
            elem.y = y;
            elem.Height = height;
            elem.StringCoordinate = stringCoordinate;

            return elem;
        }

        /// <summary>
        /// The layout is int32 type, int32 version, the square name as a length-prefixed string, x,
        /// y and height as doubles, then the reference string. CustomLoadFromStream reads in this
        /// same order.
        /// </summary>
        public void CustomSaveToStream(BinaryWriter aWriter)
        {
            aWriter.Write(objTypeValue);
            aWriter.Write(ObjVersion);
            aWriter.Write(squareName);
            aWriter.Write(x);
            aWriter.Write(y);
            aWriter.Write(height);
            aWriter.Write(stringCoordinate);
        }

        public void CustomLoadFromStream(BinaryReader aReader)
        {
            // The header ints are consumed so the remaining reads match the writer's field order.
            int aObjectType = aReader.ReadInt32();

            int aVersion = aReader.ReadInt32();

            string square = aReader.ReadString();
            squareName = square;

            double xValue = aReader.ReadDouble();
            x = xValue;

            double yValue = aReader.ReadDouble();
            y = yValue;

            double heightvalue = aReader.ReadDouble();
            height = heightvalue;

            string aString = aReader.ReadString();
            stringCoordinate = aString;
        }

        public IGP Clone()
        {
            // The fields are doubles, ints and immutable strings, so the shallow copy shares no
            // mutable state.
            var clone = (GPGrid_OSI)this.MemberwiseClone();
            return clone;
        }

        /// <summary>
        /// Compares x, y and height exactly; the square name and the reference string take no part.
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
            return GPDatum.OSI;
        }
        
        public IGP ConvertToGeneric(ref IGP targetPoint)
        {
            if (targetPoint is GPGrid_OSINatGrid)
            {
                GPGrid_OSINatGrid aTargetPoint = (GPGrid_OSINatGrid)targetPoint;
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
        /// The conversion goes through the Irish national grid. This point is converted into a new
        /// national grid point, which then converts into the WGS84 target. The national grid
        /// conversion writes latitude and longitude into the very instance it is given, so aTarget,
        /// which refers to targetCoordinate, holds the result.
        /// </summary>
        private IGP ConvertToSpecific(GPGrid_WGS84 targetCoordinate)
        {
            IGP intermediateCoordinate = new GPGrid_OSINatGrid();

            // converts to the NatGrid point first
            intermediateCoordinate = ConvertToGeneric(ref intermediateCoordinate);

            // next converts to the target point (double conversion)
            IGP aTarget = targetCoordinate;
            intermediateCoordinate.ConvertToGeneric(ref aTarget);

            return aTarget;
        }
    }
}
