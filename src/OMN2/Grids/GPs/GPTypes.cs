/*
 * Shared grid-point types: enums naming coordinate systems, and the IGP contract that every grid
 * point meets. GPDatum and enGridType list mostly the same systems under different numbers, so a
 * value must be mapped by name, never cast from one enum to the other. IGP gives x, y and height
 * values, text formatting of the whole point or each axis, binary save and load through
 * CustomSaveToStream and CustomLoadFromStream, cloning, equality checks, and conversion. ObjType
 * holds the numbers written for each point class.
 */
using System.IO;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Numbered from 1. For example, OSGB is 2 here but 1 in enGridType, and WGS84 is 4 here but 6
    /// there.
    /// </summary>
    public enum GPDatum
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

    public enum GPHeightUnit
    {
        Metres,
        MetresL,
        Feet,
        FeetL
    }

    /// <summary>
    /// Numbered from 0, with none set apart at 99. OSINatGrid has no matching GPDatum member.
    /// </summary>
    public enum enGridType
    {
        NatGridUK = 0,
        OSGB = 1,
        OSGBLatLon = 2,
        OSI = 3,
        OSILatLon = 4,
        OSINatGrid = 5,
        WGS84 = 6,
        UTM = 7,
        Lambert93 = 8,
        SpherMerc = 9,
        NatGridIreland = 10,
        none = 99
    }

    /// <summary>
    /// T is limited to reference types; IGP fixes it to IGPElement, so Save returns an element.
    /// </summary>
    public interface IPersistObject<T> where T : class
    {
        T Save();
    }

    public interface IGP : IPersistObject<IGPElement>
    {
        string GridType { get; }

        double heightValue { get; set; }

        double xValue { get; set; }

        double yValue { get; set; }

        int objTypeValue { get; }

        enGridType iGridType { get; }

        void CustomSaveToStream(BinaryWriter aWriter);

        void CustomLoadFromStream(BinaryReader aReader);

        string ToString(int aPrecision, bool aSpaces = true);

        string Easting(bool aConvert = true);

        string Northing(bool aConvert = true);

        string ToStringUnit();

        IGP Clone();

        bool Equals(IGP gp);

        bool Equals(double x, double y, double height);

        GPDatum Datum();

        IGP ConvertToGeneric(ref IGP targetPoint);
    }

    /// <summary>
    /// The stored type numbers of the grid points (objTypeValue / ObjType), from 101; GP reads
    /// them back to pick the point class. 110 is an Irish grid point in the IFF layout, which
    /// loads as an OSINatGrid point.
    /// </summary>
    public enum ObjType
    {
        gpNatGridUK = 101,
        gpOSGB = 102,
        gpOSGBLatLon = 103,
        gpWGS84 = 104,
        gpOSI = 105,
        gpOSILatLon = 106,
        gpOSINatGrid = 107,
        gpLambert93 = 108,
        gpUTM = 109,
        gpOSINatGridIFF = 110,
        gpSpherMerc = 111
    }
}
