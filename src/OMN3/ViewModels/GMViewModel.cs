using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using OMN2.Map;
using OMN2Core.GPX;
using OMN3.Azure;
using OMN3.Models;
using OMN3Core.Interfaces.CoreWindows;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Forms;

namespace OMN3.ViewModels
{
    /// <summary>
    /// The "Routes, Tracks &amp; Waypoints" list: the folders and files of OpenViewModel, with the
    /// files of an expanded folder under it and, under an expanded file that is open, its
    /// waypoints, routes and tracks.
    /// </summary>
    public class GMViewModel : BaseViewModel
    {
        private readonly OpenViewModel _openViewModel = App.SharedApp.OpenVM;
        private ObservableCollection<INotifyPropertyChanged> _items = new ObservableCollection<INotifyPropertyChanged>();
        private bool _isInAction;

        public GMViewModel()
        {
            CommandNewFolder = new Command(async () => await NewFolderAsync());
            CommandSync = new Command(async () => await SyncAsync());

            // These hooks are static on GMItem and point at this instance, so the most recently
            // constructed GMViewModel receives every item callback.
            GMItem.RefreshList = RefreshList;
            GMItem.ItemTapped = OnItemTapped;
            GMItem.ShowOnMapChanged = OnShowOnMapChanged;
        }

        /// <summary>
        /// Raised when Items is replaced, so the page rebinds its list.
        /// </summary>
        public event Action RefreshUI;

        public ObservableCollection<INotifyPropertyChanged> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// True while a folder is being made or a sync runs; the toolbar is disabled meanwhile.
        /// </summary>
        public bool IsInAction
        {
            get => _isInAction;
            set
            {
                // IsProcessing is raised only when the value actually changes.
                if (SetProperty(ref _isInAction, value))
                    RaisePropertyChanged(nameof(IsProcessing));
            }
        }

        public bool IsProcessing => IsInAction;

        public ICommand CommandNewFolder { get; }
        public ICommand CommandSync { get; }

