using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN2.Models;
using OMN2Core.GPX;
using OMN3;
using OMN3.Azure;
using OMN3.Util;
using OMN3.Utils;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.OGrids;
using OMN3Core.Utils;

namespace OMN2.Map
{
    /// <summary>
    /// The GPX files open in the app: finding their items by ID, the selection among them, and
    /// creating, opening and saving files through the cloud database. Waypoints holds the points
    /// of the selected item for the waypoint lists.
    /// </summary>
    public static class GPXManager
    {
        /// <summary>
        /// Where an ID was found: its GPX, the tree item (for a waypoint, the item holding it),
        /// the points of that item and, for a waypoint or a track segment, the waypoint and the
        /// track.
        /// </summary>
        private class Found
        {
            public GPX Gpx;
            public TreeViewItemBase Item;
            public TreeNodeType Type;
            public DirtyCollection<Waypoint> Points;
            public Track Track;
            public Waypoint Waypoint;
        }

        private static readonly SemaphoreSlim saveAccess = new SemaphoreSlim(1, 1);

        private static TreeViewItemBase _lastCollection;
        private static Waypoint _lastWaypoint;
        private static bool _lastWasWaypoint;

        public static ObservableCollection<GPX> GPXS { get; } = new ObservableCollection<GPX>();

        public static ObservableCollection<Waypoint> Waypoints { get; } = new ObservableCollection<Waypoint>();

        /// <summary>
        /// Raised after every change of selection.
        /// </summary>
        public static event Action GPXSelectionEventUpdate;

        public static Action RefreshGEColumns;
        public static Func<Task> RefreshGEGrid;
        public static Func<Task> RefreshGEInfo;

        /// <summary>
        /// Whether the metadata drops its extensions when a file is written.
        /// </summary>
        public static bool GPXOMN1StripExtensions;

        #region Lookups

        private static Found Find(ID aId)
        {
            if (aId == null)
            {
                return null;
            }

            foreach (GPX tGpx in GPXS.ToList())
            {
                if (tGpx.Id == aId)
                {
                    return new Found { Gpx = tGpx, Item = tGpx, Type = TreeNodeType.Root, Points = tGpx.Waypoints };
                }

                // The waypoints node takes the negated id of its GPX.
                Waypoints tNode = tGpx.WaypointsNode?.FirstOrDefault();
                if ((tNode != null && tNode.Id == aId) || aId.Id == -tGpx.Id.Id)
                {
                    return new Found { Gpx = tGpx, Item = tNode, Type = TreeNodeType.Waypoints, Points = tGpx.Waypoints };
                }

                Waypoint tWaypoint = Snapshot(tGpx.Waypoints).FirstOrDefault(w => w.Id == aId);
                if (tWaypoint != null)
                {
                    return new Found { Gpx = tGpx, Item = tNode, Type = TreeNodeType.Waypoints, Points = tGpx.Waypoints, Waypoint = tWaypoint };
                }

                foreach (Route tRoute in tGpx.Routes.ToList())
                {
                    if (tRoute.Id == aId)
                    {
                        return new Found { Gpx = tGpx, Item = tRoute, Type = TreeNodeType.Route, Points = tRoute.RoutePoints };
                    }
                    tWaypoint = Snapshot(tRoute.RoutePoints).FirstOrDefault(w => w.Id == aId);
                    if (tWaypoint != null)
                    {
                        return new Found { Gpx = tGpx, Item = tRoute, Type = TreeNodeType.Route, Points = tRoute.RoutePoints, Waypoint = tWaypoint };
                    }
                }

                foreach (Track tTrack in tGpx.Tracks.ToList())
                {
                    if (tTrack.Id == aId)
                    {
                        return new Found { Gpx = tGpx, Item = tTrack, Type = TreeNodeType.Track, Track = tTrack };
                    }
                    foreach (trkseg tTrkseg in tTrack.trkseg.ToList())
                    {
                        if (tTrkseg.Id == aId)
                        {
                            return new Found { Gpx = tGpx, Item = tTrkseg, Type = TreeNodeType.TrackSeg, Points = tTrkseg.TrackPoints, Track = tTrack };
                        }
                        tWaypoint = Snapshot(tTrkseg.TrackPoints).FirstOrDefault(w => w.Id == aId);
                        if (tWaypoint != null)
                        {
                            return new Found { Gpx = tGpx, Item = tTrkseg, Type = TreeNodeType.TrackSeg, Points = tTrkseg.TrackPoints, Track = tTrack, Waypoint = tWaypoint };
                        }
                    }
                }
            }
            return null;
        }

