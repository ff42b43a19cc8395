/*
 * Represents an Ordnance Survey lettered reference: a two-letter square name, easting and northing
 * offsets inside that square, a height, and the reference as text. GPConvert reads the text when
 * converting, so the text has to be kept current. BuildCoordinateString rebuilds it from the
 * square name and offsets, while the string constructors normalise entered text with
 * AdjustCoordinateString and leave x and y at 0. Conversion is offered only to the national grid,
 * OSGB latitude/longitude and WGS84.
 */
using System;
using System.Globalization;

namespace OMN2.Grids.GPs
{
	/// <summary>
	///   Ordnance Survey British Grid Reference co-ordinate system
	/// </summary>
	[Serializable]
	public class GPGrid_OSGB : IGP, IPersistObject<IGPElement> // interface for it
	{
		private double height;
		private string squareName;
		private string stringCoordinate;
		private double x;
		private double y;
		private int ObjVersion = 100;
		public int objTypeValue { get; } = 102;
		public string GridType { get; } = "OS Grid";

		// ****
		public GPGrid_OSGB() // Default Constructor
		{
			this.squareName = "";
			this.x = 0.0;
			this.y = 0.0;
			this.height = 0.0;
			this.stringCoordinate = "";
		}

		// ****
		public GPGrid_OSGB(IGPElement igpElement) // Import Node
		{
			var obj = igpElement.ObjType;
			this.squareName = igpElement.SquareName;
			this.x = igpElement.x;
			this.y = igpElement.y;
			this.height = igpElement.Height;
			this.stringCoordinate = igpElement.StringCoordinate;
		}

		// ****
		public GPGrid_OSGB(string squareNameValue, double xValue, double yValue) // Simple Constructor
		{
			this.squareName = squareNameValue;
			this.x = xValue;
			this.y = yValue;
			this.height = 0.0;
			BuildCoordinateString();
		}

		// ****
		public GPGrid_OSGB(string squareNameValue, double xValue, double yValue, double heightValue) // Full Constructor
		{
			this.squareName = squareNameValue;
			this.x = xValue;
			this.y = yValue;
			this.height = heightValue;
			BuildCoordinateString();
		}

		// ****
		public GPGrid_OSGB(string stringCoordinateValue) // Constructor from a string
		{
			this.squareName = "";
			this.x = 0.0;
			this.y = 0.0;
			this.height = 0.0;
			// Only the text is set here, and squareName, x and y stay empty or zero. Conversion
			// still works because GPConvert reads the text.
			this.stringCoordinate = stringCoordinateValue;
			AdjustCoordinateString();
		}

		// ****
		public GPGrid_OSGB(string stringCoordinateValue, double heightValue) // Constructor from a string
		{
			this.squareName = "";
			this.x = 0.0;
			this.y = 0.0;
			this.height = heightValue;
			this.stringCoordinate = stringCoordinateValue;
			AdjustCoordinateString();
		}


		// Properties
		// ****
		public string squareNameValue
		{
			get { return this.squareName; }
			set { this.squareName = value; }
		}

		// ****
		public string stringCoordinateValue
		{
			get { return this.stringCoordinate; }
			set { this.stringCoordinate = value; }
		}


		/// <summary>
		/// Splits the text after the two letters into equal easting and northing halves and keeps
		/// (aPrecision - 2) / 2 digits of each. Example: "TQ3010080400" with aPrecision 8 gives "TQ
		/// 301 804", or "TQ301804" without spaces. Text that is too short, or a precision that is
		/// too large, makes Substring throw, and an empty string is returned.
		/// </summary>
		public string ToString(int aPrecision, bool aSpaces = true)
		{
			try
			{
				var myOsgbCoordinate = "";

				string strLetters, strEast, strNorth, strCoords;
				strLetters = this.stringCoordinate.Substring(0, 2);
				strCoords = this.stringCoordinate.Substring(2, this.stringCoordinate.Length - 2);
				strEast = strCoords.Substring(0, strCoords.Length / 2);
				strEast = strEast.Substring(0, (aPrecision - 2) / 2);
				strNorth = strCoords.Substring(strCoords.Length / 2, strCoords.Length / 2);
				strNorth = strNorth.Substring(0, (aPrecision - 2) / 2);

				if (aSpaces)
				{
					myOsgbCoordinate = strLetters + " " + strEast + " " + strNorth;
				}
				else
				{
					myOsgbCoordinate = strLetters + strEast + strNorth;
				}
				return myOsgbCoordinate;
			}
			catch
			{
				return "";
			}
		}

