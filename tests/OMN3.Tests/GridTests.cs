using System;
using OMN2.Grids.GPs;
using OMN3Core.Helpers;
using Xunit;

namespace OMN3.Tests
{
    public class GridTests
    {
        static double Dms(int d, int m, double s) => d + m / 60.0 + s / 3600.0;

        [Fact]
        public void Wgs84ToOsgbMatchesOrdnanceSurveyWorkedExample()
        {
            // Ordnance Survey's worked example (Caister water tower): ETRS89/WGS84
            // 52°39'28.8282"N 1°42'57.8663"E, 108.05 m -> OSGB36 E 651409.9, N 313177.3.
            // The 7-parameter Helmert shift is good to a few metres.
            double lat = Dms(52, 39, 28.8282) * Math.PI / 180, lon = Dms(1, 42, 57.8663) * Math.PI / 180, h = 108.05;
            new GridConversion().WGS84ToOSGB(out double east, out double north, out _, ref lat, ref lon, ref h);
            Assert.InRange(east, 651409.9 - 5, 651409.9 + 5);
            Assert.InRange(north, 313177.3 - 5, 313177.3 + 5);
        }

        [Fact]
        public void NationalGridReferenceGoesToWgs84AndBack()
        {
            // The same published point, typed as a lettered reference as on the Grid Ref page.
            var gp = new GP(new GPGrid_OSGB("TG 51409 13177"));
            gp.ConvertTo(GPDatum.WGS84);
            Assert.InRange(gp.yValue, Dms(52, 39, 28.8282) - 0.0001, Dms(52, 39, 28.8282) + 0.0001);
            Assert.InRange(gp.xValue, Dms(1, 42, 57.8663) - 0.0001, Dms(1, 42, 57.8663) + 0.0001);

            gp.ConvertTo(GPDatum.NatGridUK);
            Assert.InRange(gp.xValue, 651408.5, 651409.5);
            Assert.InRange(gp.yValue, 313176.5, 313177.5);

            // A height goes to the grid and comes back as it was.
            var high = new GP(new GPGrid_WGS84(Dms(52, 39, 28.8282), Dms(1, 42, 57.8663), 108.05));
            high.ConvertTo(GPDatum.NatGridUK);
            high.ConvertTo(GPDatum.WGS84);
            Assert.InRange(high.heightValue, 108.0, 108.1);
        }

        [Fact]
        public void IrishGridPointLiesInDublinAndComesBack()
        {
            // Irish grid O 15904 34671 is central Dublin (about 53.3498 N, 6.2603 W).
            var gp = new GP(new GPGrid_OSINatGrid(315904, 234671));
            gp.ConvertTo(GPDatum.WGS84);
            Assert.InRange(gp.yValue, 53.3497, 53.3500);
            Assert.InRange(gp.xValue, -6.2605, -6.2601);

            gp.ConvertTo(GPDatum.NatGridIreland);
            Assert.InRange(gp.xValue, 315903.5, 315904.5);
            Assert.InRange(gp.yValue, 234670.5, 234671.5);
        }

        [Fact]
        public void UtmMatchesAPublishedZone32Point()
        {
            // 51.2 N 7.5 E is 32U 395201.31 E 5673135.24 N.
            var gp = new GP(new GPGrid_WGS84(51.2, 7.5));
            gp.ConvertTo(GPDatum.UTM);
            var utm = (GPGrid_UTM)gp.coordinatePoint;
            Assert.Equal(32, utm.Zone);
            Assert.True(utm.IsNorth);
            Assert.InRange(utm.xValue, 395201.31 - 0.5, 395201.31 + 0.5);
            Assert.InRange(utm.yValue, 5673135.24 - 0.5, 5673135.24 + 0.5);

            // An OS latitude/longitude (Go To on a UTM map) reaches UTM too, a datum shift away.
            var os = new GP(new GPGrid_OSGBLatLon(51.2, 7.5));
            os.ConvertTo(GPDatum.UTM);
            Assert.Equal(32, ((GPGrid_UTM)os.coordinatePoint).Zone);
            Assert.InRange(os.xValue, 395201.31 - 1000, 395201.31 + 1000);
        }

        [Fact]
        public void DegreesMinutesSecondsAreParsedAndNonsenseIsRefused()
        {
            const string text = "51°30'36\"N 0°07'39\"W";
            Assert.True(CoordinateParser.IsValid(text));
            Assert.True(CoordinateParser.UseSeconds(text));
            var c = CoordinateParser.GetCoordinate(text);
            Assert.Equal(51, c.LatitudDegrees);
            Assert.Equal(30, c.LatitudMinutes);
            Assert.Equal(36, c.LatitudSeconds);
            Assert.Equal(7, c.LongitudMinutes);
            Assert.Equal(LongitudLocation.West, c.LonLocation);
            // West turns the degrees negative, as Go To does, and 0° stays west of Greenwich.
            var osgb = new GPGrid_OSGBLatLon(c.LatitudDegrees, c.LatitudMinutes, c.LatitudSeconds, -c.LongitudDegrees, c.LongitudMinutes, c.LongitudSeconds);
            Assert.InRange(osgb.longitudeValue, -0.1276, -0.1274);

            Assert.False(CoordinateParser.IsValid("north of the river"));
        }

        [Fact]
        public void InvalidNationalGridReferenceIsRefused()
        {
            // "XZ" is no 100 km square of the British grid; an odd digit count has no easting/northing split.
            Assert.False(TransformOS.OSGBToNatGridUK(out _, out _, "XZ 123 456", 400000, 300000));
            Assert.False(TransformOS.OSGBToNatGridUK(out _, out _, "TG 12345 1234", 400000, 300000));
            Assert.True(TransformOS.OSGBToNatGridUK(out double e, out double n, "TG 51409 13177", 400000, 300000));
            Assert.Equal(651409, e);
            Assert.Equal(313177, n);
        }
    }
}