        private static List<Waypoint> Snapshot(DirtyCollection<Waypoint> aPoints)
        {
            if (aPoints == null)
            {
                return new List<Waypoint>();
            }
            lock (aPoints)
            {
                return aPoints.ToList();
            }
        }

        private static IEnumerable<TreeViewItemBase> TreeItems()
        {
            foreach (GPX tGpx in GPXS.ToList())
            {
                yield return tGpx;
                foreach (Waypoints tNode in tGpx.WaypointsNode.ToList())
                {
                    yield return tNode;
                }
                foreach (Route tRoute in tGpx.Routes.ToList())
                {
                    yield return tRoute;
                }
                foreach (Track tTrack in tGpx.Tracks.ToList())
                {
                    yield return tTrack;
                    foreach (trkseg tTrkseg in tTrack.trkseg.ToList())
                    {
                        yield return tTrkseg;
                    }
                }
            }
        }

        private static IEnumerable<Waypoint> AllWaypoints()
        {
            foreach (GPX tGpx in GPXS.ToList())
            {
                foreach (Waypoint tWaypoint in PointsOf(tGpx))
                {
                    yield return tWaypoint;
                }
            }
        }

        /// <summary>
        /// Every point in the item: for a GPX its waypoints, route points and track points.
        /// </summary>
        private static List<Waypoint> PointsOf(TreeViewItemBase aItem)
        {
            List<Waypoint> tPoints = new List<Waypoint>();
            switch (aItem)
            {
                case GPX tGpx:
                    tPoints.AddRange(Snapshot(tGpx.Waypoints));
                    foreach (Route tRoute in tGpx.Routes.ToList())
                    {
                        tPoints.AddRange(Snapshot(tRoute.RoutePoints));
                    }
                    foreach (Track tTrack in tGpx.Tracks.ToList())
                    {
                        tPoints.AddRange(PointsOf(tTrack));
                    }
                    break;
                case Waypoints tNode:
                    tPoints.AddRange(Snapshot(GetWaypointsCollection(tNode.Id)));
                    break;
                case Route tRoute:
                    tPoints.AddRange(Snapshot(tRoute.RoutePoints));
                    break;
                case Track tTrack:
                    foreach (trkseg tTrkseg in tTrack.trkseg.ToList())
                    {
                        tPoints.AddRange(Snapshot(tTrkseg.TrackPoints));
                    }
                    break;
                case trkseg tTrkseg:
                    tPoints.AddRange(Snapshot(tTrkseg.TrackPoints));
                    break;
            }
            return tPoints;
        }

        /// <summary>
        /// The GPX holding the item or waypoint with this ID, or the GPX itself.
        /// </summary>
        public static GPX GetGpxFromId(ID aId)
        {
            return Find(aId)?.Gpx;
        }

        public static GPX GetGpx(string aFileName)
        {
            return GPXS.FirstOrDefault(g => g.FileName == aFileName);
        }

        /// <summary>
        /// The track holding the segment, or the track point, with this ID.
        /// </summary>
        public static Track GetTrackFromTrackSeg(ID aId)
        {
            return Find(aId)?.Track;
        }

        /// <summary>
        /// The points holding the waypoint with this ID, or the points of the item with this ID.
        /// </summary>
        public static DirtyCollection<Waypoint> GetWaypointsCollection(ID aId)
        {
            return Find(aId)?.Points;
        }

        /// <summary>
        /// For a waypoint, the kind of item holding it; for an item, its own kind.
        /// </summary>
        public static TreeNodeType GetTreeNodeType(ID aId)
        {
            return Find(aId)?.Type ?? TreeNodeType.Nothing;
        }

