/*
 * Shows the waypoints held by GPXManager in a list and acts on the one the user picks. Tapping a
 * row or its info button moves a selected flag from the previous waypoint to the new one, and
 * keeps that waypoint in _SelectedItem for the later steps. The info button opens an action sheet
 * whose choices centre the map on the waypoint, delete it, edit it, or push a details page. Going
 * to a waypoint, whether from the sheet or from the details page, centres the map if one exists,
 * forces a repaint and closes the window.
 */
using OMN3.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OMN3.ViewModels;
using OMN2.Map;
using OMN3Core.Interfaces.CoreWindows;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI {
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class Waypoints : ContentPage {

        private readonly DEViewModel _DEViewModel;
        /// <summary>
        /// Shared by every handler below: each one clears the old item's flag before setting the
        /// new one's, and the menu steps assume it is already set.
        /// </summary>
        private Waypoint _SelectedItem;
        /// <summary>
        /// Kept so OnGoto can unsubscribe from the page that raised it.
        /// </summary>
        private WaypointDetails _WaypointDetailsPage;

        public Waypoints ( DEViewModel viewModel ) {

            InitializeComponent();

            _DEViewModel = viewModel;

            // Binds GPXManager's waypoint collection itself to the list.
            listView.ItemsSource = GPXManager.Waypoints;

        }

        public async void ItemTapped ( object sender, ItemTappedEventArgs e ) {

            if ( _SelectedItem != null ) {
                _SelectedItem.IsSelected = false;
            }

            _SelectedItem = (Waypoint)e.Item;

            GPXManager.SelectItemById( _SelectedItem.Id );

            _SelectedItem.IsSelected = true;

        }

        private async Task ShowMenu ( ) {

            var options = new List<string>();
            options.Add( "Info" );
            options.Add( "Goto" );

            // Delete and Edit are offered only when the view model allows deleting.
            if ( _DEViewModel.DeleteEnabled ) {
                options.Add( "Delete" );
                options.Add( "Edit" );
            }

            string action = await DisplayActionSheet( "OMN" , "Cancel" , null , options.ToArray() );
            switch ( action ) {
                case null:
                    break;

                case "Goto":

                    _SelectedItem.IsSelected = true;

                    // With no map, centring is skipped, but the repaint flag is still set and the
                    // window still closes.
                    if ( StaticDataNew.Map != null ) {
                        await StaticDataNew.Map.SetCentreWP( _SelectedItem , true );
                    }
                    StaticDataNew.ForceRepaint = true;
                    Startup.ServiceProvider.GetService<IDEWindow>().Close();
                    break;

                case "Delete":
                    _DEViewModel.Delete();
                    break;

                case "Edit":
                    Startup.ServiceProvider.GetService<IEditWaypointWindow>().Show();
                    break;

                case "Info":
                    ShowInfo();
                    break;

                // "Cancel" lands here and does nothing.
                default:
                    break;
            }
        }

        private void InfoTapped ( object sender , EventArgs e ) {

            if ( _SelectedItem != null ) {
                _SelectedItem.IsSelected = false;
            }

            var menuButton = (Button)sender;
            // Each row's button carries that row's waypoint as its binding context.
            _SelectedItem = (Waypoint)menuButton.BindingContext;
            _SelectedItem.IsSelected = true;

            ShowMenu();

        }

        private void ShowInfo () {

            GPXManager.SelectItemById( _SelectedItem.Id );
            _WaypointDetailsPage = new WaypointDetails( _SelectedItem );
            _WaypointDetailsPage.OnGoto += OnGoto;

            NavigationPage.SetHasNavigationBar( _WaypointDetailsPage , false );
            Navigation.PushAsync( _WaypointDetailsPage , false );

        }

        private async Task OnGoto () {

            // Detach first, so the details page no longer calls back here.
            _WaypointDetailsPage.OnGoto -= OnGoto;

            _SelectedItem.IsSelected = true;

            if ( StaticDataNew.Map != null ) {
                await StaticDataNew.Map.SetCentreWP( _SelectedItem , true );
            }

            StaticDataNew.ForceRepaint = true;

            Startup.ServiceProvider.GetService<IDEWindow>().Close();

        }

    }
}
