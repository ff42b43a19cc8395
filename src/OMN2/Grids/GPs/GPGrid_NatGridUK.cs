/*
 * Holds a British national grid position as plain easting and northing numbers with a height, and
 * serves as the hub for British conversions. ConvertToGeneric hands OSGB, OSGBLatLon and WGS84
 * targets to GPConvert. It reaches UTM, Irish and Lambert 93 targets by converting to WGS84 first.
 * Save and CustomSaveToStream write the same fields, tagged with object type 101 and version 100,
 * that the IGPElement constructor and CustomLoadFromStream read back.
 */
using System;
using System.Globalization;

namespace OMN2.Grids.GPs
{
	/// <summary>
	///   General British Grid Reference co-ordinate system
	/// </summary>
	[Serializable]
	public class GPGrid_NatGridUK : IGP, IPersistObject<IGPElement> // interface for it
	{
		private IFormatProvider format = new CultureInfo("en-GB", true);

		private double height;
		private double x;
		private double y;
		private int ObjVersion = 100;
		public int objTypeValue { get; } = 101;
		public string GridType { get; } = "NatGridUK";

		// ****
		public GPGrid_NatGridUK() // Default Constructor
		{
			this.x = 0.0;
			this.y = 0.0;
			this.height = 0.0;
		}

		// ****
		public GPGrid_NatGridUK(IGPElement igpElement) // Import Node
		{
			var obj = igpElement.ObjType;
			this.x = igpElement.x;
			this.y = igpElement.y;
			this.height = igpElement.Height;
		}

		// ****
		public GPGrid_NatGridUK(string aCords)
		{
			// Accepts either two numbers separated by a space or one run of digits split in half;
			// when the length is odd, the shorter half goes to the easting. Both values are then
			// multiplied by 100. Examples: "4567 1234" and "45671234" both give 456700 and 123400,
			// while "1234567" gives 12300 and 456700. If either part fails to parse under the
			// current culture, both values become 0. Height stays 0.
			char[] delimiters = new char[] { ' ' };
			if (aCords.IndexOf(' ') != -1)
			{
				string[] parts = aCords.Split(delimiters);

				if (!DoubleTryParse(parts[0], out x))
				{
					x = 0;
					y = 0;
				}
				else if (!DoubleTryParse(parts[1], out y))
				{
					y = 0;
					x = 0;
				}

			}
			else
			{
				if (!DoubleTryParse(aCords.Substring(0, Convert.ToInt32(Math.Floor(aCords.Length / 2.0), CultureInfo.InvariantCulture)), out x))
				{
					x = 0;
					y = 0;
				}
				else if (!DoubleTryParse(aCords.Substring(Convert.ToInt32(Math.Floor(aCords.Length / 2.0)), Convert.ToInt32(Math.Ceiling(aCords.Length / 2.0), CultureInfo.InvariantCulture)), out y))
				{
					y = 0;
					x = 0;
				}
			}
			x = x * 100;
			y = y * 100;
		}

		// ****
		public GPGrid_NatGridUK(double xValue, double yValue) // Simple Constructor
		{
			this.x = xValue;
			this.y = yValue;
			this.height = 0.0;
		}

		// ****
		public GPGrid_NatGridUK(double xValue, double yValue, double heightValue) // Full Constructor
		{
			this.x = xValue;
			this.y = yValue;
			this.height = heightValue;
		}



