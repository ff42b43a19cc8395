using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using OMN3.ViewModels;
using Xamarin.Forms;

namespace OMN3.Converters
{
    /// <summary>
    /// The second line of a find result: the values of the columns named in the parameter,
    /// joined by ", ". The parameter is the column names run together ("TownCounty" gives the
    /// Town and County values), or a label whose text is such a name. A message row gives "".
    /// </summary>
    public class FindPlaceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var columns = parameter is Label label ? label.Text : parameter as string;
            if (string.IsNullOrEmpty(columns))
                return "";

            var values = Regex.Matches(columns, "[A-Z][a-z0-9]*")
                .Cast<Match>()
                .Select(m => FindRow.Value(value, m.Value))
                .Where(v => !string.IsNullOrEmpty(v));
            return string.Join(", ", values);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The title of a find result: its name, or the message of a message row.
    /// </summary>
    public class FindPlaceTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FindRow.Value(value, "Name");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Position and distance from the map centre of a find result.
    /// </summary>
    public class FindPlaceDetailConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parts = new[] { FindRow.Value(value, "Position"), FindRow.Value(value, "Distance") }
                .Where(v => !string.IsNullOrEmpty(v));
            return string.Join("  ", parts);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Only a place found has a Go button; the message rows do not.
    /// </summary>
    public class FindPlaceHasGoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IDictionary<string, object> row && row.ContainsKey("Lat") && row.ContainsKey("Lon");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Reads a column of a find result row: the rows are dynamic objects keyed by column, and
    /// message rows are RowPlaces.
    /// </summary>
    internal static class FindRow
    {
        public static string Value(object aRow, string aColumn)
        {
            if (aRow is IDictionary<string, object> row)
                return row.TryGetValue(aColumn, out var v) && v != null ? System.Convert.ToString(v, CultureInfo.CurrentCulture) : "";

            if (aRow is RowPlace place)
            {
                switch (aColumn)
                {
                    case "Name": return place.Name ?? "";
                    case "Position": return place.Position ?? "";
                    default: return "";
                }
            }
            return "";
        }
    }
}
