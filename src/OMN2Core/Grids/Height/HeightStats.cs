/*
 * Estimates the three-dimensional length between two waypoints, together with their height range
 * and total climb and descent. It takes the flat ellipsoidal distance from
 * Vincenty.vincentyFormula and reads terrain heights through HeightsAccesor. For short distances
 * it uses only the two endpoint heights. Otherwise it walks from the first point in equal steps
 * with destinationPointByVincenty and adds up the sloped length of each step.
 */
using System;
using System.Threading.Tasks;
using OMN2;
using OMN3.Map;
using OMN2.Grids.GPs;
using OMN2.Grids.Height;
using OMN2Core.Grids;
using OMN2.Map;

namespace OMN2Core.Grids.Height
{
    static public class HeightStats
    {
        /// <summary>
        /// Returns null when either waypoint is null or when an endpoint height is unavailable. A
        /// negative-infinity height is treated as no data.
        /// </summary>
        static public async Task<omn3Functions.Shared.Suppot.Grids.Height.SampledDistance3DResult> SampledDistance3D(Waypoint gp, Waypoint gp2)
        {
            omn3Functions.Shared.Suppot.Grids.Height.SampledDistance3DResult sampledDistance3DResult = new omn3Functions.Shared.Suppot.Grids.Height.SampledDistance3DResult();
            if (gp == null || gp2 == null)
            {
                return null;
            }

            double initialBearing = 0;
            double Alpha2 = 0;
            // Waypoint coordinates are passed with yValue as latitude and xValue as longitude, in
            // degrees. The distance comes back in metres.
            double distance = Vincenty.vincentyFormula(gp.wgs84.yValue, gp.wgs84.xValue, gp2.wgs84.yValue, gp2.wgs84.xValue,
                ref initialBearing, ref Alpha2);

            double tTotalAscend = 0;
            double tTotalDescend = 0;


            // Aims for one sample per 25 m and caps the count at 2000. For example, 1000 m gives
            // 40 samples and 100 km gives 2000 samples about 50 m apart. Convert.ToInt32 rounds,
            // so 37 m gives 1 and takes the endpoint branch. A NaN distance makes it throw
            // OverflowException.
            int TotalPoints = Math.Min(Convert.ToInt32(distance / 25), 2000);
            if ((distance < 25) || (TotalPoints < 2))
            {
                double? tH11 = await HeightsAccesor.GetHeight(gp);
                if (!tH11.HasValue)
                {
                    return null;
                }
                double? tC = tH11;
                double tH1 = (double)tC;

                double? tH22 = await HeightsAccesor.GetHeight(gp2);
                if (!tH22.HasValue)
                {
                    return null;
                }
                tC = tH22;
                double tH2 = (double)tC;

                // Without both endpoint heights, only the flat distance is reported.
                if (Double.IsNegativeInfinity(tH2) || Double.IsNegativeInfinity(tH1))
                {
                    sampledDistance3DResult.SetTotalDistance3D(distance);
                    return sampledDistance3DResult;
                }
                // The endpoint branch uses Pythagoras. For example, 20 m flat with a 15 m height
                // change gives 25 m.
                double a2 = Math.Pow(distance, 2);
                double b2 = Math.Pow(Math.Abs(tH2 - tH1), 2);
                sampledDistance3DResult.SetMinHeight(Math.Min(tH1, tH2));
                sampledDistance3DResult.SetMaxHeight(Math.Max(tH1, tH2));
                if (tH2 > tH1)
                {
                    tTotalAscend = tH2 - tH1;
                }
                if (tH2 < tH1)
                {
                    tTotalDescend = tH1 - tH2;
                }
                sampledDistance3DResult.SetTotalAscend(tTotalAscend);
                sampledDistance3DResult.SetTotalDescend(tTotalDescend);
                // When both ends are at almost the same height, the 3D distance is set to the
                // flat distance.
                if (Math.Abs(tH2 - tH1) < 0.0001)
                {
                    sampledDistance3DResult.SetTotalDistance3D(distance);
                    return sampledDistance3DResult;
                }
                sampledDistance3DResult.SetTotalDistance3D(Math.Sqrt(a2 + b2));
                return sampledDistance3DResult;
            }


            // Each step covers an equal share of the flat distance, and the last step lands at the
            // full distance from gp.
            double sampleFlatDistance = distance / TotalPoints;
            double? tempLastHeight = await HeightsAccesor.GetHeight(gp);
            if (!tempLastHeight.HasValue)
            {
                return null;
            }
            double? tC1 = tempLastHeight;
            double lastHeight = (double)tC1;

            double totalDistance3D = 0;
            sampledDistance3DResult.SetMinHeight(lastHeight);
            sampledDistance3DResult.SetMaxHeight(lastHeight);
            // Each step starts from the previous sample point and keeps Alpha2, the bearing
            // returned in vincentyFormula's final-bearing slot.
            GP tLastGPInGrid = new GP(gp.wgs84);
            for (int i = 0; i < TotalPoints; i++)
            {
                GP gp1_WGS84 = Vincenty.destinationPointByVincenty(tLastGPInGrid.yValue, tLastGPInGrid.xValue, Alpha2, sampleFlatDistance);
                double? tTempH = await HeightsAccesor.GetHeight(new wgs84Pt(gp1_WGS84.xValue, gp1_WGS84.yValue));

                tC1 = tTempH;
                // A missing sample height becomes negative infinity so that the checks below can
                // recognise it.
                double tH = (tC1.HasValue) ? tC1.GetValueOrDefault() : double.NegativeInfinity;
                sampledDistance3DResult.SetMinHeight(Math.Min(sampledDistance3DResult.GetMinHeight().Value, tH));
                sampledDistance3DResult.SetMaxHeight(Math.Max(sampledDistance3DResult.GetMaxHeight().Value, tH));
                tLastGPInGrid = gp1_WGS84;

                double tPointD = sampleFlatDistance;
                // A step counts as sloped only when both of its heights are known. Otherwise only
                // its flat length is added.
                if (lastHeight != double.NegativeInfinity && tH != double.NegativeInfinity)
                {
                    double a = Math.Pow(sampleFlatDistance, 2);
                    double b = Math.Pow(Math.Abs(lastHeight - tH), 2);
                    tPointD = Math.Sqrt(a + b);
                }
                totalDistance3D = totalDistance3D + tPointD;
                if (lastHeight != double.NegativeInfinity)
                {
                    // A missing height is replaced by the last known one, so a gap adds no climb,
                    // and the last known height carries forward to the next step.
                    if (tH == double.NegativeInfinity)
                    {
                        tH = lastHeight;
                    }
                    if (tH > lastHeight)
                    {
                        tTotalAscend = tTotalAscend + (tH - lastHeight);
                    }
                    if (tH < lastHeight)
                    {
                        tTotalDescend = tTotalDescend + (lastHeight - tH);
                    }
                }
                lastHeight = tH;
            }
            sampledDistance3DResult.SetTotalAscend(tTotalAscend);
            sampledDistance3DResult.SetTotalDescend(tTotalDescend);
            sampledDistance3DResult.SetTotalDistance3D(totalDistance3D);
            return sampledDistance3DResult;
        }
    }
}
