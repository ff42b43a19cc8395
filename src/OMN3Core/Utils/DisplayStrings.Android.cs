using System;
using OMN2.Grids;
using OMN2Core.Grids;
using OMN3.Util;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3Core.Utils
{
	public static class DisplayStrings
	{
        private const double KmPerMile = 1.609344;
		private const double MetrePerFoot = 0.3048;
		private const double SqFtPerSqMtr = 10.7639104167097200000000000000;

		/// <summary>
		/// Gives the flat distance of gd in the current distance unit, or an empty string if it is
		/// not positive.
		/// </summary>
		public static string Distance(GD gd)
		{
			try
			{
				return Distance(gd.GetFlatDistance);
			}
			catch (Exception ex) { throw LoggingHelper.LogException(ex); }
		}

		/// <summary>
		/// Metres in one of the current distance units: 1609.344 per mile, 1000 per km.
		/// </summary>
		public static double MetresPerDistanceSetting()
		{
			try
			{
				return (StaticSettings.UnitsDistanceImperial ? 1609.344 : 1000.0);
			}
			catch (Exception ex) { throw LoggingHelper.LogException(ex); }
		}

		/// <summary>
		/// Metres in 100 of the current height units: 100 ft is 30.48 m, 100 m is 100.
		/// </summary>
		public static double MetresPerHeightSetting()
		{
			return (StaticSettings.UnitsHeightImperial ? 30.48 : 100.0);
		}

		/// <summary>
		/// Turns a count of miles or km into metres. For example, 2 with imperial units gives
		/// 3218.688.
		/// </summary>
		public static double MiOrKminMetres(double aDistance)
		{
			try
			{
				return (StaticSettings.UnitsDistanceImperial ? aDistance * KmPerMile * 1000.0 : aDistance * 1000.0);
			}
			catch (Exception ex) { throw LoggingHelper.LogException(ex); }
		}

		public static string DistanceString()
		{
			try
			{
				return StaticSettings.UnitsDistanceImperial ? "mi" : "km";
			}
			catch (Exception ex) { throw LoggingHelper.LogException(ex); }
		}

		public static string HeightString()
		{
			try
			{
				return StaticSettings.UnitsHeightImperial ? "ft" : "m";
			}
			catch (Exception ex) { throw LoggingHelper.LogException(ex); }
		}


		/// <summary>
		/// aDistance is in metres. Null, zero, negative and double.MaxValue give an empty string.
		/// For example, 5000 m shows as "3.11 mi" or "5.00 km", using the current culture's
		/// separators.
		/// </summary>
		public static string Distance(double? aDistance)
		{
			try
			{
				if (aDistance != null && aDistance > 0 && aDistance < double.MaxValue)
				{
					if (StaticSettings.UnitsDistanceImperial)
						return string.Format("{0:N2} mi", aDistance / KmPerMile / 1000.0);
					return string.Format("{0:N2} km", aDistance / 1000.0);
				}
				return "";
			}
			catch (Exception ex) { throw LoggingHelper.LogException(ex); }
		}

		/// <summary>
		/// area is in square metres. It follows the distance setting, not the height setting. For
		/// example, 100 m² shows as "1,076 ft²".
		/// </summary>
		public static string Area(double? area)
		{
			try
			{
				if (area != null && area > 0 && area < double.MaxValue)
				{
					if (StaticSettings.UnitsDistanceImperial)
						return string.Format("{0:N0} ft²", area * SqFtPerSqMtr);
					return string.Format("{0:N0} m²", area);
				}
				return "";
			}
			catch (Exception ex) { throw LoggingHelper.LogException(ex); }
		}

		/// <summary>
		/// The input is already in km/h. For example, 100 km/h shows as "62.1 mi/h".
		/// </summary>
		public static string Speed(double? aDistance)
		{
			try
			{
				if (aDistance != null && aDistance > 0 && aDistance < double.MaxValue)
				{
					if (StaticSettings.UnitsDistanceImperial)
						return string.Format("{0:N1} mi/h", aDistance / KmPerMile);
					return string.Format("{0:N1} km/h", aDistance);
				}
				return "";
			}
			catch (Exception ex) { throw LoggingHelper.LogException(ex); }
		}

		/// <summary>
		/// Zero and negative heights are shown. Only null and the two double limits give an empty
		/// string. For example, 1000 m shows as "3,281 ft".
		/// </summary>
		public static string Height(double? aHeight)
		{
			try
			{
				if (aHeight != null && aHeight > Double.MinValue && aHeight < Double.MaxValue)
				{
					if (StaticSettings.UnitsHeightImperial)
						return string.Format("{0:N0} ft", aHeight / MetrePerFoot);
					return string.Format("{0:N0} m", aHeight);
				}
				return "";
			}
			catch (Exception ex) { throw LoggingHelper.LogException(ex); }
		}

		/// <summary>
		/// hh is only the hours part, so whole days are dropped. For example, 25 hours shows as
		/// "01:00:00".
		/// </summary>
		public static string TimeSpan(TimeSpan? aTimeSpan)
		{
			try
			{
				if (aTimeSpan == null)
					return "";
				return string.Format("{0:hh\\:mm\\:ss}", aTimeSpan);
			}
			catch (Exception ex) { throw LoggingHelper.LogException(ex); }
		}

		/// <summary>
		/// The input is in radians. Null gives an empty string.
		/// </summary>
		public static string Bearing(double? aBearing)
		{
			try
			{
				if (aBearing == null)
					return "";

				double brg = (double)aBearing;
				var Brg = PolarPoint.Radian2Degree(Vincenty.VincentyRadians2AvgpsRadians(brg));
				// These steps compute (90 - angle) mod 360, so 0 becomes 90 and 30 becomes 60. One
				// wrap each way keeps the result within 0 to 360 only for degree values from -270
				// up to 450.
				Brg -= 90;
				if (Brg < 0)
					Brg += 360;
				Brg = 360 - Brg;
				if (Brg >= 360)
					Brg -= 360;
				return string.Format("{0:N1}°", Brg);
			}
			catch (Exception ex) { throw LoggingHelper.LogException(ex); }
		}

		/// <summary>
		/// The input is in degrees and is shown as it is, with no wrapping. A null input fails at
		/// the cast and the exception is rethrown.
		/// </summary>
		public static string BearingDegrees(double? aBearing, bool noDps = false)
		{
			try
			{
				double Brg = (double)aBearing;
				if (noDps)
					return string.Format("{0:N0}°", Brg);
				return string.Format("{0:N1}°", Brg);
			}
			catch (Exception ex) { throw LoggingHelper.LogException(ex); }
		}
	}
}
