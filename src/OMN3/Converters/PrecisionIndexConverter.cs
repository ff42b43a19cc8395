using System;
using System.Globalization;
using Xamarin.Forms;

namespace OMN3.Converters
{
    /// <summary>
    /// A precision choice of the grid reference pages ("100 Kilometres" to "1 Metre") and its
    /// index in their pickers; an unknown choice gives -1.
    /// </summary>
    public class PrecisionIndexConverter : IValueConverter
    {
        private static readonly string[] Precisions = { "100 Kilometres", "10 Kilometres", "1 Kilometre", "100 Metres", "10 Metres", "1 Metre" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Array.IndexOf(Precisions, value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int index && index >= 0 && index < Precisions.Length ? Precisions[index] : null;
        }
    }
}