        /// <summary>
        /// Loads the folders from the database the first time, or again when they were marked
        /// stale, and builds the list.
        /// </summary>
        public async Task Init()
        {
            try
            {
                // An empty folder list also triggers a reload, so an account with no folders reads
                // the database on every Init.
                if (_openViewModel.ForceReload || _openViewModel.Folders == null || _openViewModel.Folders.Count == 0)
                    await _openViewModel.PopulateFromDbAsync();
                await RefreshList();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task RefreshList()
        {
            // The rest of the method runs as a later continuation, so the caller (such as a tap
            // handler) returns before the list is rebuilt.
            await Task.Yield();
            // The list is built apart and swapped in once, so the bound list sees one Items change
            // instead of one add per row. RefreshUI then tells the page to rebind.
            var items = new ObservableCollection<INotifyPropertyChanged>();
            // Folders must not be null here; Init loads it before the first rebuild.
            foreach (var folder in _openViewModel.Folders)
            {
                items.Add(folder);
                if (!folder.IsExpanded)
                    continue;

                foreach (var file in folder.Gpxs)
                {
                    items.Add(file);
                    // An expanded file that is not open shows only its own row. Its waypoints,
                    // routes and tracks come from the open GPX.
                    if (!file.IsExpanded || !GPXManager.IsOpen(file.Id))
                        continue;

                    var gpx = GPXManager.GetGpx(file.FileName);
                    if (gpx?.Children != null)
                        AddChildren(items, gpx.Children);
                }
            }
            Items = items;
            RefreshUI?.Invoke();
        }

        private static void AddChildren(ObservableCollection<INotifyPropertyChanged> aItems, IEnumerable<TreeViewItemBase> aChildren)
        {
            foreach (var child in aChildren)
            {
                aItems.Add(child);
                if (child.IsExpanded && child.Children != null)
                    AddChildren(aItems, child.Children);
            }
        }

        /// <summary>
        /// A folder opens or closes; a file is selected and opened on the map; a waypoints
        /// collection, route or track is selected on the map and opens or closes.
        /// </summary>
        public async Task TapToOpen(object aItem)
        {
            try
            {
                switch (aItem)
                {
                    case GpxFolder folder:
                        await folder.SelectItemAsync();
                        folder.IsExpanded = !folder.IsExpanded;
                        break;
                    case GpxFile file:
                        await file.SelectItemAsync();
                        // The file is opened before the rebuild, so RefreshList finds it open and
                        // lists its children at once.
                        if (!GPXManager.IsOpen(file.Id))
                            await _openViewModel.GotoAysnc(file);
                        file.IsExpanded = !file.IsExpanded;
                        break;
                    case TreeViewItemBase node:
                        GPXManager.SelectItemById(node.Id);
                        node.IsExpanded = !node.IsExpanded;
                        break;
                    // An item of any other type is ignored and the list is not rebuilt.
                    default:
                        return;
                }
                await RefreshList();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// The menu of a folder or file: the options GMItem offers for the selection.
        /// </summary>
        public async Task ShowMenu(GMItem aItem)
        {
            try
            {
                if (aItem == null)
                    return;

                await aItem.SelectItemAsync();
                var options = new List<string>();
                // "Go To" is offered first, and only for files.
                if (aItem is GpxFile)
                    options.Add("Go To");
                options.AddRange(aItem.GetMenuOptions());
                // No sheet is shown when there is nothing to choose.
                if (options.Count == 0)
                    return;

                var action = await App.SharedApp.MainPage.DisplayActionSheet("OMN", "Cancel", null, options.ToArray());
                switch (action)
                {
                    case "Go To":
                        aItem.CommandJump.Execute(aItem);
                        break;
                    case "Move":
                        aItem.CommandMove.Execute(aItem);
                        break;
                    case "Share":
                        aItem.CommandShare.Execute(aItem);
                        break;
                    case "Rename":
                        aItem.CommandRename.Execute(aItem);
                        break;
                    case "Delete":
                        aItem.CommandDelete.Execute(aItem);
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// The menu of a waypoints collection, route or track of an open file.
        /// </summary>
        public async Task ShowMenu(TreeViewItemBase aItem)
        {
            try
            {
                if (aItem == null)
                    return;

                // The node is selected first because Details and Delete act on GPXManager's
                // current selection.
                GPXManager.SelectItemById(aItem.Id);
                var action = await App.SharedApp.MainPage.DisplayActionSheet("OMN", "Cancel", null, "Go To", "Details", "Delete");
                switch (action)
                {
                    case "Go To":
                        aItem.CommandJump.Execute(null);
                        break;
                    case "Details":
                        Startup.ServiceProvider.GetService<IInfoWindow>().Show();
                        break;
                    case "Delete":
                        await GPXManager.DeleteSelections();
                        await RefreshList();
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private async Task NewFolderAsync()
        {
            try
            {
                var name = await MessageBoxShared.ShowInputAsync("Please enter a name for the new folder.", "New Folder", "");
                // On a cancelled or blank name, no folder is made and IsInAction is never set.
                if (string.IsNullOrWhiteSpace(name))
                    return;

                IsInAction = true;
                // The finally block re-enables the toolbar even when creating the folder fails.
                try
                {
                    await _openViewModel.NewFolderAsync(name);
                    await RefreshList();
                }
                finally
                {
                    IsInAction = false;
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private async Task SyncAsync()
        {
            try
            {
                IsInAction = true;
                try
                {
                    // The order matters: sync with the cloud, reload the folders from the
                    // database, then rebuild from the reloaded folders.
                    await BackgroundSync.SyncGpxAndStylesBackgroundAsync();
                    await _openViewModel.PopulateFromDbAsync();
                    await RefreshList();
                }
                finally
                {
                    IsInAction = false;
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private async Task OnItemTapped(GMItem aItem)
        {
            aItem.IsExpanded = !aItem.IsExpanded;
            await RefreshList();
        }

        private async Task OnShowOnMapChanged(GMItem aItem)
        {
            // Showing a closed file on the map opens it first. Other GMItems are ignored.
            if (aItem is GpxFile file && !GPXManager.IsOpen(file.Id))
                await _openViewModel.GotoAysnc(file);
        }
    }
}
