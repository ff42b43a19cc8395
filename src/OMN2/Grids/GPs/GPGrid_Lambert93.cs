/*
 * Represents a Lambert 93 point whose easting, northing and height live in base-class fields. It
 * converts directly only to WGS84, filling latitude and longitude through TransformIGN. Any other
 * target is reached by first building a WGS84 point and letting that point convert onward, which
 * keeps the two classes from calling each other in a loop.
 */
using System;
using OMN3.Util;

namespace OMN2.Grids.GPs
{
    [Serializable]
    public class GPGrid_Lambert93 : GPBaseProjection
    {
        public GPGrid_Lambert93() { }  // Default Constructor

        public GPGrid_Lambert93(IGPElement igpElement) : base(igpElement) { } // Import Node

        public GPGrid_Lambert93(double xValue, double yValue) // Simple Constructor
        {
            this.x = xValue;
            this.y = yValue;
            this.height = 0.0;
        }

        public override string GridType
        {
            get
            {
                return $"Lambert 93";
            }
        }

        public override enGridType iGridType 
        {
            get
            {
                return enGridType.Lambert93;
            }
        }

        public override int ObjType => 108;

        public override GPDatum Datum()
        {
            return GPDatum.Lambert93;
        }

        public override string ToStringUnit() => "M / M (Lambert93)";

        /// <summary>
        /// Truncated coordinates are zero-padded to seven digits, and each is cut to
        /// Lambert93Precision / 2 leading digits; a northing longer than seven digits keeps its
        /// extra digits. Example: x = 652345.7, y = 6862000 and precision 6 give "0652345" and
        /// "6862000", then "065 686". A precision too large for the strings makes Substring throw,
        /// which yields "Error!".
        /// </summary>
        public override string ToString()
		{
			double my_xValue = this.xValue;
			double my_yValue = this.yValue;

			string my_LambertCoordinate;
			int precision = StaticSettings.Lambert93Precision;
			bool spaces = true;

			string strEast = Math.Truncate(my_xValue).ToString();
			string strNorth = Math.Truncate(my_yValue).ToString();

			while (strEast.Length < 7)
			{
				strEast = "0" + strEast;
			}

			while (strNorth.Length < 7)
			{
				strNorth = "0" + strNorth;
			}



			try
			{
				if (spaces)
				{
					my_LambertCoordinate = strEast.Substring(0, (precision / 2)) + " " + strNorth.Substring(0, (precision / 2) + (strNorth.Length - 7));
				}
				else
				{
					my_LambertCoordinate = strEast.Substring(0, (precision / 2)) + strNorth.Substring(0, (precision / 2) + (strNorth.Length - 7));
				}
			}
			catch
			{
				my_LambertCoordinate = "Error!";
			}

			return my_LambertCoordinate;
		}

		public override IGP ConvertToGeneric(ref IGP targetPoint)
        {         
            if (targetPoint is GPGrid_WGS84)
            {
                // The WGS84 object handed in is filled and returned without replacing the caller's
                // reference. Its height is left as it was.
                return ConvertToSpecific((GPGrid_WGS84)targetPoint);
            }
			else if (targetPoint is GPGrid_Lambert93)
			{
				// Replaces the caller's reference with an independent copy of this point.
				targetPoint = this.Clone();
				return targetPoint;
			}
			else
			{ 
				
				// avoid recursive convert call by going through WGS84

                IGP IgpResult = ConvertToSpecific(new GPGrid_WGS84());
                return IgpResult.ConvertToGeneric(ref targetPoint);
			}
        }


        IGP ConvertToSpecific(GPGrid_WGS84 targetCoordinate)
        {
            double Latitude;
			double Longitude;

			// *******************************
			// From Lambert93 coordinates to WGS84 corrdinates
			TransformIGN.LambertToWsg84(out Latitude, out Longitude, this.xValue, this.yValue);

			targetCoordinate.latitudeValue = Latitude;
			targetCoordinate.longitudeValue = Longitude;

			return targetCoordinate;
        }


       
    }
}
