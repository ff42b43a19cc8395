using System;
using System.Globalization;
using OMN2.Grids.GPs;
using Xamarin.Forms;

namespace OMN3.Converters.DataExplorer
{
    /// <summary>
    /// A WGS84 position as its latitude and longitude text.
    /// </summary>
    public class WGS84ToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any other type shows as empty text instead of failing the binding.
            return (value as GPGrid_WGS84)?.ToString() ?? "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException();
        }
    }
}
