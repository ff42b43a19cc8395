using OMN2.Map;
using OMN3.ViewModels;
using Xamarin.Forms;

namespace OMN3.Utils
{
    /// <summary>
    /// Picks the row template of the routes, tracks and waypoints list by the kind of row: folder,
    /// file, track, track segment, or another item of an open file (waypoints, route).
    /// </summary>
    public class GMTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FolderTemplate { get; set; }
        public DataTemplate FileTemplate { get; set; }
        public DataTemplate TrackTemplate { get; set; }
        public DataTemplate TrackSegmentTemplate { get; set; }
        public DataTemplate ContentTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch (item)
            {
                case GpxFolder _: return FolderTemplate;
                case GpxFile _: return FileTemplate;
                case Track _: return TrackTemplate;
                case trkseg _: return TrackSegmentTemplate;
                default: return ContentTemplate;
            }
        }
    }
}
