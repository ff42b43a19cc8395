namespace omn3Functions.Shared.Essentials.Extensions
{
    /// <summary>
    /// Shared Xamarin.Forms helper functions, imported with "using static" by the print panel;
    /// the panel calls none of them.
    /// </summary>
    public static class CommonStaticFunctionsXF
    {
    }
}
