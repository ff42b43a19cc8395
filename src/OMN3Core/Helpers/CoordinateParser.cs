using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace OMN3Core.Helpers
{
    /// <summary>
    /// Reads and writes a latitude and longitude typed as text. The latitude comes first unless
    /// the hemisphere letters say otherwise. Each of the two is degrees, degrees and minutes, or
    /// degrees, minutes and seconds; only its last part may have a decimal fraction, and the
    /// numbers may be separated by spaces, commas, ° ' " or : marks. The hemisphere is a letter
    /// N, S, E or W before or after each (both before or both after), or else a minus sign on the
    /// degrees for south or west. Examples: 52°39'28.83"N 1°42'57.87"E, N 52 39.48 W 1 42.96,
    /// 52.658 -1.716. Minutes and seconds are below 60, latitudes within 90° and longitudes within
    /// 180°; the decimal separator is always a point.
    /// </summary>
    public static class CoordinateParser
    {
        /// <summary>
        /// The coordinate in the text; text that is not a coordinate gives an empty one (every part
        /// 0, locations None), so check with IsValid.
        /// </summary>
        public static Coordinate GetCoordinate(string text)
        {
            return TryParse(text, out Coordinate coordinate, out _) ? coordinate : new Coordinate();
        }

        public static bool IsValid(string text)
        {
            return TryParse(text, out _, out _);
        }

        /// <summary>
        /// True for a valid coordinate that gives seconds for the latitude or the longitude.
        /// </summary>
        public static bool UseSeconds(string text)
        {
            return TryParse(text, out _, out bool hasSeconds) && hasSeconds;
        }

        /// <summary>
        /// True for a valid coordinate without seconds: decimal degrees, or degrees and (decimal)
        /// minutes, with any fraction kept in the last part given.
        /// </summary>
        public static bool UseFraction(string text)
        {
            return TryParse(text, out _, out bool hasSeconds) && !hasSeconds;
        }

        /// <summary>
        /// Writes the coordinate as GetCoordinate reads it, such as 52°39'29"N 1°42'58"W: the
        /// magnitudes of the parts, minutes only when minutes or seconds are not 0, seconds only
        /// when not 0, and the hemisphere from the location or, failing that, from a negative part.
        /// </summary>
        public static string GetCoordinateString(Coordinate coordinate)
        {
            bool south = coordinate.LatLocation == LatitudLocation.South ||
                         (coordinate.LatLocation == LatitudLocation.None &&
                          (coordinate.LatitudDegrees < 0 || coordinate.LatitudMinutes < 0 || coordinate.LatitudSeconds < 0));
            bool west = coordinate.LonLocation == LongitudLocation.West ||
                        (coordinate.LonLocation == LongitudLocation.None &&
                         (coordinate.LongitudDegrees < 0 || coordinate.LongitudMinutes < 0 || coordinate.LongitudSeconds < 0));

            return FormatAngle(coordinate.LatitudDegrees, coordinate.LatitudMinutes, coordinate.LatitudSeconds, south ? 'S' : 'N') +
                   " " +
                   FormatAngle(coordinate.LongitudDegrees, coordinate.LongitudMinutes, coordinate.LongitudSeconds, west ? 'W' : 'E');
        }

        static string FormatAngle(double degrees, double minutes, double seconds, char hemisphere)
        {
            var text = new StringBuilder();
            text.Append(Number(degrees)).Append('°');
            if (minutes != 0 || seconds != 0)
                text.Append(Number(minutes)).Append('\'');
            if (seconds != 0)
                text.Append(Number(seconds)).Append('"');
            text.Append(hemisphere);
            return text.ToString();
        }

        static string Number(double value)
        {
            return Math.Abs(value).ToString("0.######", CultureInfo.InvariantCulture);
        }

        #region Parsing

        /// <summary>
        /// One number or hemisphere letter of the text.
        /// </summary>
        struct Token
        {
            public char Letter;     // N, S, E or W; '\0' for a number
            public string Number;   // as typed, sign included
        }

        /// <summary>
        /// The parts of one angle as read.
        /// </summary>
        class Angle
        {
            public char Letter;
            public readonly List<string> Numbers = new List<string>();
        }

        static bool TryParse(string text, out Coordinate coordinate, out bool hasSeconds)
        {
            coordinate = null;
            hasSeconds = false;

            if (!Tokenize(text, out List<Token> tokens) || tokens.Count == 0)
                return false;
            if (!Group(tokens, out Angle first, out Angle second))
                return false;

            // Letters decide which is the latitude; without letters the latitude comes first.
            Angle latitude = first, longitude = second;
            if (first.Letter == 'E' || first.Letter == 'W')
            {
                latitude = second;
                longitude = first;
            }
            if ((latitude.Letter != '\0' && latitude.Letter != 'N' && latitude.Letter != 'S') ||
                (longitude.Letter != '\0' && longitude.Letter != 'E' && longitude.Letter != 'W'))
                return false;

            if (!ReadAngle(latitude, 90.0, out double[] lat, out bool latNegative) ||
                !ReadAngle(longitude, 180.0, out double[] lon, out bool lonNegative))
                return false;

            hasSeconds = latitude.Numbers.Count == 3 || longitude.Numbers.Count == 3;
            coordinate = new Coordinate
            {
                LatitudDegrees = lat[0],
                LatitudMinutes = lat[1],
                LatitudSeconds = lat[2],
                LongitudDegrees = lon[0],
                LongitudMinutes = lon[1],
                LongitudSeconds = lon[2],
                LatLocation = latitude.Letter == 'S' || latNegative ? LatitudLocation.South : LatitudLocation.North,
                LonLocation = longitude.Letter == 'W' || lonNegative ? LongitudLocation.West : LongitudLocation.East
            };
            return true;
        }

        /// <summary>
        /// Splits the text into numbers and hemisphere letters; false for any other character.
        /// </summary>
        static bool Tokenize(string text, out List<Token> tokens)
        {
            tokens = new List<Token>();
            if (string.IsNullOrWhiteSpace(text))
                return false;

            const string separators = " \t,;:°º˚'′’‘\"″”“";
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (separators.IndexOf(c) >= 0)
                {
                    i++;
                    continue;
                }

                char upper = char.ToUpperInvariant(c);
                if (upper == 'N' || upper == 'S' || upper == 'E' || upper == 'W')
                {
                    tokens.Add(new Token { Letter = upper });
                    i++;
                    continue;
                }

                if (char.IsDigit(c) || c == '.' || c == '-' || c == '+')
                {
                    int start = i;
                    if (c == '-' || c == '+')
                        i++;
                    int digits = 0, points = 0;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                    {
                        if (text[i] == '.') points++;
                        else digits++;
                        i++;
                    }
                    if (digits == 0 || points > 1)
                        return false;
                    tokens.Add(new Token { Number = text.Substring(start, i - start) });
                    continue;
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits the tokens into the two angles: by the letters when there are two (both before
        /// or both after their numbers), else into equal halves of one to three numbers.
        /// </summary>
        static bool Group(List<Token> tokens, out Angle first, out Angle second)
        {
            first = new Angle();
            second = new Angle();
            int letters = 0;
            foreach (Token t in tokens)
                if (t.Letter != '\0') letters++;

            if (letters == 0)
            {
                if (tokens.Count % 2 != 0 || tokens.Count > 6)
                    return false;
                for (int i = 0; i < tokens.Count; i++)
                    (i < tokens.Count / 2 ? first : second).Numbers.Add(tokens[i].Number);
                return true;
            }

            if (letters != 2)
                return false;

            bool lettersFirst = tokens[0].Letter != '\0';
            if (!lettersFirst && tokens[tokens.Count - 1].Letter == '\0')
                return false;

            Angle current = first;
            bool started = false;
            foreach (Token t in tokens)
            {
                if (t.Letter != '\0')
                {
                    if (lettersFirst)
                    {
                        current = started ? second : first;
                        started = true;
                        current.Letter = t.Letter;
                    }
                    else
                    {
                        current.Letter = t.Letter;
                        current = second;
                    }
                }
                else
                {
                    current.Numbers.Add(t.Number);
                }
            }
            return first.Numbers.Count > 0 && second.Numbers.Count > 0;
        }

        /// <summary>
        /// Reads one to three numbers as degrees, minutes and seconds (magnitudes) and checks them:
        /// a sign only on the degrees and only without a letter, a fraction only in the last part,
        /// minutes and seconds below 60, the whole within the limit.
        /// </summary>
        static bool ReadAngle(Angle angle, double limit, out double[] parts, out bool negative)
        {
            parts = new double[3];
            negative = false;
            if (angle.Numbers.Count < 1 || angle.Numbers.Count > 3)
                return false;

            for (int i = 0; i < angle.Numbers.Count; i++)
            {
                string number = angle.Numbers[i];
                bool signed = number[0] == '-' || number[0] == '+';
                if (signed && (i > 0 || angle.Letter != '\0'))
                    return false;
                if (number.IndexOf('.') >= 0 && i < angle.Numbers.Count - 1)
                    return false;

                double value = double.Parse(number, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture);
                if (i == 0 && number[0] == '-')
                    negative = true;
                parts[i] = Math.Abs(value);
                if (i > 0 && parts[i] >= 60.0)
                    return false;
            }

            double total = parts[0] + parts[1] / 60.0 + parts[2] / 3600.0;
            return total <= limit;
        }

        #endregion
    }
}
