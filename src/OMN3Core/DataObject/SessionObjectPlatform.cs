/*
 * Platform a session object belongs to; NotSet, value 0, is the default.
 */
namespace OMN3Core.DataObject
{
    public enum SessionObjectPlatform
    {
        NotSet,
        Windows,
        macOS,
        iOS,
        Android
    }
}
