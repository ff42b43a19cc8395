/*
 * Lets the user enter a grid reference in one of three formats chosen by a picker, showing only
 * the matching input panel. It creates a GoToGridReferenceViewModel, binds to it, and copies each
 * picker choice into it. The Go button runs the view model's go command and then leaves the page;
 * another tap runs its add-waypoint command.
 */
using System;
using OMN3.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridRefView : ContentView
    {
        readonly GoToGridReferenceViewModel _gotoGridReferenceViewModel;

        public GridRefView()
        {
            InitializeComponent();

            _gotoGridReferenceViewModel = new GoToGridReferenceViewModel();

            // The chained assignment sets the view model's index to 0 and then gives the picker
            // that same value, so both start on the first format.
            pickerGridRef.SelectedIndex = _gotoGridReferenceViewModel.TabPositionEditSelectedIndex = 0;

            BindingContext = _gotoGridReferenceViewModel;
        }
        void GridRef_IndexChanged(object sender, EventArgs e)
        {
            var Picker = (Picker)sender;

            _gotoGridReferenceViewModel.TabPositionEditSelectedIndex = Picker.SelectedIndex;

            // An index outside 0 to 2, such as -1 when nothing is selected, leaves the panels as
            // they were.
            switch (Picker.SelectedIndex)
            {
                case 0:
                    StkNatGridRef.IsVisible = true;
                    StkLatLonGrifRef.IsVisible = false;
                    StkUTMGrifRef.IsVisible = false;
                    break;
                case 1:
                    StkNatGridRef.IsVisible = false;
                    StkLatLonGrifRef.IsVisible = true;
                    StkUTMGrifRef.IsVisible = false;
                    break;
                case 2:
                    StkNatGridRef.IsVisible = false;
                    StkLatLonGrifRef.IsVisible = false;
                    StkUTMGrifRef.IsVisible = true;
                    break;
            }
        }

        void DatumIndexChanged(object sender, EventArgs e)
        {
            var Picker = (Picker)sender;
            // Stores the chosen item's text, not its index.
            _gotoGridReferenceViewModel.MapDatumSelectedValue = Picker.Items[Picker.SelectedIndex];
        }

        void Precision_IndexChanged(object sender, EventArgs e)
        {
            var Picker = (Picker)sender;
            _gotoGridReferenceViewModel.OSPrecisionSelectedValue = Picker.Items[Picker.SelectedIndex];
        }

        void BtnGo_Tapped(object sender, EventArgs e)
        {
            _gotoGridReferenceViewModel.GoCommand.Execute(null);
            // Pops the current page without animation once the command has been called.
            Navigation.PopAsync(false);
        }

        void AddWaypointTapped(object sender, EventArgs e)
        {
            _gotoGridReferenceViewModel.AddWayPointCommand.Execute(null);
        }
    }
}
