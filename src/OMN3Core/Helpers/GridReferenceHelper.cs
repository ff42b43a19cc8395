using System;
using System.Globalization;

namespace OMN3Core.Helpers
{
    /// <summary>
    /// The precision choices of the grid reference pages ("100 Kilometres" down to "1 Metre") as
    /// a multiplier in metres and as a precision number: the count of digits of a lettered
    /// British reference, letters included, so 2 is the 100 km square alone and 12 is 1 m.
    /// </summary>
    public static class GridReferenceHelper
    {
        /// <summary>
        /// Metres of one unit of the precision: "100 Metres" gives 100, "10 Kilometres" 10000.
        /// Text that is not a number of metres or kilometres gives 0.
        /// </summary>
        public static long GetPrecisionMultiplier(string precision)
        {
            if (string.IsNullOrWhiteSpace(precision))
                return 0;

            string[] parts = precision.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || !long.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out long count))
                return 0;

            string unit = parts[1].ToLowerInvariant();
            if (unit == "metre" || unit == "metres" || unit == "m")
                return count;
            if (unit == "kilometre" || unit == "kilometres" || unit == "km")
                return count * 1000;
            return 0;
        }

        /// <summary>
        /// The choice for a precision number: 2 is "100 Kilometres", 8 "100 Metres", 12 "1 Metre".
        /// Odd numbers count as the even number below; numbers outside 2 to 12 are held to it.
        /// </summary>
        public static string GetPrecisionString(int precision)
        {
            int digits = Math.Max(0, Math.Min(5, precision / 2 - 1));
            long metres = 1;
            for (int i = digits; i < 5; i++)
                metres *= 10;

            if (metres >= 1000)
            {
                long km = metres / 1000;
                return km + (km == 1 ? " Kilometre" : " Kilometres");
            }
            return metres + (metres == 1 ? " Metre" : " Metres");
        }

        /// <summary>
        /// The precision number of a choice: "100 Metres" gives 8, "1 Metre" 12. A choice that is
        /// not a power of ten from 1 m to 100 km gives 0.
        /// </summary>
        public static int GetPrecisionValue(string precision)
        {
            long metres = GetPrecisionMultiplier(precision);
            int digits = 5;
            while (metres > 1 && metres % 10 == 0)
            {
                metres /= 10;
                digits--;
            }
            if (metres != 1 || digits < 0)
                return 0;
            return 2 + 2 * digits;
        }
    }
}
