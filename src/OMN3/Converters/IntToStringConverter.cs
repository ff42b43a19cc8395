using System;
using System.Globalization;
using Xamarin.Forms;

namespace OMN3.Converters
{
    /// <summary>
    /// A whole number as text for a picker of number strings, and the picked text back as a
    /// number; text that is not a number gives 0.
    /// </summary>
    public class IntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return int.TryParse(value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : 0;
        }
    }
}
