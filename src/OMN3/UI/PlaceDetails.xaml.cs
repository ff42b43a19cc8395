/*
 * Modal details page that binds to the caller's find view model and forwards button taps to that
 * model's commands, so the page and its caller share one state.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OMN3.ViewModels;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaceDetails : ContentPage
    {
        private readonly FindViewModel _FindViewModel;

        public PlaceDetails(FindViewModel findViewModel)
        {
            InitializeComponent();
            _FindViewModel = findViewModel;
            BindingContext = _FindViewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private void GotoClicked(object sender, EventArgs e)
        {
            _FindViewModel.GotoCommand.Execute(null);
            // Closes this page only after the go-to command has run.
            Navigation.PopModalAsync();
        }

        void AddWaypointClicked(object sender, EventArgs e)
        {
            _FindViewModel.AddWayPointCommand.Execute(null);
            // The button stays disabled for the rest of this page's life, so one visit adds at
            // most one waypoint.
            BtnAddWaypoint.IsEnabled = false;
        }
    }
}
