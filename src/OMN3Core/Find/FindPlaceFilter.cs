/*
 * Categories a place search can be limited to.
 */
namespace OMN3Core.Find
{
    public enum FindPlaceFilter
    {
        Places,
        Roads,
        Postcodes,
        Grid
    }
}
