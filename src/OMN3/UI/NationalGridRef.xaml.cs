/*
 * Code-behind for a modal page that creates its own grid-reference view model, binds the page to
 * it, and passes picker, Go and add-waypoint events on to that model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OMN3.ViewModels;

namespace OMN3.UI
{
    

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NationalGridRef : ContentPage
    {
        private readonly GoToGridReferenceViewModel _gotoGridReferenceViewModel;
       
        public NationalGridRef()
        {
            InitializeComponent();
           
            _gotoGridReferenceViewModel = new GoToGridReferenceViewModel();
            // Start on the first tab with prefix letters on, set before binding so the controls
            // first show these values.
            _gotoGridReferenceViewModel.TabPositionEditSelectedIndex = 0;
            _gotoGridReferenceViewModel.OSUsePrefixLettersBoxCheckBox = true;
            this.BindingContext = _gotoGridReferenceViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // With prefix letters on, input starts in the combined grid-location box; otherwise in
            // the separate easting field.
            if (_gotoGridReferenceViewModel.OSUsePrefixLettersBoxCheckBox)
            {
                TxtGridLocation.Focus();
            }
            else
            {
                TxtEasting.Focus();
            }

        }

        private void Precision_IndexChanged(object sender, EventArgs e)
        {
            Picker picker = (Picker)sender;
            // Stores the selected item's text rather than its index.
            _gotoGridReferenceViewModel.OSPrecisionSelectedValue = picker.Items[picker.SelectedIndex];
        }

        private void BtnGo_Tapped(object sender, EventArgs e)
        {
            _gotoGridReferenceViewModel.GoCommand.Execute(null);
            // Closes this modal page without animation after the Go command has run; the returned
            // task is not awaited.
            Navigation.PopModalAsync(false);
        }

        private void AddWaypointTapped(object sender, EventArgs e)
        {
            _gotoGridReferenceViewModel.AddWayPointCommand.Execute(null);
        }
    }
}
