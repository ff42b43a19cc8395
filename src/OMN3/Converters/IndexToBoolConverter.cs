using System;
using System.Globalization;
using Xamarin.Forms;

namespace OMN3.Converters
{
    /// <summary>
    /// True when a picker index equals the index given as parameter; without a parameter, when
    /// anything is picked. Back, true gives the parameter's index.
    /// </summary>
    public class IndexToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int index))
                return false;
            if (parameter == null)
                return index >= 0;
            return index == System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b && b && parameter != null)
                return System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);
            return -1;
        }
    }
}
