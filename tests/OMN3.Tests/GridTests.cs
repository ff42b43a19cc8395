using System;
using OMN2.Grids.GPs;
using Xunit;

namespace OMN3.Tests
{
    public class GridTests
    {
        static double Dms(int d, int m, double s) => (d + m / 60.0 + s / 3600.0) * Math.PI / 180.0;

        [Fact]
        public void Wgs84ToOsgbMatchesOrdnanceSurveyWorkedExample()
        {
            // Ordnance Survey's worked example (Caister water tower): ETRS89/WGS84
            // 52°39'28.8282"N 1°42'57.8663"E, 108.05 m -> OSGB36 E 651409.9, N 313177.3.
            // The 7-parameter Helmert shift is good to a few metres.
            double lat = Dms(52, 39, 28.8282), lon = Dms(1, 42, 57.8663), h = 108.05;
            new GridConversion().WGS84ToOSGB(out double east, out double north, out _, ref lat, ref lon, ref h);
            Assert.InRange(east, 651409.9 - 5, 651409.9 + 5);
            Assert.InRange(north, 313177.3 - 5, 313177.3 + 5);
        }
    }
}
