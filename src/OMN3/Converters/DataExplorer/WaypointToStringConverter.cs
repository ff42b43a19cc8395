using System;
using System.Globalization;
using System.Reflection;
using OMN2.Map;
using OMN3.ViewModels;
using Xamarin.Forms;

namespace OMN3.Converters.DataExplorer
{
    /// <summary>
    /// One line of the waypoint details page: the value bound is the item's label ("Name",
    /// "Distance" and so on) and the parameter the waypoint; the label is followed by the value of
    /// the waypoint property the GPX editor grid shows in that column.
    /// </summary>
    public class WaypointToStringConverter : IValueConverter
    {
        private static readonly GEGridViewModel Columns = new GEGridViewModel();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var label = value as string;
            if (label == null || !(parameter is Waypoint waypoint))
                return label ?? "";

            int index = Array.IndexOf(Columns._allKeys, label);
            if (index < 0 || index >= Columns._allMappings.Length)
                return label;

            var property = typeof(Waypoint).GetProperty(Columns._allMappings[index], BindingFlags.Public | BindingFlags.Instance);
            var text = System.Convert.ToString(property?.GetValue(waypoint), culture ?? CultureInfo.CurrentCulture);
            return label + ": " + (text ?? "");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
