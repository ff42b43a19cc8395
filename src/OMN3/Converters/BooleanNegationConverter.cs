using System;
using System.Globalization;
using Xamarin.Forms;

namespace OMN3.Converters
{
    /// <summary>
    /// Turns true into false and back; a value that is not a bool gives true.
    /// </summary>
    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
