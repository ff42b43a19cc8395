/*
 * Map use categories and map package format versions.
 */
namespace VeldeLia
{
    public enum MapUse
    {
        PersonalUse,
        Business,
        Education
    }

    public enum PackageFormat
    {
        v06,
        v12,
        wgs84
    }
}
