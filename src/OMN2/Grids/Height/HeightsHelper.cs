/*
 * Gives a terrain height at a position inside one height tile of 1201 by 1201 signed 16-bit
 * samples, stored high byte first. The position comes as two fractions of the tile's extent. The
 * four surrounding samples are blended bilinearly, and a void sample is replaced by the nearest
 * valid one in its row. The file overload reads the whole tile into memory and passes the bytes to
 * the same routine.
 */
using System;
using System.IO;
using System.Linq;


namespace OMN2.Grids.Height
{
    public static class HeightsHelper
    {
        
        public static double Interpolate(string filename, double latOffset, double longOffset)
        {
            // opening file is quite expensive, read complete content into memory
            var content = File.ReadAllBytes(filename);
            return Interpolate(latOffset, longOffset, content);
        }

        /// <summary>
        /// The offsets become fractional grid indices: latOffset 0.5 and longOffset 0.2501 give
        /// 600.0 and 300.12, so indexLat 600 with latFactor 0, and indexLong 300 with longFactor
        /// 0.12. Offsets from 0 up to but not including 1 keep each index and its +1 neighbour
        /// within 0 to 1200, and content must then hold 1201 x 1201 x 2 = 2,884,802 bytes.
        /// </summary>
        public static double Interpolate(double latOffset, double longOffset, byte[] content)
        {
            // NASA 3" model are 1201 * 1201 values like:
            // N50E003.hgt
            // all values as 2 bytes big indian (small one first)
            int size = 1201;
            int sizeMinusOne = (size - 1);

            int indexLat = (int)Math.Floor((sizeMinusOne) * latOffset);
            int indexLong = (int)Math.Floor((sizeMinusOne) * longOffset);

            double latFactor = ((sizeMinusOne) * latOffset) - indexLat;
            double longFactor = (((sizeMinusOne) * longOffset) - indexLong);

            // a1 blends along latitude at indexLong and a2 at indexLong + 1; the next line blends
            // the two along longitude.
            double a1 = (1-latFactor) * Interpolate(content, size, indexLat, indexLong) + latFactor * Interpolate(content, size, indexLat + 1, indexLong);
            double a2 = (1 - latFactor) * Interpolate(content, size, indexLat, indexLong+1) + latFactor * Interpolate(content, size, indexLat + 1, indexLong+1);
            var altitude = (1 - longFactor) * a1 + longFactor * a2;
            return altitude;
            
            }

        private static double Interpolate(byte[] content, int size, int indexLat, int indexLong)
        {
            // Each sample takes two bytes and each row holds size samples, so row 600, column 300
            // starts at byte 2 x (600 x 1201 + 300) = 1,441,800.
            int absIndex = 2 * (indexLat * size + indexLong);

            // A high byte of 0x80 marks a void. The search looks left along the same row first,
            // then right, and uses the first sample whose high byte is not 0x80.
            if (content[absIndex] == 0x80) // void(NASA_VOID)
            {
                int startOfLine = 2 * (indexLat * size);
                for (int i = absIndex - 2; i >= startOfLine; i -= 2)
                {
                    if (content[i] != 0x80)
                        return ToLittleIndian(content[i], content[i + 1]);
                }

                // Offset of the last sample in the row, so the rightward search never crosses into
                // the next row.
                int endOfLine = 2 * ((indexLat + 1) * size - 1);
                for (int i = absIndex + 2; i <= endOfLine; i += 2)
                {
                    if (content[i] != 0x80)
                        return ToLittleIndian(content[i], content[i + 1]);
                }

                // Reached only when every sample in the row has a void high byte.
                throw new Exception("Void lines in nasa data!");
            }
            return ToLittleIndian(content[absIndex], content[absIndex + 1]);
        }

        /// <summary>
        /// Puts the low byte first for BitConverter, which reads in the machine's byte order; on a
        /// little-endian machine, bytes 0x01, 0x2C give 300 and 0xFF, 0xFE give -2.
        /// </summary>
        private static int ToLittleIndian(byte a, byte b)
        {
            // WinPhone has no BitConvert.ToInt16(byte[] data, index) so convert the values to little indian
            var littleIndian = new[] { b, a };
            return BitConverter.ToInt16(littleIndian, 0);
        }
        
       
        /// <summary>
        /// parses the coordinate values from the file name 
        /// </summary>
        /// <param name="filenam">filenam has the format [N|S]DD[E|W]DDD</param>
        /// <returns>a tuple with (lon, lat)</returns>
        private static Tuple<float, float> ParseCoord(string filenam)
        {
            // "N50E003" gives (3, 50), and "s12w045" gives (-45, -12) after upper-casing. A name
            // of another length, another letter in the first or fourth place, or digits that do
            // not parse throws ArgumentException.
            var segments = filenam.ToUpper().ToArray();
            if (segments.Length != 7)
                throw new ArgumentException(String.Format("Invalid filenam : {0}, this is not a valid height file name", filenam));

            int aSign = 0;
            if (segments[0] == 'S')
            {
                aSign = -1;
            }
            else if (segments[0] == 'N')
            {
                aSign = 1;
            }
            else
            {
                throw new ArgumentException(String.Format("Invalid filenam : {0}, this is not a valid height file name", filenam));
            }

            int bSign = 0;
            if (segments[3] == 'E')
            {
                bSign = 1;
            }
            else if (segments[3] == 'W')
            {
                bSign = -1;
            }
            else
            {
                throw new ArgumentException(String.Format("Invalid filenam : {0}, this is not a valid height file name", filenam));
            }

            int latDeg;
            int longDeg;

            var latDegString = segments[1].ToString() + segments[2].ToString();
            var longDegString = segments[4].ToString() + segments[5].ToString() + segments[6].ToString();

            if (!(Int32.TryParse(latDegString, out latDeg) && Int32.TryParse(longDegString, out longDeg)))
                throw new ArgumentException(String.Format("Invalid filenam : {0}, this is not a valid height file name", filenam));

            return Tuple.Create((float)(bSign * longDeg), (float)(aSign * latDeg));
        }
    }
}
