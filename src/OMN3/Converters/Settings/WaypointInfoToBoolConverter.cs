using System;
using System.Globalization;
using OMN3.ViewModels;
using Xamarin.Forms;

namespace OMN3.Converters.Settings
{
    /// <summary>
    /// Whether a waypoint information column, given by its label, is shown: its flag in the
    /// settings, in the order of the GPX editor's columns.
    /// </summary>
    public class WaypointInfoToBoolConverter : IValueConverter
    {
        private static readonly string[] Keys = new GEGridViewModel()._allKeys;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = Array.IndexOf(Keys, value as string);
            var visible = OMN3.Util.StaticSettings.ColVisible;
            return index >= 0 && visible != null && index < visible.Length && visible[index];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
