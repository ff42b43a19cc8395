/*
 * Parameterless, synchronous callback signature for theme changes.
 */
namespace OMN3.ThemeResources
{
    public delegate void ThemeChangedDelegate();
}
