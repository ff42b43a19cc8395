/*
 * A Xamarin.Forms page that shows a view model's items in a ListView and passes taps on rows and
 * icons to that view model. The constructor creates the view model and binds the page to itself.
 * It also reloads the list whenever the view model raises RefreshUI and whenever GMItem's
 * RefreshFolder hook is called. Refresh marks GPX files that GPXManager reports as open as
 * expanded and shown on the map, and expands their parent folders, before rebinding the list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using OMN2.Map;
using OMN2Core.GPX;
using OMN3.Models;
using OMN3.ViewModels;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Forms;
using ListView = Xamarin.Forms.ListView;

namespace OMN3.UI
{
    public partial class GM : ContentPage
    {
        private GEEditorInfoPanel geInfoPanel = null;
        /// <summary>
        /// While a menu from an earlier icon tap is still being awaited, later taps are ignored.
        /// </summary>
        bool isTapped = false;

        public GM()
        {
            InitializeComponent();
            listView.ItemTemplate = new DataTemplate(CreateItemCell);
            // The info panel starts collapsed to zero height and hidden.
            StkInfoPanel.HeightRequest = 0.0;
            StkInfoPanel.IsVisible = false;
            GMVM = new ViewModels.GMViewModel();
            BindingContext = this;
             GMItem.RefreshFolder = CollpaseAndExpand;
            GMVM.RefreshUI += RefreshUI;
        }

        public async Task Init()
        {
            try
            {
                await GMVM?.Init();
            }
            catch (Exception ex)
            {
                // The exception is passed to LogException, and whatever that returns is thrown.
                throw ex.LogException();
            }
        }

        public void RefreshUI()
        {
            listView.ItemsSource = GMVM.Items;
        }

        public void Refresh()
        {
            ObservableCollection<INotifyPropertyChanged> items = GMVM.Items;
            if (items != null && items.Count > 0)
            {
                foreach (var item in GMVM.Items)
                {
                    if (item is GpxFile)
                    {
                        var i = items.IndexOf(item);
                        // IndexOf locates the item's position so the flags are set on the element
                        // stored in the collection; -1 means the item was not found.
                        if (i != -1 && GPXManager.IsOpen(((GpxFile)item).Id))
                        {
                            (items[i] as GpxFile)!.IsExpanded = (items[i] as GpxFile)!.ShowOnMap = true;
                            var g = App.SharedApp.OpenVM.GetParentFolder(item as GpxFile);
                            if(g != null)
                                g!.IsExpanded = true;
                        }
                    }
                }
            }
            GMVM.Items = items;          
            listView.ItemsSource = GMVM.Items;
        }

        public GMViewModel GMVM
        {
            get;
            private set;
        }

        public GMViewModel GetViewModel()
        {
            return GMVM;
        }

        private async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            await GMVM.TapToOpen(e.Item);
        }

        public async Task CollpaseAndExpand(GMItem folder)
        {
            // Clearing ItemsSource first makes the ListView rebind even when RefreshList leaves
            // the same collection instance in Items.
            listView.ItemsSource = null;
            await GMVM.RefreshList();
            listView.ItemsSource = GMVM.Items;
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (isTapped)
                return;
            isTapped = true;
            var img = sender as Image;
            var invoker = img.BindingContext;
            if (invoker != null)
            {
                // GMItem is tested before TreeViewItemBase, so an object of both types uses the
                // GMItem overload; any other binding context shows no menu.
                if (invoker is GMItem)
                {
                    var f = img.BindingContext as GMItem;
                    await GMVM.ShowMenu(f);
                }
                else if (invoker is TreeViewItemBase)
                {
                    var f = img.BindingContext as TreeViewItemBase;
                    await GMVM.ShowMenu(f);
                }
                
            }
            isTapped = false;
        }
    }
}
