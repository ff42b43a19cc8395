using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN2.Map;
using OMN2.ViewModels;
using OMN2Core.GPX;
using OMN3.Utils;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.ViewModels
{
    /// <summary>
    /// The open GPX files as a tree for the GPX editor panel: each file, and under an expanded
    /// file or track its waypoints, routes, tracks and segments.
    /// </summary>
    public class GETreeViewModel : BaseViewModel
    {
        private readonly ObservableCollection<TreeViewItemBase> _items = new ObservableCollection<TreeViewItemBase>();
        /// <summary>
        /// Each item is subscribed once only: RefreshList clears _items but not this set, so a
        /// rebuild does not add a second handler that would run RefreshList again for the same
        /// expand. Items that leave the tree stay subscribed.
        /// </summary>
        private readonly HashSet<TreeViewItemBase> _watched = new HashSet<TreeViewItemBase>();
        private readonly DEViewModel _deViewModel = new DEViewModel();
        private TreeViewItemBase _selectedItem;

        /// <summary>
        /// Kept as one collection, so a list bound to it follows every rebuild.
        /// </summary>
        public ObservableCollection<TreeViewItemBase> Items => _items;

        public TreeViewItemBase SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public void RefreshList()
        {
            try
            {
                // The list is cleared before the null check, so with no GPXS the tree is left
                // empty rather than stale.
                _items.Clear();
                if (GPXManager.GPXS == null)
                    return;
                // A copy is iterated, so a change to GPXS during the rebuild does not break the
                // loop.
                foreach (GPX gpx in GPXManager.GPXS.ToList())
                    Add(gpx);
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private void Add(TreeViewItemBase aItem)
        {
            _items.Add(aItem);
            if (_watched.Add(aItem))
                aItem.PropertyChanged += ItemPropertyChanged;
            // Children of a collapsed node are skipped. The list is depth-first, so a node is
            // followed by all of its expanded descendants before its next sibling.
            if (aItem.IsExpanded && aItem.Children != null)
                foreach (var child in aItem.Children.ToList())
                    Add(child);
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of IsExpanded rebuilds the tree. Renames and other property changes
            // leave the list as it is.
            if (e.PropertyName == nameof(TreeViewItemBase.IsExpanded))
                RefreshList();
        }

        /// <summary>
        /// Puts the selected item's statistics in the info panel.
        /// </summary>
        public void ShowInfo()
        {
            try
            {
                var svm = Startup.ServiceProvider.GetService<StatisticsViewModel>();
                if (svm == null || SelectedItem == null)
                    return;

                switch (SelectedItem)
                {
                    case Route route:
                        svm.Set(route);
                        break;
                    case trkseg seg:
                        svm.Set(seg);
                        break;
                    case Track track:
                        svm.Set(track);
                        break;
                    case GPX gpx:
                        svm.Set(gpx, false);
                        break;
                    // A waypoints node shows the statistics of the file GPXManager reports as
                    // selected, not of the node itself.
                    case OMN2.Map.Waypoints _:
                        svm.Set(GPXManager.GetSelectedGpx(), true);
                        break;
                }
                // This runs even when SelectedItem matched no case.
                GPXManager.RefreshGEInfo?.Invoke();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async void ShowMenu()
        {
            try
            {
                if (SelectedItem == null)
                    return;

                var options = new List<string> { "Info", "Goto", "Rename" };
                // A file can only be closed; any other node is deleted.
                if (SelectedItem is GPX)
                    options.Add("Close");
                else
                    options.Add("Delete");

                var action = await App.SharedApp.MainPage.DisplayActionSheet("OMN", "Cancel", null, options.ToArray());
                switch (action)
                {
                    case "Info":
                        ShowInfo();
                        break;
                    case "Goto":
                        SelectedItem.CommandJump.Execute(null);
                        break;
                    case "Rename":
                        await Rename();
                        break;
                    case "Close":
                        await _deViewModel.CloseFile();
                        RefreshList();
                        break;
                    case "Delete":
                        await Delete();
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged without a rethrow because this method is async void. An
                // escaping exception would reach the synchronization context, not a caller.
                ex.LogException();
            }
        }

        /// <summary>
        /// Renames the selected file, or the selected route or track.
        /// </summary>
        public async Task Rename()
        {
            try
            {
                if (SelectedItem == null)
                    return;
                if (SelectedItem is GPX)
                {
                    await _deViewModel.Rename();
                }
                else
                {
                    var name = await MessageBoxShared.ShowInputAsync("Please enter the new name.", "Rename", SelectedItem.name);
                    // A cancelled or blank entry leaves the name unchanged.
                    if (string.IsNullOrWhiteSpace(name))
                        return;
                    SelectedItem.name = name.Trim();
                    // The owning file is marked dirty so the rename is saved. If no file has this
                    // Id, nothing is marked.
                    var gpx = GPXManager.GetGpxFromId(SelectedItem.Id);
                    if (gpx != null)
                        gpx.IsDirty = true;
                }
                RefreshList();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task Delete()
        {
            try
            {
                await GPXManager.DeleteCollection();
                // The map is redrawn without the deleted collection.
                StaticDataNew.ForceRepaint = true;
                // The selection is cleared because it may no longer exist in the tree.
                SelectedItem = null;
                RefreshList();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task CloseAll()
        {
            await _deViewModel.CloseAll();
            SelectedItem = null;
        }
    }
}
