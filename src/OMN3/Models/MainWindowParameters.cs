namespace OMN3.Models
{
    /// <summary>
    ///     Serialized for use by public API, be very careful making changes to it.
    /// </summary>
    public class MainWindowParameters
    {
        /// <summary>
        /// Each field is saved as an element of the same name; a missing one reads as 0.
        /// </summary>
        public double Height;
        public double Width;
        public double Top;
        public double Left;
    }

}
