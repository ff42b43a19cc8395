/*
 * Converts grid points between coordinate projections by filling an object of the wanted type from
 * a source point. ConvertTo reads coordinates from targetPoint and expresses them in the runtime
 * type of destPoint: GPFactory builds an empty instance of that type, and
 * targetPoint.ConvertToGeneric fills it. The ConvertToSpecific overloads do the actual work. Only
 * pairs that involve a national grid (GPGrid_NatGridUK for Britain, GPGrid_OSINatGrid for Ireland)
 * call a transform directly; every other pair chains through a temporary national grid point. Each
 * overload's result lands in the object it is handed.
 */
namespace OMN2.Grids.GPs
{
	/// <summary>
	///   Handles the conversion between grid projections.  Intented to convert from and to any projection,
	///   even undefined derived ones by converting to and from standard grid projections.
	/// </summary>
	public class GPConvert
	{

		/// <summary>
		///   Convert the destination coordinates to the target projection, and copy the result back.
		/// </summary>
		/// <param name="destPoint">
		///   Result
		/// </param>
		/// <param name="targetPoint">
		///   Projection to convert to
		/// </param>
		public static void ConvertTo(ref IGP destPoint, IGP targetPoint)
		{
			// Exact runtime types are compared, so a subclass counts as a different projection. On
			// a match nothing is converted or copied: destPoint is made to refer to the very same
			// object as targetPoint, so later changes to one are seen through the other.
			if (targetPoint.GetType() == destPoint.GetType())
			{
				destPoint = targetPoint;
				return;
			}

			// Only the type of destPoint matters here, and its coordinates are discarded. For a
			// type never registered with GPFactory this is null, and that null is what
			// ConvertToGeneric receives.
			var convertedPoint = GPFactory.BuildFromGP(destPoint);

			// The source point decides how to reach the requested type, which may be through
			// WGS84. Its return value, not necessarily convertedPoint itself, becomes the result.
			destPoint = targetPoint.ConvertToGeneric(ref convertedPoint);
		}

		/// <summary>
		/// BuildCoordinateString must run after the square name and offsets are set, because the
		/// OSGB-to-grid overload reads only stringCoordinateValue, not x and y.
		/// </summary>
		internal static void ConvertToSpecific(GPGrid_NatGridUK sourceCoordinate, ref GPGrid_OSGB targetCoordinate)
		{
			TransformOS.NatGridUKToOSGB(out string squareName, out double gridX, out double gridY, sourceCoordinate.xValue, sourceCoordinate.yValue);
			targetCoordinate.squareNameValue = squareName;
			targetCoordinate.xValue = gridX;
			targetCoordinate.yValue = gridY;
			targetCoordinate.heightValue = sourceCoordinate.heightValue;
			targetCoordinate.BuildCoordinateString();
		}

		internal static void ConvertToSpecific(GPGrid_NatGridUK sourceCoordinate, ref GPGrid_OSGBLatLon targetCoordinate)
		{
			TransformOS.NatGridUKToOSGBLatLon(out double lat, out double lon, sourceCoordinate.xValue, sourceCoordinate.yValue);
			targetCoordinate.latitudeValue = lat;
			targetCoordinate.longitudeValue = lon;
			targetCoordinate.heightValue = sourceCoordinate.heightValue;
		}

		internal static void ConvertToSpecific(GPGrid_NatGridUK sourceCoordinate, ref GPGrid_WGS84 targetCoordinate)
		{
			double height = sourceCoordinate.heightValue;

			// Replacing it with 0.0 keeps a marker such as -9999 out of the transform. The stored
			// height then comes from the transform, not from the source.
			if (height < -1000.0)  // OSGB value for unknown height !!
				height = 0.0;

			TransformOS.NatGridUKToWGS84(out double lat, out double lon, out double resultHeight, sourceCoordinate.xValue, sourceCoordinate.yValue, height);
			targetCoordinate.latitudeValue = lat;
			targetCoordinate.longitudeValue = lon;
			targetCoordinate.heightValue = resultHeight;
		}



		/// <summary>
		/// Works from the text reference alone. A point built from numbers needs
		/// BuildCoordinateString to have run first, while one built from text converts even though
		/// its x and y are 0. The height is copied as is.
		/// </summary>
		internal static void ConvertToSpecific(GPGrid_OSGB sourceCoordinate, ref GPGrid_NatGridUK targetCoordinate)
		{
			TransformOS.OSGBToNatGridUK(out double x, out double y, sourceCoordinate.stringCoordinateValue, 0.0, 0.0);
			targetCoordinate.xValue = x;
			targetCoordinate.yValue = y;
			targetCoordinate.heightValue = sourceCoordinate.heightValue;
		}

		internal static void ConvertToSpecific(GPGrid_OSGB sourceCoordinate, ref GPGrid_OSGBLatLon targetCoordinate)
		{
			GPGrid_NatGridUK tempGrid = new GPGrid_NatGridUK();
			ConvertToSpecific(sourceCoordinate, ref tempGrid);
			ConvertToSpecific(tempGrid, ref targetCoordinate);
		}