		// ****
		// ****
		public string Easting(bool aConvert = true)
		{
			// Divides by 1000 and formats with the invariant culture, so 456700 becomes "456.7".
			// The padding only matters below 10, turning 5000 into "05".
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
			// Only a same-type target is replaced by a clone of this point. Other listed targets
			// are filled in place, or for the WGS84 detour the result comes back from WGS84. A
			// target of any unlisted type, or null, is returned untouched.
			if (targetPoint is GPGrid_NatGridUK)
			{
				targetPoint = this.Clone();
				return targetPoint;
			}
			else if (targetPoint is GPGrid_OSGB)
			{
				GPGrid_OSGB temp = (GPGrid_OSGB)targetPoint;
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
			else if (targetPoint is GPGrid_UTM)
			{
				GPGrid_WGS84 temp = new GPGrid_WGS84();
				GPConvert.ConvertToSpecific(this, ref temp);

				return temp.ConvertToGeneric(ref targetPoint);
			}
			else if (targetPoint is GPGrid_OSI)
			{
				GPGrid_WGS84 temp = new GPGrid_WGS84();
				GPConvert.ConvertToSpecific(this, ref temp);

				return temp.ConvertToGeneric(ref targetPoint);
			}
			else if (targetPoint is GPGrid_OSINatGrid)
			{
				GPGrid_WGS84 temp = new GPGrid_WGS84();
				GPConvert.ConvertToSpecific(this, ref temp);

				return temp.ConvertToGeneric(ref targetPoint);
			}
			else if (targetPoint is GPGrid_Lambert93)
			{
				GPGrid_WGS84 temp = new GPGrid_WGS84();
				GPConvert.ConvertToSpecific(this, ref temp);

				return temp.ConvertToGeneric(ref targetPoint);
			}

			return targetPoint;
		}

		// ****
		// ****
		// ****
		private bool DoubleTryParse(string doublestring, out double doublevalue)
		{
			return double.TryParse(doublestring, out doublevalue);
		}


		// ****
		public static bool CheckCoordinateInput(string iEast, string iNorth, long precisionMultiplier)
		{
            // Only digits are accepted, so a minus sign or decimal point fails, and an empty field
            // counts as 0. Each value is scaled by precisionMultiplier and must then lie within
            // 0..700000 for the easting and 0..1300000 for the northing; "4567" with multiplier
            // 100 gives 456700 and passes. A digit string too long for a long makes Int64.Parse
            // throw instead of returning false.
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
            if (nEast < 0 || nEast > 700000)
            {
                return false;
            }

            long nNorth = Int64.Parse(iNorth) * precisionMultiplier;
            if (nNorth < 0 || nNorth > 1300000)
            {
                return false;
            }
            return true;

        }

		public enGridType iGridType
		{
			get { return enGridType.NatGridUK; }
		}

		/// <summary>
		/// Pads truncated values to six digits and keeps aPrecision / 2 leading digits of each,
		/// with a seven-digit northing keeping its extra digit. Example: x = 456789, y = 1234567
		/// and aPrecision 6 give "456 1234". A precision too large for the strings ends in
		/// "Error!".
		/// </summary>
		public string ToString(int aPrecision, bool aSpaces = true)
		{
			double my_xValue = this.x;
			double my_yValue = this.y;

			string my_NatGridCoordinate;

			string strEast = Math.Truncate(my_xValue).ToString(CultureInfo.InvariantCulture);
			string strNorth = Math.Truncate(my_yValue).ToString(CultureInfo.InvariantCulture);

			while (strEast.Length < 6)
			{
				strEast = "0" + strEast;
			}

			while (strNorth.Length < 6)
			{
				strNorth = "0" + strNorth;
			}

			try
			{
				if (aSpaces)
				{
					my_NatGridCoordinate = strEast.Substring(0, (aPrecision / 2)) + " " + strNorth.Substring(0, (aPrecision / 2) + (strNorth.Length - 6));
				}
				else
				{
					my_NatGridCoordinate = strEast.Substring(0, (aPrecision / 2)) + strNorth.Substring(0, (aPrecision / 2) + (strNorth.Length - 6));
				}
			}
			catch
			{
				my_NatGridCoordinate = "Error!";
			}

			return my_NatGridCoordinate;
		}

		public override string ToString()
		{
			return "";
		}

		// *****
		// *****
		// *****
		public void CustomSaveToStream(System.IO.BinaryWriter aWriter)
		{
			aWriter.Write(objTypeValue);
			aWriter.Write(ObjVersion);
			aWriter.Write(this.x);
			aWriter.Write(this.y);
			aWriter.Write(this.height);
		}

		// ****
		public IGPElement Save()
		{
			return new IGPElement()
			{
				ObjType = objTypeValue,
				x = this.x,
				y = this.y,
				Height = this.height
			};
		}
		// ****
		public void CustomLoadFromStream(System.IO.BinaryReader aReader)
		{
			// Type and version are read only to move past them, so the reader must sit at the
			// start of a record written by CustomSaveToStream.
			int n = aReader.ReadInt32(); // objType
			int n2 = aReader.ReadInt32(); // objVer
			double d = aReader.ReadDouble();
			this.x = d;
			d = aReader.ReadDouble();
			this.y = d;
			d = aReader.ReadDouble();
			this.height = d;
		}

		// ****
		public IGP Clone()
		{
			GPGrid_NatGridUK gnguk = (GPGrid_NatGridUK)this.MemberwiseClone();
			return gnguk;
		}
		// ****
		public bool Equals(double x, double y, double height)
		{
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
			// Compares against the other point's own raw x, y and height with exact double
			// equality. Points of different types are not converted before the comparison.
			return gp.Equals(x, y, height);
		}
		// ****
		public GPDatum Datum()
		{
			// GPFactory keys this type by its datum, and its dictionary rejects a duplicate datum.
			return GPDatum.NatGridUK;
		}

	}
}