        public static Route GetRouteContainsWaypointId(ID aId)
        {
            Found tFound = Find(aId);
            return tFound?.Waypoint != null ? tFound.Item as Route : null;
        }

        public static trkseg GetTrackSegContainsWaypointID(ID aId)
        {
            Found tFound = Find(aId);
            return tFound?.Waypoint != null ? tFound.Item as trkseg : null;
        }

        /// <summary>
        /// The name of the line style of the item with this ID (for a waypoint, of the item
        /// holding it); the default route line style when there is none.
        /// </summary>
        public static string GetStyleFromCollectionId(ID aId)
        {
            Found tFound = Find(aId);
            LineStyle tStyle = null;
            switch (tFound?.Item)
            {
                case GPX tGpx:
                    tStyle = tGpx.LineStyle;
                    break;
                case Route tRoute:
                    tStyle = tRoute.LineStyle;
                    break;
                case Track tTrack:
                    tStyle = tTrack.LineStyle;
                    break;
                case trkseg tTrkseg:
                    tStyle = tTrkseg.LineStyle;
                    break;
                default:
                    tStyle = tFound?.Gpx?.LineStyle;
                    break;
            }
            return tStyle?.Name ?? StaticSettings.DefaultRtLineStyle;
        }

        #endregion

        #region Selection

        public static TreeViewItemBase SelectedTreeViewItem()
        {
            return TreeItems().FirstOrDefault(t => t.IsSelected);
        }

        /// <summary>
        /// The item the user is working on: the one holding the waypoint last selected, while that
        /// waypoint stays selected, otherwise the selected tree item.
        /// </summary>
        private static TreeViewItemBase SelectedCollection()
        {
            if (_lastWasWaypoint && _lastWaypoint != null && _lastWaypoint.IsSelected)
            {
                Found tFound = Find(_lastWaypoint.Id);
                if (tFound != null)
                {
                    return tFound.Item ?? tFound.Gpx;
                }
            }
            return SelectedTreeViewItem();
        }

        /// <summary>
        /// Selects the waypoint or item with this ID. A waypoint replaces the other selected
        /// waypoints unless Ctrl is held; an item replaces the selected tree item. The item, or
        /// the one holding the waypoint, becomes the last selection.
        /// </summary>
        public static void SelectItemById(ID aId)
        {
            Found tFound = Find(aId);
            if (tFound == null)
            {
                return;
            }

            if (tFound.Waypoint != null)
            {
                if (!StaticDataNew.CtrlKeyDown)
                {
                    foreach (Waypoint tWaypoint in AllWaypoints().Where(w => w.IsSelected && w != tFound.Waypoint))
                    {
                        tWaypoint.IsSelected = false;
                    }
                }
                tFound.Waypoint.IsSelected = true;
                _lastWaypoint = tFound.Waypoint;
                _lastWasWaypoint = true;
                _lastCollection = tFound.Item ?? tFound.Gpx;
            }
            else if (tFound.Item != null)
            {
                TreeViewItemBase tSelected = SelectedTreeViewItem();
                if (tSelected != null && tSelected != tFound.Item)
                {
                    tSelected.IsSelected = false;
                }
                tFound.Item.IsSelected = true;
                _lastWasWaypoint = false;
                _lastCollection = tFound.Item;
            }

            GPXSelectionEventUpdate?.Invoke();
            RefreshGEInfo?.Invoke();
        }

        /// <summary>
        /// Fills Waypoints with the points of the item with this ID (for a waypoint, of the item
        /// holding it); with no ID, of the selected item or else the last selection.
        /// </summary>
        public static void SelectWaypointsForListView(ID aId = null)
        {
            Found tFound;
            if (aId != null)
            {
                tFound = Find(aId);
            }
            else
            {
                TreeViewItemBase tItem = SelectedCollection() ?? _lastCollection;
                tFound = tItem != null ? Find(tItem.Id) : null;
            }

            List<Waypoint> tPoints = new List<Waypoint>();
            if (tFound?.Points != null)
            {
                tPoints = Snapshot(tFound.Points);
            }
            else if (tFound?.Item is Track tTrack)
            {
                tPoints = PointsOf(tTrack);
            }

            Waypoints.Clear();
            foreach (Waypoint tWaypoint in tPoints)
            {
                Waypoints.Add(tWaypoint);
            }

            RefreshGEGrid?.Invoke();
        }

