using System;
using System.Globalization;
using OMN3.ViewModels;
using Xamarin.Forms;

namespace OMN3.Converters.Settings
{
    /// <summary>
    /// An estimated-time profile as its name, the item shown by the profile picker.
    /// </summary>
    public class EstimatedTimeProfileToNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as EstimatedTime)?.Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
