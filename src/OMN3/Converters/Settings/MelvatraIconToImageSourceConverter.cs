using System;
using System.Globalization;
using System.IO;
using OMN3.Services;
using Xamarin.Forms;

namespace OMN3.Converters.Settings
{
    /// <summary>
    /// An icon's loaded PNG bytes as an image; an icon whose bytes are not loaded, or no icon,
    /// gives no image.
    /// </summary>
    public class MelvatraIconToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = (value as MelvatraIcon)?.GetBytes();
            if (bytes == null || bytes.Length == 0)
                return null;
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
