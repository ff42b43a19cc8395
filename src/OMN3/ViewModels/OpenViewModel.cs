using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN2.Map;
using OMN3.Azure;
using OMN3.Utils;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.ViewModels
{
    /// <summary>
    /// The folders and GPX files kept in the cloud database, as the "Routes, Tracks &amp; Waypoints"
    /// page lists them. A folder exists as long as a file is stored in it; the selected folder's
    /// files are in GpxFiles.
    /// </summary>
    public class OpenViewModel : BaseViewModel
    {
        /// <summary>
        /// An index of -1 in either field means nothing is selected.
        /// </summary>
        private ObservableCollection<GpxFolder> _folders = new ObservableCollection<GpxFolder>();
        private ObservableCollection<GpxFile> _gpxFiles = new ObservableCollection<GpxFile>();
        private int _selectedFolderIndexValue = -1;
        private int _selectedFileIndexValue = -1;

        /// <summary>
        /// The service is fetched from the provider on every use; it is never cached.
        /// </summary>
        private static IDatabaseService Database => Startup.ServiceProvider.GetService<IDatabaseService>();

        public ObservableCollection<GpxFolder> Folders
        {
            get => _folders;
            set => SetProperty(ref _folders, value);
        }

        public ObservableCollection<GpxFile> GpxFiles
        {
            get => _gpxFiles;
            set => SetProperty(ref _gpxFiles, value);
        }

        /// <summary>
        /// Set when the files in the database changed elsewhere; the page reloads the list the
        /// next time it is shown.
        /// </summary>
        public bool ForceReload { get; set; }

        public int SelectedFolderIndexValue
        {
            get => _selectedFolderIndexValue;
            set => SetProperty(ref _selectedFolderIndexValue, value);
        }

        public int SelectedFileIndexValue
        {
            get => _selectedFileIndexValue;
            set
            {
                // The dependent flags are raised only when SetProperty reports a change.
                if (SetProperty(ref _selectedFileIndexValue, value))
                {
                    RaisePropertyChanged(nameof(SingleFileSelected));
                    RaisePropertyChanged(nameof(DeleteEnabled));
                    RaisePropertyChanged(nameof(RenameEnabled));
                }
            }
        }

        public bool SingleFileSelected => SelectedFile != null;

        public bool DeleteEnabled => SelectedFile != null || SelectedFolder != null;

        public bool RenameEnabled => SelectedFile != null || SelectedFolder != null;

        /// <summary>
        /// An index outside the list gives null rather than throwing. For example, index 3 with
        /// three folders gives null, so an index left over from an older list is harmless.
        /// </summary>
        private GpxFolder SelectedFolder =>
            _selectedFolderIndexValue > -1 && _selectedFolderIndexValue < Folders.Count ? Folders[_selectedFolderIndexValue] : null;

        private GpxFile SelectedFile =>
            _selectedFileIndexValue > -1 && _selectedFileIndexValue < GpxFiles.Count ? GpxFiles[_selectedFileIndexValue] : null;

        /// <summary>
        /// Selects a folder: its files become GpxFiles and no file is selected. -1 clears the
        /// selection.
        /// </summary>
        public async Task SetSelectedFolderIndexValue(int aIndex)
        {
            // Task.Yield hands control back to the caller before any selection state changes.
            await Task.Yield();
            // Every folder and file is cleared first, so after this at most the chosen folder is
            // marked selected.
            foreach (var folder in Folders)
            {
                folder.IsSelected = false;
                foreach (var file in folder.Gpxs)
                    file.IsSelected = false;
            }

            // An index past the end becomes -1. A negative index is kept, and SelectedFolder
            // treats it as nothing selected.
            SelectedFolderIndexValue = aIndex < Folders.Count ? aIndex : -1;
            var selected = SelectedFolder;
            if (selected != null)
                selected.IsSelected = true;

            // GpxFiles gets its own collection built from the folder's files, so adding to or
            // removing from it leaves folder.Gpxs as it is.
            GpxFiles = selected != null ? new ObservableCollection<GpxFile>(selected.Gpxs) : new ObservableCollection<GpxFile>();
            // The old file index pointed into the previous list, so it is reset.
            SelectedFileIndexValue = -1;
            // These are raised here as well, because the file index setter raises them only when
            // the index changes, and it may already have been -1.
            RaisePropertyChanged(nameof(DeleteEnabled));
            RaisePropertyChanged(nameof(RenameEnabled));
        }

        /// <summary>
        /// Rebuilds the folders and files from the database, keeping the folders that were
        /// expanded and the selected folder.
        /// </summary>
        public async Task PopulateFromDbAsync()
        {
            try
            {
                // The expanded folders and the selected folder are remembered by name before
                // Folders is replaced, because the rebuilt folders are new objects.
                var expanded = new HashSet<string>(Folders.Where(f => f.IsExpanded).Select(f => f.Name));
                var selectedName = SelectedFolder?.Name;

                // A null result is treated as an empty database.
                var rows = await Database.GetGpxDbCollectionAsync() ?? new List<GpxDb>();

                var folders = new ObservableCollection<GpxFolder>();
                // A null folder groups under "". The order ignores case but the grouping does not,
                // so "Walks" and "walks" become two folders.
                foreach (var group in rows.GroupBy(r => r.Folder ?? "").OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase))
                {
                    var folder = new GpxFolder { Name = group.Key };
                    foreach (var row in group.OrderBy(r => r.FileName ?? "", StringComparer.OrdinalIgnoreCase))
                    {
                        folder.Gpxs.Add(new GpxFile { FileName = row.FileName, Id = row.Id });
                    }
                    folder.IsExpanded = expanded.Contains(folder.Name);
                    folders.Add(folder);
                }

                Folders = folders;
                // The list now matches the database, so a pending reload request is cleared.
                ForceReload = false;

                // The selection is restored by name. If that folder is gone, IndexOf(null) gives
                // -1 and nothing is selected.
                var index = selectedName == null ? -1 : folders.IndexOf(folders.FirstOrDefault(f => f.Name == selectedName));
                await SetSelectedFolderIndexValue(index);
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public GpxFolder GetParentFolder(GpxFile aFile)
        {
            return Folders.FirstOrDefault(f => f.Gpxs.Contains(aFile));
        }

        /// <summary>
        /// Creates a folder by storing a new, empty GPX file in it, the way new routes and
        /// tracklogs are stored, and selects it.
        /// </summary>
        public async Task<GpxFolder> NewFolderAsync(string aFolderName)
        {
            try
            {
                // A blank name creates nothing. Otherwise the name is trimmed, so "  Walks " is
                // stored as "Walks".
                if (string.IsNullOrWhiteSpace(aFolderName))
                    return null;
                aFolderName = aFolderName.Trim();

                // The new file is named after the local time as year-month-day hour-minute-second,
                // with hyphens in place of colons.
                var fileName = $"{DateTime.Now:yyyy-MM-dd HH-mm-ss}";
                var gpx = await GPXManager.NewGPXAsync(false, fileName, aFolderName);
                if (gpx == null)
                    return null;
                gpx.DatabaseID = await GPXManager.CloudSaveAsync(gpx, aFolderName, fileName);

                // The folder appears only once its file is stored, so the list is reloaded before
                // the folder is looked up.
                await PopulateFromDbAsync();
                var folder = Folders.FirstOrDefault(f => f.Name == aFolderName);
                if (folder != null)
                {
                    // This is set after the reload, because the reload only restores folders that
                    // were already expanded.
                    folder.IsExpanded = true;
                    await SetSelectedFolderIndexValue(Folders.IndexOf(folder));
                }
                return folder;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// The selected file as stored in the database, or null when no file is selected.
        /// </summary>
        public async Task<GPX> GetGpxFromDbAsync()
        {
            try
            {
                var file = SelectedFile;
                if (file == null)
                    return null;

                // Only the first row found for the id is used; no row or no bytes gives null, the
                // same as no selection.
                var row = (await Database.GetGpxDbCollectionAsync(file.Id))?.FirstOrDefault();
                if (row?.GpxBytes == null)
                    return null;

                var gpx = GPX.LoadFromCompressedBytes(row.GpxBytes);
                // The database id, folder and name are taken from the row.
                gpx.DatabaseID = row.Id;
                gpx.Folder = row.Folder;
                gpx.FileName = row.FileName;
                return gpx;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Opens the file on the map, if it is not open yet, and centres the map on it.
        /// </summary>
        public async Task GotoAysnc(GpxFile aFile)
        {
            try
            {
                if (aFile == null)
                    return;

                // IsLoading is cleared in finally, so the indicator stops even when opening or
                // centring throws.
                aFile.IsLoading = true;
                try
                {
                    // A file that is already open is fetched by its file name instead of being
                    // loaded again.
                    var gpx = GPXManager.IsOpen(aFile.Id) ? GPXManager.GetGpx(aFile.FileName) : await GPXManager.OpenGpxFromDbAsync(aFile.Id);
                    aFile.ShowOnMap = true;
                    if (gpx != null && StaticDataNew.Map != null)
                        await StaticDataNew.Map.CentreOnGpx(gpx);
                }
                finally
                {
                    aFile.IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Deletes the selected file, or every file of the selected folder when no file is
        /// selected, after asking.
        /// </summary>
        public async Task DeleteAsync()
        {
            try
            {
                var file = SelectedFile;
                var folder = SelectedFolder;
                if (file == null && folder == null)
                    return;

                // A selected file takes precedence over the selected folder, so a folder is
                // deleted only when no file is selected.
                var question = file != null
                    ? "Delete " + file.FileName + "?"
                    : "Delete the folder " + folder.Name + " and all the files in it?";
                if (!await MessageBoxShared.ShowQuestionAsync(question, "Delete"))
                    return;

                // This iterates a copy, so the loop does not run over folder.Gpxs while it is
                // being changed.
                var files = file != null ? new List<GpxFile> { file } : folder.Gpxs.ToList();
                foreach (var f in files)
                {
                    // The file is taken off the open list before its rows are deleted, so the map
                    // stops showing it.
                    CloseIfOpen(f);
                    // Every row stored under the file's id is deleted.
                    foreach (var row in (await Database.GetGpxDbCollectionAsync(f.Id)).ToList())
                        await Database.DeleteGpxAsync(row);
                }

                // A folder whose last file was deleted no longer appears, because folders exist
                // only through their files.
                await PopulateFromDbAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Renames the selected file, or the selected folder when no file is selected.
        /// </summary>
        public async Task RenameAsync(OpenViewModel aOpenViewModel)
        {
            try
            {
                // A null argument renames within this instance.
                var vm = aOpenViewModel ?? this;
                var file = vm.SelectedFile;
                var folder = vm.SelectedFolder;
                if (file == null && folder == null)
                    return;

                var oldName = file != null ? file.FileName : folder.Name;
                var newName = await MessageBoxShared.ShowInputAsync("Please enter the new name.", "Rename", oldName);
                // A cancelled, blank or unchanged name does nothing.
                if (string.IsNullOrWhiteSpace(newName) || newName == oldName)
                    return;
                newName = newName.Trim();

                // A folder has no row of its own, so renaming a folder rewrites the Folder value
                // of each of its files' rows.
                var files = file != null ? new List<GpxFile> { file } : folder.Gpxs.ToList();
                foreach (var f in files)
                {
                    foreach (var row in (await Database.GetGpxDbCollectionAsync(f.Id)).ToList())
                    {
                        if (file != null)
                            row.FileName = newName;
                        else
                            row.Folder = newName;
                        await Database.UpdateGpxAsync(row);
                    }

                    // A file that is open gets the new name too, so the open copy matches the
                    // database.
                    var gpx = GPXManager.IsOpen(f.Id) ? GPXManager.GetGpx(f.FileName) : null;
                    if (gpx != null)
                    {
                        if (file != null)
                            gpx.FileName = newName;
                        else
                            gpx.Folder = newName;
                    }
                }

                await vm.PopulateFromDbAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Moves a file to another folder; with aSaveAs the file is copied there and the original
        /// stays where it is.
        /// </summary>
        public async Task MoveGpxFolderInDbAsync(GpxFile aFile, string aFolder, bool aSaveAs)
        {
            try
            {
                if (aFile == null || aFolder == null)
                    return;

                foreach (var row in (await Database.GetGpxDbCollectionAsync(aFile.Id)).ToList())
                {
                    // A move into the folder the row is already in is skipped. With aSaveAs, a
                    // copy is still made.
                    if (row.Folder == aFolder && !aSaveAs)
                        continue;

                    if (aSaveAs)
                    {
                        // The copy carries over only the name, folder, user and bytes of the row.
                        var copy = new GpxDb(row.FileName, aFolder)
                        {
                            UserId = row.UserId,
                            GpxBytes = row.GpxBytes
                        };
                        await Database.SaveGpxAsync(copy);
                    }
                    else
                    {
                        row.Folder = aFolder;
                        await Database.UpdateGpxAsync(row);
                        // A file that is open gets the new folder too, matching the updated row.
                        var gpx = GPXManager.IsOpen(aFile.Id) ? GPXManager.GetGpx(aFile.FileName) : null;
                        if (gpx != null)
                            gpx.Folder = aFolder;
                    }
                }

                await PopulateFromDbAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Reads a GPX file and stores it in the "Imported" folder under its file name. Returns
        /// the database id of the stored file, or null when the file is not a GPX file. aRefresh
        /// reloads the folder list afterwards.
        /// </summary>
        public async Task<string> ImportGPXFileAsync(string aPath, bool aRefresh)
        {
            try
            {
                // Null from GPX.Load means the file could not be read; this is reported and null
                // is returned.
                var gpx = GPX.Load(aPath);
                if (gpx == null)
                {
                    await MessageBoxShared.ShowAsync("The file " + Path.GetFileName(aPath) + " could not be read as a GPX file.", "Import");
                    return null;
                }

                // The file is stored without its extension, so "walk.gpx" becomes "walk".
                var fileName = Path.GetFileNameWithoutExtension(aPath);
                gpx.FileName = fileName;
                gpx.Folder = ImportFolder;
                var id = await AzureCloud.SaveGpxToDatabaseAsync(gpx, ImportFolder, fileName);
                gpx.DatabaseID = id;

                // Passing false lets a caller import several files and reload the list once at the
                // end.
                if (aRefresh)
                    await PopulateFromDbAsync();
                // An empty id is returned as null, so callers only need to test for null.
                return string.IsNullOrEmpty(id) ? null : id;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public const string ImportFolder = "Imported";

        private static void CloseIfOpen(GpxFile aFile)
        {
            if (!GPXManager.IsOpen(aFile.Id))
                return;
            var gpx = GPXManager.GetGpx(aFile.FileName);
            // The open GPX is removed from GPXManager.GPXS when it is found.
            if (gpx != null)
                GPXManager.GPXS.Remove(gpx);
        }
    }
}
