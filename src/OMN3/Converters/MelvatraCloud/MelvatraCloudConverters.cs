using System;
using System.Globalization;
using OMN2Core.GPX;
using OMN3.ViewModels;
using Xamarin.Forms;

namespace OMN3.Converters.MelvatraCloud
{
    /// <summary>
    /// True for a file row of the routes, tracks and waypoints list.
    /// </summary>
    public class GpxFileToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is GpxFile;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// True for a folder row of the routes, tracks and waypoints list.
    /// </summary>
    public class GpxFolderToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is GpxFolder;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The name shown for a row of the routes, tracks and waypoints list: folder name, file name,
    /// or the name of a waypoints collection, route or track of an open file.
    /// </summary>
    public class MelvatraCloudNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case GpxFolder folder: return folder.Name ?? "";
                case GpxFile file: return file.FileName ?? "";
                case TreeViewItemBase item: return item.name ?? "";
                default: return value?.ToString() ?? "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
