/*
 * Two enums with explicit values starting at 1, so reordering members keeps each number, and
 * default(T), which is 0, names no member of either.
 */
namespace OMN3Core.Maps
{
    using OMN3Core.Interfaces;

    public enum TileFormat
    {
        TileStdImg = 1,
        TileZipedStdImg = 2,
        TileZiped8BitBmp = 3,
        TileZipedShortHeight = 4,
        TileZipedOverlayData = 5,
        TileGazData = 6,
    }
    public enum MapDatum
    {
        NatGridUK = 1,
        OSGB = 2,
        OSGBLatLon = 3,
        WGS84 = 4,
        OSI = 5,
        OSGB2 = 6,
        OSILatLon = 7,
        Lambert93 = 8,
        UTM = 9,
        NatGridIreland = 10,
        SpherMerc = 11
    }

}
