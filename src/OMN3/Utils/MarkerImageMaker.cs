namespace OMN3
{
    /// <summary>
    /// Helpers for drawing map marker images, imported with "using static" by the styles and icons
    /// settings page; the page uses none of them.
    /// </summary>
    public static class MarkerImageMaker
    {
    }
}