        public static void UnSelectAll()
        {
            foreach (TreeViewItemBase tItem in TreeItems().Where(t => t.IsSelected).ToList())
            {
                tItem.IsSelected = false;
            }
            UnSelectAllWaypoints();
            _lastCollection = null;
            _lastWaypoint = null;
            _lastWasWaypoint = false;

            GPXSelectionEventUpdate?.Invoke();
            RefreshGEInfo?.Invoke();
        }

        public static void UnSelectAllWaypoints()
        {
            foreach (Waypoint tWaypoint in AllWaypoints().Where(w => w.IsSelected).ToList())
            {
                tWaypoint.IsSelected = false;
            }
        }

        public static void MouseOverClearAll()
        {
            foreach (TreeViewItemBase tItem in TreeItems())
            {
                tItem.MouseOver = false;
            }
            foreach (Waypoint tWaypoint in AllWaypoints())
            {
                tWaypoint.MouseOver = false;
            }
        }

        /// <summary>
        /// The waypoint last selected while it stays selected, else any selected waypoint.
        /// </summary>
        public static Waypoint GetOneSelectedWaypoint()
        {
            if (_lastWaypoint != null && _lastWaypoint.IsSelected && Find(_lastWaypoint.Id) != null)
            {
                return _lastWaypoint;
            }
            return AllWaypoints().FirstOrDefault(w => w.IsSelected);
        }

        public static bool JustOneWaypointsSelected()
        {
            return AllWaypoints().Where(w => w.IsSelected).Take(2).Count() == 1;
        }

        public static GPX GetSelectedGpx()
        {
            TreeViewItemBase tItem = SelectedCollection();
            return tItem != null ? GetGpxFromId(tItem.Id) : null;
        }

        public static Route GetSelectedRoute()
        {
            return SelectedCollection() as Route;
        }

        public static Track GetSelectedTrack()
        {
            return SelectedCollection() as Track;
        }

        public static trkseg GetSelectedTrkSeg()
        {
            return SelectedCollection() as trkseg;
        }

        /// <summary>
        /// The selected GPX, or a new one in My Waypoints when none is selected.
        /// </summary>
        public static async Task<GPX> GetSelectedOrNewGPXAsync()
        {
            return GetSelectedGpx() ?? await NewGPXAsync(false, "", "My Waypoints");
        }

        /// <summary>
        /// The last selection while it is still open; the statistics fall back on it when nothing
        /// with figures of its own is selected.
        /// </summary>
        private static TreeViewItemBase LastCollection()
        {
            return _lastCollection != null && Find(_lastCollection.Id) != null ? _lastCollection : null;
        }

        public static GPX LastSelectionWasAGpx()
        {
            return LastCollection() as GPX;
        }

        public static DirtyCollection<Waypoint> LastSelectionWasWayPointsCollection()
        {
            TreeViewItemBase tItem = LastCollection();
            return tItem is Waypoints ? GetWaypointsCollection(tItem.Id) : null;
        }

        public static Route LastSelectionWasARoute()
        {
            return LastCollection() as Route;
        }

        public static Track LastSelectionWasATrack()
        {
            return LastCollection() as Track;
        }

        public static trkseg LastSelectionWasATrkSeg()
        {
            return LastCollection() as trkseg;
        }

        /// <summary>
        /// The map pixels of the last selected route, track or track segment; null when the last
        /// selection is none of these.
        /// </summary>
        public static async Task<List<OPoint>> GetPixelPointsLastRouteOrTrack(int mapTypeId, int maxLevelOfDetail)
        {
            switch (LastCollection())
            {
                case Route tRoute:
                    return await tRoute.PixelPointList(mapTypeId, maxLevelOfDetail);
                case Track tTrack:
                    return await tTrack.PixelPointList(mapTypeId, maxLevelOfDetail);
                case trkseg tTrkseg:
                    return await tTrkseg.PixelPointList(mapTypeId, maxLevelOfDetail);
                default:
                    return null;
            }
        }

