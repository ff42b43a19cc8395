namespace OMN2.ViewModels
{
    /// <summary>
    /// One row of the statistics panels: the figure's heading and its formatted value.
    /// </summary>
    public class StatsCols
    {
        public StatsCols(string aStatHeading, string aStatValue)
        {
            StatHeading = aStatHeading;
            StatValue = aStatValue;
        }

        public string StatHeading { get; }

        public string StatValue { get; }
    }
}
