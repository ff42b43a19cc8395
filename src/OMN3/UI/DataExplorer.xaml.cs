using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using OMN2.Map;
using OMN2.ViewModels;
using OMN2Core.GPX;
using OMN3.Utils;
using OMN3.ViewModels;
using OMN3Core.Interfaces.CoreWindows;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
#if __ANDROID__
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
#endif
    public partial class DataExplorer : ContentPage
    {
        private readonly DEViewModel _DEViewModel;
        private readonly ObservableCollection<object> _ListCollection;
        private TreeViewItemBase _SelectedItem;

        public DataExplorer()
        {
            InitializeComponent();
            _DEViewModel = new DEViewModel();
            _ListCollection = new ObservableCollection<object>();
            listView.ItemsSource = _ListCollection;
            RefreshList();
            BindingContext = _DEViewModel;
        }

        #region List_Functions

        private void RefreshList()
        {
            MainThread.BeginInvokeOnMainThread(delegate
            {
                // Clear the entire list
                ClearList();

                // Go through all the GPXs and add the listitems to this.list
                foreach (var file in GPXManager.GPXS)
                {
                    // First add the GPX file itself
                    _ListCollection.Add(file);
                    file.PropertyChanged += NodePropertyChanged;

                    if (file.IsExpanded)
                        ExpandItem(file);
                }
            });
        }

        private void ClearList()
        {
            // Clear the list;
            while (_ListCollection.Count > 0)
            {
                var item = (TreeViewItemBase) _ListCollection[0];
                item.PropertyChanged -= NodePropertyChanged;
                _ListCollection.RemoveAt(0);
            }
        }

        private void ExpandItem(TreeViewItemBase treeItem)
        {
            MainThread.BeginInvokeOnMainThread(delegate
            {
                var index = _ListCollection.IndexOf(treeItem);
                if (index >= 0)
                    foreach (var child in treeItem.Children)
                    {
                        index++;
                        child.PropertyChanged += NodePropertyChanged;
                        _ListCollection.Insert(index, child);

                        if (child.IsExpanded)
                            ExpandItem(child);
                    }
            });
        }

        private void CollapseItem(TreeViewItemBase treeItem)
        {
            var index = _ListCollection.IndexOf(treeItem);
            if (index >= 0)
            {
                index++;
                while (index < _ListCollection.Count && IsDescendant(treeItem, _ListCollection[index]))
                {
                    var child = (TreeViewItemBase) _ListCollection[index];
                    child.PropertyChanged -= NodePropertyChanged;
                    _ListCollection.RemoveAt(index);
                }
            }
        }

        private static bool IsDescendant(TreeViewItemBase parent, object item)
        {
            return parent.Children.Any(c => c == item || IsDescendant(c, item));
        }

        protected override bool OnBackButtonPressed()
        {
            // Remove the item source so we don't do any work when the ObservableList changes as we are closing
            listView.ItemsSource = null;
            Startup.ServiceProvider.GetService<IDEWindow>().Close();

            return true;
        }

        #endregion

        #region Menu_Function

        private async Task ShowMenu()
        {
            var alertTitle = "OMN";
            var options = new List<string>();

            options.Add("Info");

            options.Add("Goto");

            if (_DEViewModel.GPXSelected) options.Add("Close");

            if (_DEViewModel.IsDirty)
            {
                options.Add("Save");
                options.Add("Save as");
            }

            if (_DEViewModel.RenameEnabled) options.Add("Rename");

            if (_DEViewModel.DeleteEnabled) options.Add("Delete");


            var action = await DisplayActionSheet(alertTitle, "Cancel", null, options.ToArray());
            switch (action)
            {
                case null:
                    return;
                case "Goto":
                    if (GPXManager.Waypoints != null && GPXManager.Waypoints.Count > 0 &&
                        StaticDataNew.Map != null)
                        await StaticDataNew.Map.SetCentre(GPXManager.Waypoints[0].wgs84, true);

                    StaticDataNew.ForceRepaint = true;
                    Startup.ServiceProvider.GetService<IDEWindow>().Close();
                    break;
                case "Close":
                    await _DEViewModel.CloseFile();
                    RefreshList();
                    break;
                case "Save":
                    await _DEViewModel.Save();
                    break;
                case "Save as":
                    await _DEViewModel.SaveAs();
                    RefreshList();
                    break;
                case "Rename":
                    await _DEViewModel.Rename();
                    RefreshList();
                    break;
                case "Delete":
                    await _DEViewModel.Delete();
                    RefreshList();
                    break;
                case "Info":
                {
                    ShowInfo();

                    break;
                }
            }
        }

        private async void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var treeItem = (TreeViewItemBase) e.Item;

            // If it is a GPX or Track just expand it
            if (treeItem is GPX || treeItem is Track)
            {
                treeItem.IsExpanded = !treeItem.IsExpanded;
            }
            // Otherwise show the waypoint list
            else
            {
                if (_SelectedItem != null)
                    _SelectedItem.IsSelected = false;

                _SelectedItem = (TreeViewItemBase) e.Item;

                // Select the UUID item in the relevant GPX and the relevant waypoints
                GPXManager.SelectItemById(_SelectedItem.Id);
                GPXManager.SelectWaypointsForListView(_SelectedItem.Id);

                var waypointList = new Waypoints(_DEViewModel);
                NavigationPage.SetHasNavigationBar(waypointList, false);
                Navigation.PushAsync(waypointList);
            }
        }

        private void ItemLongTapped(object sender, ItemTappedEventArgs e)
        {
            if (_SelectedItem != null)
                _SelectedItem.IsSelected = false;

            _SelectedItem = (TreeViewItemBase) e.Item;

            // Select the UUID item in the relevant GPX and the relevant waypoints
            GPXManager.SelectItemById(_SelectedItem.Id);
            GPXManager.SelectWaypointsForListView(_SelectedItem.Id);

            ShowMenu();
        }

        private async void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        private void ExpandedClicked(object sender, ToggledEventArgs e)
        {
        }

        private void DetailsClicked(object sender, EventArgs e)
        {
            var button = (Button) sender;
            var buttonData = _ListCollection.Where(itm => itm == button.CommandParameter).FirstOrDefault();
            _SelectedItem = (TreeViewItemBase) buttonData;

            // Select the UUID item in the relevant GPX and the relevant waypoints
            GPXManager.SelectItemById(_SelectedItem.Id);
            GPXManager.SelectWaypointsForListView(_SelectedItem.Id);

            ShowMenu();
        }

        private void ShowInfo()
        {
            // Update the stats view
            var view = Startup.ServiceProvider.GetService<StatisticsViewModel>();
            if (_SelectedItem is Route)
                view.Set((Route) _SelectedItem);
            else if (_SelectedItem is trkseg)
                view.Set((trkseg) _SelectedItem);
            else if (_SelectedItem is Track)
                view.Set((Track) _SelectedItem);
            else if (_SelectedItem is GPX)
                view.Set((GPX) _SelectedItem, false);

            var infopage = new GPXEditorInfo();
            NavigationPage.SetHasNavigationBar(infopage, false);

            Navigation.PushAsync(infopage);
        }

        private void DetailClicked(object sender, ToggledEventArgs e)
        {
            // Update the stats view from the toggle's row item
            var view = Startup.ServiceProvider.GetService<StatisticsViewModel>();
            sender = ((BindableObject)sender).BindingContext;

            if (sender is Route) view.Set((Route) sender);
            if (sender is trkseg) view.Set((trkseg) sender);
            if (sender is Track) view.Set((Track) sender);
            if (sender is GPX) view.Set((GPX) sender, false);

            if (sender is Waypoints)
            {
                var gpx = GPXManager.GetSelectedGpx();
                view.Set(gpx, true);
            }

            var infopage = new GPXEditorInfo();
            NavigationPage.SetHasNavigationBar(infopage, false);
            Navigation.PushAsync(infopage);
        }

        private async void CloseAllClicked(object sender, EventArgs e)
        {
            await _DEViewModel.CloseAll();
            RefreshList();

            Startup.ServiceProvider.GetService<IDEWindow>().Close();
        }

        private void OnCancel(object sender, EventArgs e)
        {
            Startup.ServiceProvider.GetService<IDEWindow>().Close();
        }

        #endregion

        private void NodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsExpanded")
            {
                var source = (TreeViewItemBase) sender;
                if (source.IsExpanded)
                    ExpandItem(source);
                else
                    CollapseItem(source);
            }
        }
    }
}
