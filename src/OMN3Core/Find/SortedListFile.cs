using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace OMN3Core.Find
{
    /// <summary>
    /// A gazetteer catalog (.gaz file) searched by the start of a place name without reading the
    /// whole file. The file is UTF-8 text, one place a line:
    /// <c>Name&lt;TAB&gt;Latitude&lt;TAB&gt;Longitude[&lt;TAB&gt;Column=Value]...</c>, latitude and
    /// longitude as WGS84 degrees written with a '.' decimal point, the lines sorted by name with
    /// ordinal, case-insensitive comparison (StringComparer.OrdinalIgnoreCase). The extra fields
    /// become the place's custom columns (for example County=Cumbria).
    /// </summary>
    public class SortedListFile : IDisposable
    {
        private readonly FileStream _stream;

        public SortedListFile(string aPath)
        {
            _stream = new FileStream(aPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Every place whose name starts with aNameBeginning, ignoring case, in file order. The
        /// result is read completely before returning, so the file may be closed afterwards.
        /// </summary>
        public IEnumerable<Place> FindPlace(string aNameBeginning)
        {
            var result = new List<Place>();
            if (string.IsNullOrWhiteSpace(aNameBeginning))
                return result;

            var prefix = aNameBeginning.Trim();

            // Smallest position whose next line has a name at or after the prefix.
            long lo = 0, hi = _stream.Length;
            while (lo < hi)
            {
                long mid = lo + (hi - lo) / 2;
                var line = ReadLineFrom(mid, out _);
                if (line == null || string.Compare(NameOf(line), prefix, StringComparison.OrdinalIgnoreCase) >= 0)
                    hi = mid;
                else
                    lo = mid + 1;
            }

            long position = lo;
            while (true)
            {
                var line = ReadLineFrom(position, out long next);
                if (line == null)
                    break;
                if (!NameOf(line).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    break;
                var place = Parse(line);
                if (place != null)
                    result.Add(place);
                position = next;
            }
            return result;
        }

        /// <summary>
        /// The first whole line that starts at or after aPosition (a line starts at 0 or just
        /// after a newline); null at the end of the file. aNext is where the line after it starts.
        /// </summary>
        private string ReadLineFrom(long aPosition, out long aNext)
        {
            aNext = _stream.Length;
            if (aPosition >= _stream.Length)
                return null;

            long start = aPosition;
            if (start > 0)
            {
                _stream.Position = start - 1;
                int b;
                while ((b = _stream.ReadByte()) != -1 && b != '\n')
                {
                }
                if (b == -1)
                    return null;
                start = _stream.Position;
            }
            else
            {
                _stream.Position = 0;
            }

            var bytes = new List<byte>();
            int c;
            while ((c = _stream.ReadByte()) != -1 && c != '\n')
                bytes.Add((byte)c);
            aNext = _stream.Position;

            if (bytes.Count == 0 && c == -1)
                return null;
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        private static string NameOf(string aLine)
        {
            int tab = aLine.IndexOf('\t');
            return tab < 0 ? aLine : aLine.Substring(0, tab);
        }

        private static Place Parse(string aLine)
        {
            var fields = aLine.Split('\t');
            if (fields.Length < 3)
                return null;
            if (!double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat) ||
                !double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
                return null;

            var place = new Place { Name = fields[0], Lat = lat, Lon = lon };
            for (int i = 3; i < fields.Length; i++)
            {
                int eq = fields[i].IndexOf('=');
                if (eq <= 0)
                    continue;
                place.CustomColumns.Add(new CustomColumn { Name = fields[i].Substring(0, eq), Value = fields[i].Substring(eq + 1) });
            }
            return place;
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
