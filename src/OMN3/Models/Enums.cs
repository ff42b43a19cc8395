namespace OMN3
{
    /// <summary>
    /// Holder of the app's shared enumerations, imported with "using static" by the GPX manager
    /// items; none of its callers use a member yet.
    /// </summary>
    public static class Enums
    {
    }
}