        #endregion

        #region Deleting

        /// <summary>
        /// Removes every selected waypoint from the file holding it. The points after a removed
        /// one have a new leg, so they and the items holding them are measured again.
        /// </summary>
        public static async Task DeleteSelections()
        {
            foreach (GPX tGpx in GPXS.ToList())
            {
                bool tChanged = RemoveSelected(tGpx.Waypoints);
                foreach (Route tRoute in tGpx.Routes.ToList())
                {
                    if (RemoveSelected(tRoute.RoutePoints))
                    {
                        tRoute.StatsReset();
                        tChanged = true;
                    }
                }
                foreach (Track tTrack in tGpx.Tracks.ToList())
                {
                    foreach (trkseg tTrkseg in tTrack.trkseg.ToList())
                    {
                        if (RemoveSelected(tTrkseg.TrackPoints))
                        {
                            tTrkseg.StatsReset();
                            tTrack.StatsReset();
                            tChanged = true;
                        }
                    }
                }
                if (tChanged)
                {
                    tGpx.StatsReset();
                    tGpx.IsDirty = true;
                }
            }
            _lastWaypoint = null;
            _lastWasWaypoint = false;

            await RefreshAfterChangeAsync();
        }

        private static bool RemoveSelected(DirtyCollection<Waypoint> aPoints)
        {
            lock (aPoints)
            {
                int tFirst = -1;
                for (int i = aPoints.Count - 1; i >= 0; i--)
                {
                    if (aPoints[i].IsSelected)
                    {
                        aPoints.RemoveAt(i);
                        tFirst = i;
                    }
                }
                if (tFirst < 0)
                {
                    return false;
                }
                for (int i = tFirst; i < aPoints.Count; i++)
                {
                    aPoints[i].StatsReset();
                }
                return true;
            }
        }

        /// <summary>
        /// Removes the selected route, track, track segment or the file's waypoints. A track left
        /// without segments goes too. A whole file is closed or deleted from the file manager
        /// instead.
        /// </summary>
        public static async Task DeleteCollection()
        {
            TreeViewItemBase tItem = SelectedCollection();
            Found tFound = tItem != null ? Find(tItem.Id) : null;
            if (tFound == null)
            {
                return;
            }

            switch (tItem)
            {
                case Route tRoute:
                    tFound.Gpx.Routes.Remove(tRoute);
                    break;
                case Track tTrack:
                    tFound.Gpx.Tracks.Remove(tTrack);
                    break;
                case trkseg tTrkseg:
                    tFound.Track.trkseg.Remove(tTrkseg);
                    if (tFound.Track.trkseg.Count == 0)
                    {
                        tFound.Gpx.Tracks.Remove(tFound.Track);
                    }
                    else
                    {
                        tFound.Track.StatsReset();
                    }
                    break;
                case Waypoints _:
                    lock (tFound.Gpx.Waypoints)
                    {
                        tFound.Gpx.Waypoints.Clear();
                    }
                    break;
                default:
                    return;
            }

            tFound.Gpx.StatsReset();
            tFound.Gpx.IsDirty = true;
            if (_lastCollection == tItem)
            {
                _lastCollection = null;
            }
            _lastWaypoint = null;
            _lastWasWaypoint = false;

            await RefreshAfterChangeAsync();
        }

        private static async Task RefreshAfterChangeAsync()
        {
            SelectWaypointsForListView();
            GPXSelectionEventUpdate?.Invoke();
            if (RefreshGEInfo != null)
            {
                await RefreshGEInfo();
            }
            StaticDataNew.ForceRepaint = true;
        }

        #endregion

        #region Styles

