using System;
using System.Globalization;
using OMN2.Models;
using Xamarin.Forms;

namespace OMN3.Converters.StyleManager
{
    /// <summary>
    /// A line style and its index in the style manager's line style picker.
    /// </summary>
    public class LineStyleToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is LineStyle style ? MelvatraStyleManager.LineStylesObs.IndexOf(style) : -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var styles = MelvatraStyleManager.LineStylesObs;
            return value is int index && index >= 0 && index < styles.Count ? styles[index] : null;
        }
    }

    /// <summary>
    /// A waypoint style and its index in the style manager's waypoint style picker.
    /// </summary>
    public class WpStyleToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is WpStyle style ? MelvatraStyleManager.WpStylesObs.IndexOf(style) : -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var styles = MelvatraStyleManager.WpStylesObs;
            return value is int index && index >= 0 && index < styles.Count ? styles[index] : null;
        }
    }
}
