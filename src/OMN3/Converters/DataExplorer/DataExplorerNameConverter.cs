using System;
using System.Globalization;
using OMN2.Map;
using OMN2Core.GPX;
using Xamarin.Forms;

namespace OMN3.Converters.DataExplorer
{
    /// <summary>
    /// The name shown for an item of the GPX tree: a file's name, a route's or track's name, and
    /// the kind of item when it has none.
    /// </summary>
    public class DataExplorerNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TreeViewItemBase item))
                return value?.ToString() ?? "";

            var name = item.name;
            if (!string.IsNullOrWhiteSpace(name))
                return name;

            switch (item.NodeType)
            {
                case TreeNodeType.Root: return (item as GPX)?.FileName ?? "GPX";
                case TreeNodeType.Waypoints: return "Waypoints";
                case TreeNodeType.Route: return "Route";
                case TreeNodeType.Track: return "Track";
                case TreeNodeType.TrackSeg: return "Segment";
                default: return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// True for an item of the GPX tree that has children to expand.
    /// </summary>
    public class ParentToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TreeViewItemBase item && item.IsParent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
