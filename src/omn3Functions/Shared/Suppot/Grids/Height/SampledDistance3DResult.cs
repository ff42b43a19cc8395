namespace omn3Functions.Shared.Suppot.Grids.Height
{
    /// <summary>
    /// What HeightStats.SampledDistance3D measured between two points: the length over the
    /// terrain in metres, the lowest and highest height sampled and the total climb and drop.
    /// A part that was not measured stays null.
    /// </summary>
    public class SampledDistance3DResult
    {
        private double? _totalDistance3D;
        private double? _minHeight;
        private double? _maxHeight;
        private double? _totalAscend;
        private double? _totalDescend;

        public double? GetTotalDistance3D()
        {
            return _totalDistance3D;
        }

        public void SetTotalDistance3D(double aDistance)
        {
            _totalDistance3D = aDistance;
        }

        public double? GetMinHeight()
        {
            return _minHeight;
        }

        public void SetMinHeight(double aHeight)
        {
            _minHeight = aHeight;
        }

        public double? GetMaxHeight()
        {
            return _maxHeight;
        }

        public void SetMaxHeight(double aHeight)
        {
            _maxHeight = aHeight;
        }

        public double? GetTotalAscend()
        {
            return _totalAscend;
        }

        public void SetTotalAscend(double aAscend)
        {
            _totalAscend = aAscend;
        }

        public double? GetTotalDescend()
        {
            return _totalDescend;
        }

        public void SetTotalDescend(double aDescend)
        {
            _totalDescend = aDescend;
        }
    }
}
