/*
 * Hemisphere of a latitude or longitude, with None when neither applies.
 */
namespace OMN3Core.Helpers
{
    public enum LatitudLocation
    {
        North,
        South,
        None
    }

    public enum LongitudLocation
    {
        East,
        West,
        None
    }
}
