namespace OMN2.Grids.GPs
{
    /// <summary>
    /// WGS84 latitude and longitude (degrees) to and from Irish grid eastings and northings
    /// (metres) for points without a height; the work is TransformOSI's, at height 0.
    /// </summary>
    public static class TransformIrish
    {
        public static void Wsg84ToIrishGrid(out double easting, out double northing, double latitude, double longitude)
        {
            TransformOSI.WGS84ToOSINatGrid(out easting, out northing, out _, latitude, longitude, 0.0);
        }

        public static void IrishGridToWsg84(out double latitude, out double longitude, double easting, double northing)
        {
            TransformOSI.OSINatGridToWGS84(out latitude, out longitude, out _, easting, northing, 0.0);
        }
    }
}
