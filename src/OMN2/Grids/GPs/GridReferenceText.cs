using System;
using System.Globalization;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Reads the text of a lettered grid reference, as the British ("TG 51409 13177") and Irish
    /// ("O 159 346") grids write it: the square's letters, then the easting and northing digits,
    /// either as two groups of equal length or as one run split in half. Each half is read from
    /// the left, so "159" is 15900 metres into the 100 km square.
    /// </summary>
    public static class GridReferenceText
    {
        public const double SquareSide = 100000.0;

        /// <summary>
        /// Splits the text into its letters and its easting and northing. With no more than five
        /// digits a side they are offsets in metres within the square (the south-west corner of
        /// the cell that precision gives); longer halves are only allowed without letters and are
        /// then whole eastings and northings. False for anything else: other characters, a letter
        /// count other than 0 or letterCount, an odd run of digits, halves of unequal length.
        /// </summary>
        public static bool TryParse(string text, int letterCount, out string letters, out double easting,
            out double northing, out int digitsPerAxis)
        {
            letters = "";
            easting = 0;
            northing = 0;
            digitsPerAxis = 0;

            if (string.IsNullOrWhiteSpace(text))
                return false;

            string s = text.Trim().ToUpperInvariant();
            int i = 0;
            while (i < s.Length && s[i] >= 'A' && s[i] <= 'Z')
                i++;
            letters = s.Substring(0, i);
            if (letters.Length != 0 && letters.Length != letterCount)
                return false;

            string[] groups = s.Substring(i).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string east, north;
            switch (groups.Length)
            {
                case 0:
                    // Letters alone give the square's south-west corner.
                    if (letters.Length == 0)
                        return false;
                    east = "";
                    north = "";
                    break;
                case 1:
                    if (groups[0].Length % 2 != 0)
                        return false;
                    east = groups[0].Substring(0, groups[0].Length / 2);
                    north = groups[0].Substring(groups[0].Length / 2);
                    break;
                case 2:
                    east = groups[0];
                    north = groups[1];
                    if (east.Length != north.Length)
                        return false;
                    break;
                default:
                    return false;
            }

            foreach (char c in east + north)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            digitsPerAxis = east.Length;
            if (digitsPerAxis > 7 || (digitsPerAxis > 5 && letters.Length > 0))
                return false;

            easting = ReadHalf(east);
            northing = ReadHalf(north);
            return true;
        }

        /// <summary>
        /// Adds to an offset within a square the whole squares that bring it nearest to the
        /// reference, keeping to squares 0 to squares - 1.
        /// </summary>
        public static double NearestTo(double offset, double reference, int squares)
        {
            double k = Math.Round((reference - offset) / SquareSide);
            k = Math.Max(0, Math.Min(squares - 1, k));
            return k * SquareSide + offset;
        }

        /// <summary>
        /// Up to five digits are right-padded with zeros to metres ("159" is 15900); longer runs are
        /// metres as they stand.
        /// </summary>
        static double ReadHalf(string digits)
        {
            if (digits.Length == 0)
                return 0;
            if (digits.Length <= 5)
                digits = digits.PadRight(5, '0');
            return double.Parse(digits, CultureInfo.InvariantCulture);
        }
    }
}
