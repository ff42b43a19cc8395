using System;
using System.Globalization;
using OMN3Core.Maps.MyMaps;
using Xamarin.Forms;

namespace OMN3.Converters.MyMaps
{
    /// <summary>
    /// A map's download or install status as the text shown in the map list; text is shown as it
    /// is.
    /// </summary>
    public class StatusInformationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The patterns are typed constants, so the boxed value must be a MapStatus or a
            // DownloadStatus, not just carry the same member name.
            switch (value)
            {
                case MapStatus.Downloadable: return "Available to download";
                case MapStatus.Installed: return "Installed";
                case MapStatus.Partial: return "Partly installed";
                // UnKnown and NoAction deliberately show no text.
                case MapStatus.UnKnown: return "";
                case DownloadStatus.NoAction: return "";
                case DownloadStatus.Downloading: return "Downloading";
                case DownloadStatus.Updating: return "Updating";
                case DownloadStatus.Verifying: return "Verifying";
                case DownloadStatus.Removing: return "Removing";
                case DownloadStatus.PendingDownload: return "Waiting to download";
                case DownloadStatus.PendingUpdate: return "Waiting to update";
                case DownloadStatus.PendingVerify: return "Waiting to verify";
                case DownloadStatus.PendingRemove: return "Waiting to remove";
                case DownloadStatus.Cancelling: return "Cancelling";
                // A member not listed shows its enum name, and null shows empty text.
                default: return value?.ToString() ?? "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
