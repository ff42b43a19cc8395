/*
 * Two enums for grids: a reference position (bottom-left, top-right or centre) and a set of
 * distance units.
 */
namespace OMN2.Grids
{
    public enum CornerCentre
    {
        BottomLeft,
        TopRight,
        Centre
    }

    public enum GDDistanceUnit
    {
        Metres,
        MetresL,
        Km,
        KmL,
        Feet,
        FeetL,
        Miles,
        MilesL,
        Cm
    }
}
