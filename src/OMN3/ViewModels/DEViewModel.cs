using System;
using System.Linq;
using System.Threading.Tasks;
using OMN2.Map;
using OMN3.Utils;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.ViewModels
{
    /// <summary>
    /// The GPX editor's actions on the open files: save, save as, rename, close and delete of the
    /// selected file, collection or waypoint.
    /// </summary>
    public class DEViewModel : BaseViewModel
    {
        public DEViewModel()
        {
            // Raises the same five notifications as Changed when the selection changes elsewhere.
            // Keep the two lists in step.
            GPXManager.GPXSelectionEventUpdate += () =>
            {
                RaisePropertyChanged(nameof(GPXSelected));
                RaisePropertyChanged(nameof(IsDirty));
                RaisePropertyChanged(nameof(DeleteEnabled));
                RaisePropertyChanged(nameof(RenameEnabled));
                RaisePropertyChanged(nameof(GpxFileOpen));
            };
        }

        private static GPX SelectedGpx => GPXManager.GetSelectedGpx();

        public bool GPXSelected => SelectedGpx != null;

        /// <summary>
        /// A null selection counts as not dirty.
        /// </summary>
        public bool IsDirty => SelectedGpx?.IsDirty == true;

        /// <summary>
        /// A null GPXS counts as no open file.
        /// </summary>
        public bool GpxFileOpen => GPXManager.GPXS != null && GPXManager.GPXS.Count > 0;

        public bool RenameEnabled => GPXSelected;

        /// <summary>
        /// A single waypoint, or a route, track or track segment is selected.
        /// </summary>
        public bool DeleteEnabled =>
            GPXManager.JustOneWaypointsSelected() ||
            GPXManager.LastSelectionWasARoute() != null || GPXManager.LastSelectionWasATrack() != null || GPXManager.LastSelectionWasATrkSeg() != null;

        /// <summary>
        /// Deletes the selected waypoint, or else the selected route, track or segment.
        /// </summary>
        public async Task Delete()
        {
            try
            {
                // A single selected waypoint takes precedence. Otherwise the last selected route,
                // track or segment is deleted, matching DeleteEnabled.
                if (GPXManager.JustOneWaypointsSelected())
                    await GPXManager.DeleteSelections();
                else
                    await GPXManager.DeleteCollection();
                StaticDataNew.ForceRepaint = true;
                Changed();
            }
            catch (Exception ex)
            {
                // The exception is logged, and callers still receive a failure.
                throw ex.LogException();
            }
        }

        public async Task Save()
        {
            try
            {
                var gpx = SelectedGpx;
                if (gpx == null)
                    return;
                await GPXManager.SaveAsync(gpx);
                Changed();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Stores the selected file under a new name in its folder; the open file then is the new
        /// copy.
        /// </summary>
        public async Task SaveAs()
        {
            try
            {
                var gpx = SelectedGpx;
                if (gpx == null)
                    return;

                var name = await MessageBoxShared.ShowInputAsync("Please enter the new file name.", "Save as", gpx.FileName);
                // Cancel or blank input changes nothing.
                if (string.IsNullOrWhiteSpace(name))
                    return;

                name = name.Trim();
                var id = await GPXManager.CloudSaveAsync(gpx, gpx.Folder, name);
                // An empty id means nothing was stored. The open file then keeps its old id and
                // name.
                if (string.IsNullOrEmpty(id))
                    return;
                // The open file now points at the new copy. It is clean because its content was
                // just stored.
                gpx.DatabaseID = id;
                gpx.FileName = name;
                gpx.IsDirty = false;
                // Reload the open-file list so it shows the new name.
                App.SharedApp.OpenVM.ForceReload = true;
                Changed();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task Rename()
        {
            try
            {
                var gpx = SelectedGpx;
                if (gpx == null)
                    return;

                var name = await MessageBoxShared.ShowInputAsync("Please enter the new file name.", "Rename", gpx.FileName);
                // A name equal to the current one after trimming is a no-op, so no save happens.
                if (string.IsNullOrWhiteSpace(name) || name.Trim() == gpx.FileName)
                    return;

                gpx.FileName = name.Trim();
                // The new name counts as an unsaved edit until the save below completes.
                gpx.IsDirty = true;
                await GPXManager.SaveAsync(gpx);
                App.SharedApp.OpenVM.ForceReload = true;
                Changed();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Closes the selected file, saving its changes first.
        /// </summary>
        public async Task CloseFile()
        {
            try
            {
                var gpx = SelectedGpx;
                if (gpx == null)
                    return;
                await CloseAsync(gpx);
                Changed();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task CloseAll()
        {
            try
            {
                // Iterates a copy because CloseAsync removes each file from GPXS. If a save
                // throws, the loop stops and the later files stay open.
                foreach (GPX gpx in GPXManager.GPXS.ToList())
                    await CloseAsync(gpx);
                Changed();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private static async Task CloseAsync(GPX aGpx)
        {
            // Unsaved changes are stored before the file leaves the list. If that save throws, the
            // file stays open and shown.
            if (aGpx.IsDirty)
                await GPXManager.SaveAsync(aGpx);
            // Hidden from the map before removal, then a repaint is forced so it disappears.
            aGpx.ShowOnMap = false;
            GPXManager.GPXS.Remove(aGpx);
            StaticDataNew.ForceRepaint = true;
        }

        private void Changed()
        {
            RaisePropertyChanged(nameof(GPXSelected));
            RaisePropertyChanged(nameof(IsDirty));
            RaisePropertyChanged(nameof(DeleteEnabled));
            RaisePropertyChanged(nameof(RenameEnabled));
            RaisePropertyChanged(nameof(GpxFileOpen));
        }
    }
}