		// ****
		public override string ToString()
		{
			return ToString(OMN3.Util.StaticSettings.OsgbPrecision, OMN3.Util.StaticSettings.OsgbUseSpaces);
		}

		// ****
		public string Easting(bool aConvert = true)
		{
			return (this.xValue / 1000.0).ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
		}

		// ****
		public string Northing(bool aConvert = true)
		{
			return (this.yValue / 1000.0).ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
		}

		// ****
		public string ToStringUnit()
		{
			string tmpString = "National Grid";

			return tmpString;
		}

		// ****
		public double xValue
		{
			get { return this.x; }
			set { this.x = value; }
		}

		// ****
		public double yValue
		{
			get { return this.y; }
			set { this.y = value; }
		}

		// ****
		public double heightValue
		{
			get { return this.height; }
			set { this.height = value; }
		}

		// ****
		public IGP ConvertToGeneric(ref IGP targetPoint)
		{
			// A target of GPGrid_OSGB itself or of any unlisted type is returned as passed,
			// without this point's coordinates. GPConvert.ConvertTo handles the same-type case
			// before it reaches here.
			if (targetPoint is GPGrid_NatGridUK)
			{
				GPGrid_NatGridUK temp = (GPGrid_NatGridUK)targetPoint;
				GPConvert.ConvertToSpecific(this, ref temp);
				return temp;
			}
			else if (targetPoint is GPGrid_OSGBLatLon)
			{
				GPGrid_OSGBLatLon temp = (GPGrid_OSGBLatLon)targetPoint;
				GPConvert.ConvertToSpecific(this, ref temp);
				return temp;
			}
			else if (targetPoint is GPGrid_WGS84)
			{
				GPGrid_WGS84 temp = (GPGrid_WGS84)targetPoint;
				GPConvert.ConvertToSpecific(this, ref temp);
				return temp;
			}

			return targetPoint;
		}

		// ****
		public void BuildCoordinateString()
		{
			// Math.Round rounds halves to even, so an offset of 2.5 becomes 2. Example: square
			// "TQ", x = 3012.6 and y = 80456 give "03013" and "80456", hence "TQ0301380456". An
			// offset of 100000 or more is written with six digits, since nothing truncates it.
			int newX = (int)Math.Round(this.xValue);
			int newY = (int)Math.Round(this.yValue);

			string strNewX = newX.ToString();
			string strNewY = newY.ToString();
			while (strNewX.Length < 5) strNewX = "0" + strNewX;
			while (strNewY.Length < 5) strNewY = "0" + strNewY;
			this.stringCoordinate = this.squareNameValue + strNewX + strNewY;
		}

		// ****
		public void AdjustCoordinateString()
		{
			// Text is taken by position, so the letters must be the first two characters and the
			// digits must follow without spaces. Short references are padded with zeros on the
			// right, so "TQ301804" becomes "TQ3010080400". With an odd number of digits the last
			// one is dropped: "TQ12345" keeps "12" and "34". Text shorter than two characters
			// makes Substring throw.
			string strLetters = this.stringCoordinate.Substring(0, 2);
			string strCoords = this.stringCoordinate.Substring(2, this.stringCoordinate.Length - 2);
			int nLengthOces = strCoords.Length % 2;
			string strEast = strCoords.Substring(0, strCoords.Length / 2);
			string strNorth = strCoords.Substring(strCoords.Length / 2, strCoords.Length / 2);
			while (strEast.Length < 5) strEast = strEast + "0";
			while (strNorth.Length < 5) strNorth = strNorth + "0";
			this.stringCoordinate = strLetters + strEast + strNorth;
		}

