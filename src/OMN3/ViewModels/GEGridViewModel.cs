using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using OMN2.Map;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.ViewModels
{
    /// <summary>
    /// Rows of the GPX editor grid: the waypoints GPXManager lists for the selection. The grid
    /// shows NewItems, which grows a page at a time towards Items.
    /// </summary>
    public class GEGridViewModel : BaseViewModel
    {
        private const int PageSize = 100;

        /// <summary>
        /// Column headers, in the order of the waypoint information settings and
        /// StaticSettings.ColVisible.
        /// </summary>
        public readonly string[] _allKeys = { "Name", "Lat Lon", "Position", "Distance", "Cumulative Distance", "Hidden Distance", "Cumulative Hidden Distance", "Bearing", "Time", "Elevation", "Min Height", "Max Height", "Ascent", "Descent", "Total Ascent", "Total Descent", "Estimated Time", "Cumulative Estimated Time", "Mag Var - Magnetic Variation", "Comment", "Description", "Source", "Symbol", "Type", "Waypoint Style", "Line Style" };

        /// <summary>
        /// The Waypoint property each column shows.
        /// </summary>
        public readonly string[] _allMappings = { "name", "wgs84", "GridPosition", "DistanceFormatted", "CumulativeDistanceFormatted", "HiddenDistanceFormatted", "CumulativeHiddenDistanceFormatted", "BearingFormatted", "AdjustedTime", "EleFormatted", "MinHeightFormatted", "MaxHeightFormatted", "AscentFormatted", "DescentFormatted", "TotalAscentFormatted", "TotalDescentFormatted", "EstimatedTimeFormatted", "TotalEstimatedTimeFormatted", "magvar", "cmt", "desc", "src", "sym", "type", "WpStyleNameDE", "LineStyleNameDE" };

        private ObservableCollection<Waypoint> _items = new ObservableCollection<Waypoint>();
        private ObservableCollection<Waypoint> _newItems = new ObservableCollection<Waypoint>();
        private int _position;

        /// <summary>
        /// Raised when a shown waypoint's selection or hover changes, so the grid recolours its
        /// row.
        /// </summary>
        public event Func<Waypoint, Task> UpdateGrid;

        public ObservableCollection<Waypoint> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        public ObservableCollection<Waypoint> NewItems
        {
            get => _newItems;
            private set => SetProperty(ref _newItems, value);
        }

        /// <summary>
        /// The row the last page started at, for the grid to scroll back to.
        /// </summary>
        public int Position
        {
            get => _position;
            private set => SetProperty(ref _position, value);
        }

        public int TotalKeys => Math.Min(_allKeys.Length, _allMappings.Length);

        public void LoadMoreItems()
        {
            Position = NewItems.Count;
            foreach (var waypoint in Items.Skip(NewItems.Count).Take(PageSize).ToList())
            {
                waypoint.PropertyChanged += WaypointPropertyChanged;
                NewItems.Add(waypoint);
            }
        }

        /// <summary>
        /// The columns shown follow StaticSettings.ColVisible; the rows are re-read so new column
        /// values show.
        /// </summary>
        public void RefreshColumns()
        {
            RaisePropertyChanged(nameof(TotalKeys));
            RaisePropertyChanged(nameof(NewItems));
        }

        public void Reset()
        {
            foreach (var waypoint in NewItems)
                waypoint.PropertyChanged -= WaypointPropertyChanged;
            Items = new ObservableCollection<Waypoint>();
            NewItems = new ObservableCollection<Waypoint>();
            Position = 0;
        }

        /// <summary>
        /// Reloads the rows from GPXManager's waypoint list and shows the first page.
        /// </summary>
        public async Task Refresh()
        {
            try
            {
                await Task.Yield();
                Reset();
                var waypoints = GPXManager.Waypoints;
                if (waypoints == null)
                    return;
                lock (waypoints)
                {
                    Items = new ObservableCollection<Waypoint>(waypoints.ToList());
                }
                LoadMoreItems();
                Position = 0;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private async void WaypointPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if ((e.PropertyName == nameof(Waypoint.IsSelected) || e.PropertyName == nameof(Waypoint.MouseOver)) && UpdateGrid != null)
                    await UpdateGrid(sender as Waypoint);
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
        }
    }
}