        /// <summary>
        /// The icon names, in lower case, of the selected waypoints, or of every point in the
        /// selected item when no waypoint is selected.
        /// </summary>
        public static List<string> GetIconNamesOnSelections()
        {
            List<Waypoint> tPoints = AllWaypoints().Where(w => w.IsSelected).ToList();
            if (tPoints.Count == 0)
            {
                tPoints = PointsOf(SelectedCollection());
            }
            return tPoints
                .Where(w => !string.IsNullOrEmpty(w.sym))
                .Select(w => w.sym.ToLowerInvariant())
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The line style names, in lower case, of the selected waypoints and, unless
        /// aSelectedWaypointsOnly, of the lines in the selected item.
        /// </summary>
        public static List<string> GetLineStylesOnSelections(bool aSelectedWaypointsOnly)
        {
            HashSet<string> tStyles = new HashSet<string>();
            foreach (Waypoint tWaypoint in AllWaypoints().Where(w => w.IsSelected))
            {
                tStyles.Add(tWaypoint.LineStyleName.ToLowerInvariant());
            }

            if (!aSelectedWaypointsOnly)
            {
                List<string> tItemStyles = null;
                switch (SelectedCollection())
                {
                    case GPX tGpx:
                        tItemStyles = tGpx.LineStyles;
                        break;
                    case Route tRoute:
                        tItemStyles = tRoute.LineStyles;
                        break;
                    case Track tTrack:
                        tItemStyles = tTrack.LineStyles;
                        break;
                    case trkseg tTrkseg:
                        tItemStyles = tTrkseg.LineStyles;
                        break;
                }
                foreach (string tStyle in tItemStyles ?? new List<string>())
                {
                    tStyles.Add(tStyle.ToLowerInvariant());
                }
            }

            tStyles.Remove("");
            return tStyles.ToList();
        }

        /// <summary>
        /// The waypoint style names, in lower case, of the points in the selected item.
        /// </summary>
        public static List<string> GetWpStylesOnCollection()
        {
            return PointsOf(SelectedCollection())
                .Select(w => w.WpStyleName.ToLowerInvariant())
                .Where(s => s != "")
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// After styles are deleted or replaced, anything that used a style no longer known takes
        /// the default one.
        /// </summary>
        public static void ResetMelvatraStyles()
        {
            foreach (GPX tGpx in GPXS.ToList())
            {
                tGpx.CleanMelvatraStyles();
            }
            RefreshGEGrid?.Invoke();
            StaticDataNew.ForceRepaint = true;
        }

        #endregion

        #region Files

        private static IDatabaseService Db()
        {
            return Startup.ServiceProvider.GetService<IDatabaseService>();
        }

        /// <summary>
        /// Whether the file with this database ID is open.
        /// </summary>
        public static bool IsOpen(string aDatabaseId)
        {
            return GPXS.Any(g => g.DatabaseID == aDatabaseId);
        }

        /// <summary>
        /// Opens a new empty file named aFileName, or after the time when no name is given, in
        /// aFolder: a cloud file, or with aLocalFile a .gpx file in that folder on disk. It is not
        /// saved until SaveAsync.
        /// </summary>
        public static Task<GPX> NewGPXAsync(bool aLocalFile, string aFileName, string aFolder)
        {
            string tName = string.IsNullOrEmpty(aFileName) ? $"{DateTime.Now:yyyy-MM-dd HH-mm-ss}" : aFileName;

            GPX tGpx = new GPX
            {
                Cloud = !aLocalFile,
                Folder = aFolder,
                FileName = aLocalFile ? System.IO.Path.Combine(aFolder, tName + ".gpx") : tName
            };
            tGpx.name = tName;
            tGpx.SetMelvatraStylesFromExtensions();

            GPXS.Add(tGpx);
            RefreshGEGrid?.Invoke();

            return Task.FromResult(tGpx);
        }

        /// <summary>
        /// Saves the file to the cloud database as aFileName in aFolder and returns its database
        /// ID; empty when the user declines to overwrite another file of that name.
        /// </summary>
        public static async Task<string> CloudSaveAsync(GPX aGpx, string aFolder, string aFileName)
        {
            await saveAccess.WaitAsync();
            try
            {
                return await CloudSaveLockedAsync(aGpx, aFolder, aFileName);
            }
            finally
            {
                saveAccess.Release();
            }
        }

        private static async Task<string> CloudSaveLockedAsync(GPX aGpx, string aFolder, string aFileName)
        {
            string tId = await AzureCloud.SaveGpxToDatabaseAsync(aGpx, aFolder, aFileName);
            if (!string.IsNullOrEmpty(tId))
            {
                aGpx.DatabaseID = tId;
                aGpx.Folder = aFolder;
                aGpx.FileName = aFileName;
                aGpx.Cloud = true;
                aGpx.IsDirty = false;
            }
            return tId;
        }

        /// <summary>
        /// Saves a cloud file to the database under its folder and name, a local one to its path.
        /// </summary>
        public static async Task SaveAsync(GPX aGpx)
        {
            if (aGpx == null)
            {
                return;
            }

            await saveAccess.WaitAsync();
            try
            {
                if (aGpx.Cloud || !string.IsNullOrEmpty(aGpx.DatabaseID))
                {
                    await CloudSaveLockedAsync(aGpx, aGpx.Folder, aGpx.FileName);
                }
                else
                {
                    aGpx.Save();
                }
            }
            finally
            {
                saveAccess.Release();
            }
        }

        /// <summary>
        /// Opens the file with this database ID, or returns it when it is open already; null when
        /// the database has no such file.
        /// </summary>
        public static async Task<GPX> OpenGpxFromDbAsync(string aDatabaseId)
        {
            GPX tOpen = GPXS.FirstOrDefault(g => g.DatabaseID == aDatabaseId);
            if (tOpen != null)
            {
                return tOpen;
            }

            GpxDb tRecord = (await Db().GetGpxDbCollectionAsync(aDatabaseId))?.FirstOrDefault();
            if (tRecord?.GpxBytes == null)
            {
                return null;
            }

            GPX tGpx = FromRecord(tRecord);
            GPXS.Add(tGpx);
            await tGpx.LoadIcons();

            RefreshGEGrid?.Invoke();
            StaticDataNew.ForceRepaint = true;
            return tGpx;
        }

        private static GPX FromRecord(GpxDb aRecord)
        {
            GPX tGpx = GPX.LoadFromCompressedBytes(aRecord.GpxBytes);
            tGpx.DatabaseID = aRecord.Id;
            tGpx.DatabaseVersion = aRecord.Version;
            tGpx.Folder = aRecord.Folder;
            tGpx.FileName = aRecord.FileName;
            tGpx.Cloud = true;
            tGpx.IsDirty = false;
            return tGpx;
        }

        /// <summary>
        /// After a sync: an open file that is unchanged here but was changed in the database is
        /// read again; then any style no longer known is replaced by the default.
        /// </summary>
        public static async Task LoadChangesAsync()
        {
            IDatabaseService tDb = Db();
            foreach (GPX tGpx in GPXS.Where(g => !string.IsNullOrEmpty(g.DatabaseID)).ToList())
            {
                GpxDb tRecord = (await tDb.GetGpxDbCollectionAsync(tGpx.DatabaseID))?.FirstOrDefault();
                if (tRecord?.GpxBytes == null || tGpx.IsDirty || tRecord.Version == tGpx.DatabaseVersion)
                {
                    continue;
                }

                if (tRecord.GpxBytes.SequenceEqual(tGpx.SaveToCompressedBytes()))
                {
                    tGpx.DatabaseVersion = tRecord.Version;
                    continue;
                }

                GPX tChanged = FromRecord(tRecord);
                tChanged.ShowOnMap = tGpx.ShowOnMap;
                tChanged.IsExpanded = tGpx.IsExpanded;
                int tIndex = GPXS.IndexOf(tGpx);
                if (tIndex >= 0)
                {
                    GPXS[tIndex] = tChanged;
                }
            }

            ResetMelvatraStyles();
        }

        /// <summary>
        /// Saves the files changed here, then exchanges files and styles with the cloud and takes
        /// in what changed there.
        /// </summary>
        public static async Task SyncDbGpxAndStyles(bool aSilent)
        {
            foreach (GPX tGpx in GPXS.Where(g => g.IsDirty).ToList())
            {
                await SaveAsync(tGpx);
            }

            IDatabaseService tDb = Db();
            await tDb.SyncDbGPXAsync();
            await tDb.SyncStylesAsync(aSilent, StaticSettings.UserId);
            await MelvatraStyleManager.ReLoadAsync();
            await LoadChangesAsync();
        }

        #endregion
    }
}
