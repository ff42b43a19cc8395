/*
 * Lets height queries between two GP values be answered by delegates that are assigned at runtime.
 * Each extension method calls its delegate and copies the tuple into its out parameters. If the
 * delegate is still null, the method throws, so the handlers must be set before any of these
 * methods is called.
 */
using System;
using OMN2.Grids.GPs;

namespace OMN2.Grids.Height
{
    public static class HeightIOCHelper
    {
        /// <summary>
        /// Item1 of the returned tuple becomes MaxHeight and Item2 becomes MinHeight.
        /// </summary>
        public static Func<GP, GP, Tuple<double, double>> iocHandlerMaxMinHeight = null;
        /// <summary>
        /// Item1 of the returned tuple becomes totalAscend and Item2 becomes totalDescend.
        /// </summary>
        public static Func<GP, GP, Tuple<double, double>> iocHandlerAscendDescend = null;
        public static Func<GP, GP, double> iocHandlerSampledDistance3D = null;

        internal static void MaxMinHeightIOC(this GP gp, GP iGP, out double MaxHeight, out double MinHeight)
        {
            if(iocHandlerMaxMinHeight != null)
            {
                var result = iocHandlerMaxMinHeight(gp, iGP);
                MaxHeight = result.Item1;
                MinHeight = result.Item2;
                return;
            }
            throw new Exception("IOC Hanlder for heights issue");
        }

        internal static void AscendDescendIOC(this GP gp, GP iGP, out double totalAscend, out double totalDescend)
        {
            if (iocHandlerAscendDescend != null)
            {
                var result = iocHandlerAscendDescend(gp, iGP);
                totalAscend = result.Item1;
                totalDescend = result.Item2;
                return;
            }
            throw new Exception("IOC Hanlder for heights issue");
        }

        internal static double SampledDistance3DIOC(this GP gp, GP iGP)
        {
            if (iocHandlerSampledDistance3D != null)
            {
               return iocHandlerSampledDistance3D(gp, iGP);
            }
            throw new Exception("IOC Hanlder for SampledDistance3D issue");
        }
    }
}