		/// <summary>
		/// The second step is the NatGridUK-to-WGS84 overload, so low heights are substituted
		/// there. Example: an OSGB height of -9999 is copied to the temporary grid point unchanged,
		/// then replaced with 0.0 before the WGS84 transform.
		/// </summary>
		internal static void ConvertToSpecific(GPGrid_OSGB sourceCoordinate, ref GPGrid_WGS84 targetCoordinate)
		{
			GPGrid_NatGridUK tempGrid = new GPGrid_NatGridUK();
			ConvertToSpecific(sourceCoordinate, ref tempGrid);
			ConvertToSpecific(tempGrid, ref targetCoordinate);
		}

		/// <summary>
		/// Only the plane position is transformed. Height is copied without change, matching the
		/// NatGridUK-to-OSGBLatLon overload.
		/// </summary>
		internal static void ConvertToSpecific(GPGrid_OSGBLatLon sourceCoordinate, ref GPGrid_NatGridUK targetCoordinate)
		{
			TransformOS.OSGBLatLonToNatGridUK(out double x, out double y, sourceCoordinate.latitudeValue, sourceCoordinate.longitudeValue);
			targetCoordinate.xValue = x;
			targetCoordinate.yValue = y;
			targetCoordinate.heightValue = sourceCoordinate.heightValue;
		}

		internal static void ConvertToSpecific(GPGrid_OSGBLatLon sourceCoordinate, ref GPGrid_OSGB targetCoordinate)
		{
			GPGrid_NatGridUK tempGrid = new GPGrid_NatGridUK();
			ConvertToSpecific(sourceCoordinate, ref tempGrid);
			ConvertToSpecific(tempGrid, ref targetCoordinate);

		}

		internal static void ConvertToSpecific(GPGrid_OSGBLatLon sourceCoordinate, ref GPGrid_WGS84 targetCoordinate)
		{
			GPGrid_NatGridUK tempGrid = new GPGrid_NatGridUK();
			ConvertToSpecific(sourceCoordinate, ref tempGrid);
			ConvertToSpecific(tempGrid, ref targetCoordinate);
		}

		internal static void ConvertToSpecific(GPGrid_WGS84 sourceCoordinate, ref GPGrid_NatGridUK targetCoordinate)
		{
			// The transformed height is kept, as on the Irish path and the way back to WGS84.
			TransformOS.WGS84ToNatGridUK(out double x, out double y, out double resultheight, sourceCoordinate.latitudeValue, sourceCoordinate.longitudeValue, sourceCoordinate.heightValue);
			targetCoordinate.xValue = x;
			targetCoordinate.yValue = y;
			targetCoordinate.heightValue = resultheight;
		}

		/// <summary>
		/// The first hop keeps the height returned by the transform. The OSGB result therefore
		/// carries that transformed height, not the WGS84 input height.
		/// </summary>
		internal static void ConvertToSpecific(GPGrid_WGS84 sourceCoordinate, ref GPGrid_OSGB targetCoordinate)
		{
			GPGrid_NatGridUK tempGrid = new GPGrid_NatGridUK();
			ConvertToSpecific(sourceCoordinate, ref tempGrid);
			ConvertToSpecific(tempGrid, ref targetCoordinate);
		}

		internal static void ConvertToSpecific(GPGrid_WGS84 sourceCoordinate, ref GPGrid_OSGBLatLon targetCoordinate)
		{
			GPGrid_NatGridUK tempGrid = new GPGrid_NatGridUK();
			ConvertToSpecific(sourceCoordinate, ref tempGrid);
			ConvertToSpecific(tempGrid, ref targetCoordinate);
		}






		/// <summary>
		/// Irish counterpart of the British overloads, using TransformOSI. BuildCoordinateString is
		/// needed for the same reason: the OSI-to-grid overload reads only the text reference.
		/// </summary>
		internal static void ConvertToSpecific(GPGrid_OSINatGrid sourceCoordinate, ref GPGrid_OSI targetCoordinate)
		{
			TransformOSI.OSINatGridToOSI(out string squareName, out double gridX, out double gridY, sourceCoordinate.xValue, sourceCoordinate.yValue);
			targetCoordinate.squareNameValue = squareName;
			targetCoordinate.xValue = gridX;
			targetCoordinate.yValue = gridY;
			targetCoordinate.heightValue = sourceCoordinate.heightValue;
			targetCoordinate.BuildCoordinateString();
		}

		internal static void ConvertToSpecific(GPGrid_OSINatGrid sourceCoordinate, ref GPGrid_OSILatLon targetCoordinate)
		{
			TransformOSI.OSINatGridToOSILatLon(out double lat, out double lon, sourceCoordinate.xValue, sourceCoordinate.yValue);
			targetCoordinate.latitudeValue = lat;
			targetCoordinate.longitudeValue = lon;
			targetCoordinate.heightValue = sourceCoordinate.heightValue;
		}

