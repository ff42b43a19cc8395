using System;
using System.Globalization;
using OMN3.Services;
using Xamarin.Forms;

namespace OMN3.Converters.IconManager
{
    /// <summary>
    /// True for a folder row of the icon manager, which shows the expand arrow.
    /// </summary>
    public class IconFolderToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is MelvatraIconFolder;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// True for an icon marked as a favourite.
    /// </summary>
    public class IconFavouriteToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is MelvatraIcon icon && icon.Favourite;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A folder's name or an icon's display name.
    /// </summary>
    public class IconManagerNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case MelvatraIconFolder folder: return folder.FolderName ?? "";
                case MelvatraIcon icon: return icon.DisplayName ?? "";
                default: return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
