/*
 * Hosts a list of GMItem entries bound to a GMViewModel and rebuilds that list whenever the data
 * changes. The view model fires RefreshUI, and GMItem calls RefreshFolder; both paths reassign
 * listView.ItemsSource from gmViewModel.Items. Item taps and menu-icon taps are passed to the view
 * model.
 */
using System;
using System.Threading.Tasks;
using OMN2Core.GPX;
using OMN3.Models;
using OMN3.ViewModels;
using Xamarin.Forms;

namespace OMN3.UI
{
    public partial class GMView : ContentView
    {
        /// <summary>
        /// ViewModel
        /// </summary>
        private readonly GMViewModel gmViewModel = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public GMView()
        {
            InitializeComponent();   

            gmViewModel = new GMViewModel();
            BindingContext = gmViewModel;
            // RefreshFolder is set on the GMItem type itself, so the most recently constructed
            // GMView receives every folder refresh.
            GMItem.RefreshFolder = CollpaseAndExpand;
            gmViewModel.RefreshUI += RefreshUI;
        
        }

        private void RefreshUI()
        {
            listView.ItemsSource = gmViewModel.Items;
        }

        /// <summary>
        /// Returns the Viewmodel for this view
        /// </summary>
        /// <returns></returns>
        public GMViewModel GetViewModel()
        {
            return gmViewModel;
        }

        private async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing ItemsSource to null first makes the later assignment a real change even
            // when Items is the same collection object.
            listView.ItemsSource = null;
            await gmViewModel.TapToOpen(e.Item);
            listView.ItemsSource = gmViewModel.Items;
            // Centers the tapped item again after the rebuild, without animation.
            listView.ScrollTo(e.Item, ScrollToPosition.Center, false);
        }

        

        /// <summary>
        /// The folder argument is unused; the whole list is reloaded.
        /// </summary>
        public async Task CollpaseAndExpand(GMItem folder)
        {
            listView.ItemsSource = null;
            await gmViewModel.RefreshList();
            listView.ItemsSource = gmViewModel.Items;

        }

        // Called when menu button is pressed
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // retreive the context
            var context = ((Image)sender).BindingContext;
            if(context != null )
            {

                // GMItem is tested before TreeViewItemBase, and any other context type is ignored.
                if (context is GMItem)
                {
                    GMItem gMItem = ((Xamarin.Forms.Image)sender).BindingContext as GMItem;
                    
                    gmViewModel.ShowMenu(gMItem);
                }
                else if(context is TreeViewItemBase)
                {
                    TreeViewItemBase treeView = ((Xamarin.Forms.Image)sender).BindingContext as TreeViewItemBase;
                    gmViewModel.ShowMenu(treeView);
                }
            }
        }

    }
}