		/// <summary>
		/// Unlike the British grid-to-WGS84 overload, there is no substitution for very low
		/// heights. The stored height goes to the transform exactly as it is.
		/// </summary>
		internal static void ConvertToSpecific(GPGrid_OSINatGrid sourceCoordinate, ref GPGrid_WGS84 targetCoordinate)
		{
			double height = sourceCoordinate.heightValue;
			TransformOSI.OSINatGridToWGS84(out double lat, out double lon, out double resultHeight, sourceCoordinate.xValue, sourceCoordinate.yValue, height);
			targetCoordinate.latitudeValue = lat;
			targetCoordinate.longitudeValue = lon;
			targetCoordinate.heightValue = resultHeight;
		}



		internal static void ConvertToSpecific(GPGrid_OSI sourceCoordinate, ref GPGrid_OSINatGrid targetCoordinate)
		{
			TransformOSI.OSIToOSINatGrid(out double x, out double y, sourceCoordinate.stringCoordinateValue, 0.0, 0.0);
			targetCoordinate.xValue = x;
			targetCoordinate.yValue = y;
			targetCoordinate.heightValue = sourceCoordinate.heightValue;
		}

		internal static void ConvertToSpecific(GPGrid_OSI sourceCoordinate, ref GPGrid_OSILatLon targetCoordinate)
		{
			GPGrid_OSINatGrid tempGrid = new GPGrid_OSINatGrid();
			ConvertToSpecific(sourceCoordinate, ref tempGrid);
			ConvertToSpecific(tempGrid, ref targetCoordinate);
		}

		/// <summary>
		/// The height reaching the WGS84 transform is the OSI height, copied unchanged in the first
		/// hop.
		/// </summary>
		internal static void ConvertToSpecific(GPGrid_OSI sourceCoordinate, ref GPGrid_WGS84 targetCoordinate)
		{
			GPGrid_OSINatGrid tempGrid = new GPGrid_OSINatGrid();
			ConvertToSpecific(sourceCoordinate, ref tempGrid);
			ConvertToSpecific(tempGrid, ref targetCoordinate);
		}

		internal static void ConvertToSpecific(GPGrid_OSILatLon sourceCoordinate, ref GPGrid_OSINatGrid targetCoordinate)
		{
			TransformOSI.OSILatLonToOSINatGrid(out double x, out double y, sourceCoordinate.latitudeValue, sourceCoordinate.longitudeValue);
			targetCoordinate.xValue = x;
			targetCoordinate.yValue = y;
			targetCoordinate.heightValue = sourceCoordinate.heightValue;
		}

		internal static void ConvertToSpecific(GPGrid_OSILatLon sourceCoordinate, ref GPGrid_OSI targetCoordinate)
		{
			GPGrid_OSINatGrid tempGrid = new GPGrid_OSINatGrid();
			ConvertToSpecific(sourceCoordinate, ref tempGrid);
			ConvertToSpecific(tempGrid, ref targetCoordinate);

		}

		internal static void ConvertToSpecific(GPGrid_OSILatLon sourceCoordinate, ref GPGrid_WGS84 targetCoordinate)
		{
			GPGrid_OSINatGrid tempGrid = new GPGrid_OSINatGrid();
			ConvertToSpecific(sourceCoordinate, ref tempGrid);
			ConvertToSpecific(tempGrid, ref targetCoordinate);
		}

		/// <summary>
		/// Keeps the height returned by the transform, as the British WGS84-to-grid overload does.
		/// </summary>
		internal static void ConvertToSpecific(GPGrid_WGS84 sourceCoordinate, ref GPGrid_OSINatGrid targetCoordinate)
		{
			TransformOSI.WGS84ToOSINatGrid(out double x, out double y, out double resultheight, sourceCoordinate.latitudeValue, sourceCoordinate.longitudeValue, sourceCoordinate.heightValue);
			targetCoordinate.xValue = x;
			targetCoordinate.yValue = y;
			targetCoordinate.heightValue = resultheight;
		}

		internal static void ConvertToSpecific(GPGrid_WGS84 sourceCoordinate, ref GPGrid_OSI targetCoordinate)
		{
			GPGrid_OSINatGrid tempGrid = new GPGrid_OSINatGrid();
			ConvertToSpecific(sourceCoordinate, ref tempGrid);
			ConvertToSpecific(tempGrid, ref targetCoordinate);
		}

		internal static void ConvertToSpecific(GPGrid_WGS84 sourceCoordinate, ref GPGrid_OSILatLon targetCoordinate)
		{
			GPGrid_OSINatGrid tempGrid = new GPGrid_OSINatGrid();
			ConvertToSpecific(sourceCoordinate, ref tempGrid);
			ConvertToSpecific(tempGrid, ref targetCoordinate);
		}


	}
}
