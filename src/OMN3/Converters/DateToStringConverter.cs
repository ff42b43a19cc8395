using System;
using System.Globalization;
using Xamarin.Forms;

namespace OMN3.Converters
{
    /// <summary>
    /// A date as day, month name and year, for example "5 March 2027"; no date gives "".
    /// </summary>
    public class DateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date && date != DateTime.MinValue)
                return date.ToString("d MMMM yyyy", culture ?? CultureInfo.CurrentCulture);
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
