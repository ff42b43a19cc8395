namespace OMN3Core.Helpers
{
    /// <summary>
    /// A latitude and longitude as typed or shown: degrees, minutes and seconds of each, and the
    /// hemispheres. CoordinateParser fills the parts as magnitudes with the hemisphere in
    /// LatLocation and LonLocation. When the text gave a fraction, it stays in the last part
    /// given (decimal degrees, or degrees and decimal minutes) and the parts after it are 0.
    /// </summary>
    public class Coordinate
    {
        public double LatitudDegrees { get; set; }
        public double LatitudMinutes { get; set; }
        public double LatitudSeconds { get; set; }
        public double LongitudDegrees { get; set; }
        public double LongitudMinutes { get; set; }
        public double LongitudSeconds { get; set; }

        public LatitudLocation LatLocation { get; set; } = LatitudLocation.None;
        public LongitudLocation LonLocation { get; set; } = LongitudLocation.None;
    }
}
