using System;
using System.Globalization;
using Xamarin.Forms;

namespace OMN3.Converters
{
    /// <summary>
    /// The latitude/longitude datum of the grid reference pages, "OSGB" or "WGS84", and its index
    /// in their datum pickers.
    /// </summary>
    public class LatLonDatumIndexConverter : IValueConverter
    {
        private static readonly string[] Datums = { "OSGB", "WGS84" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Another datum (UTM) is not in the pickers, which then stay as they are.
            var index = Array.IndexOf(Datums, value as string);
            return index >= 0 ? index : Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int index && index >= 0 && index < Datums.Length ? Datums[index] : null;
        }
    }
}