		// ****
		public static bool CheckCoordinateInput(string iLetters, string iEast, string iNorth, long precisionMultiplier)
		{
			// Requires exactly two letters and digit-only numbers, with an empty number counting
			// as 0. Each number times precisionMultiplier must lie within 0..99999: "301" with
			// multiplier 100 gives 30100 and passes, while "1000" gives 100000 and fails.
			if (iLetters.Length != 2)
			{
				return false;
			}

			foreach (char c in iLetters)
			{
				if (!char.IsLetter(c))
				{
					return false;
				}
			}

			foreach (char c in iEast)
			{
				if (!char.IsDigit(c))
				{
					return false;
				}
			}

			foreach (char c in iNorth) 
			{
				if (!char.IsDigit(c))
				{
					return false;
				}
			}

			if (iEast == "") 
			{
				iEast = "0";
			}

			if (iNorth == "") 
			{
				iNorth = "0";
			}

			long nEast = Int64.Parse(iEast) * precisionMultiplier;
			if (nEast < 0 || nEast > 99999)
			{
				return false;
			}

			long nNorth = Int64.Parse(iNorth) * precisionMultiplier;
			if (nNorth < 0 || nNorth > 99999)
			{
				return false;
			}
			return true;

		}

        public enGridType iGridType
        {
            get { return enGridType.OSGB; }
        }


        // ****
        public IGPElement Save()
		{
			return new IGPElement()
			{
				ObjType = objTypeValue,
				SquareName = this.squareName,
				x = this.x,
				y = this.y,
				Height = this.height,
				StringCoordinate = this.stringCoordinate
			};
		}

		// ****
		public void CustomSaveToStream(System.IO.BinaryWriter aWriter)
		{
			aWriter.Write(objTypeValue);
			aWriter.Write(ObjVersion);
			aWriter.Write(this.squareName);
			aWriter.Write(this.x);
			aWriter.Write(this.y);
			aWriter.Write(this.height);
			aWriter.Write(this.stringCoordinate);
		}
		// ****
		public void CustomLoadFromStream(System.IO.BinaryReader aReader)
		{
			// The read order must mirror CustomSaveToStream exactly. Type and version are read
			// only to skip past them.
			int n = aReader.ReadInt32();		 // objType
			int n2 = aReader.ReadInt32();		// objVer
			string str = aReader.ReadString();
			this.squareName = str;
			double d = aReader.ReadDouble();
			this.x = d;
			d = aReader.ReadDouble();
			this.y = d;
			d = aReader.ReadDouble();
			this.height = d;
			str = aReader.ReadString();
			this.stringCoordinate = str;
		}

		// ****
		public IGP Clone()
		{
			GPGrid_OSGB osgbClone = (GPGrid_OSGB)this.MemberwiseClone();
			return osgbClone;
		}
		// ****
		public bool Equals(double x, double y, double height)
		{
			// Only x, y and height are compared, so the square name and text play no part. Two
			// points built only from different text have x and y of 0 and compare equal when their
			// heights match.
			if (this.x != x)
			{
				return false;
			}
			if (this.y != y)
			{
				return false;
			}
			if (this.height != height)
			{
				return false;
			}
			return true;
		}
		// ****
		public bool Equals(IGP gp)
		{
			return gp.Equals(x, y, height);
		}
		// ****
		public GPDatum Datum()
		{
			// GPFactory keys this type by its datum, so each registered type needs a distinct
			// value.
			return GPDatum.OSGB;
		}	

	}
}
