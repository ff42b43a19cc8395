/*
 * Page for entering a latitude/longitude position, backed by its own GoToGridReferenceViewModel.
 * Datum picker choices are copied into the view model. Go runs the view model's go command and
 * closes the modal page, while add-waypoint runs its command and leaves the page open.
 */
using OMN3.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LatLonGridRef : ContentPage
    {
        private readonly GoToGridReferenceViewModel _gotoGridReferenceViewModel;

        public LatLonGridRef()
        {
            InitializeComponent();

            _gotoGridReferenceViewModel = new GoToGridReferenceViewModel();
            // Set before the view model becomes the binding context, so bindings see this value
            // when they first attach.
            _gotoGridReferenceViewModel.TabPositionEditSelectedIndex = 1;

            BindingContext = _gotoGridReferenceViewModel;
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focusing the entry each time the page appears lets the user type at once.
            TxtLatLon.Focus();
        }

        void DatumIndexChanged(object sender, System.EventArgs e)
        {
            var selectedIndex = ((Picker) sender).SelectedIndex;
            // The view model receives the selected item's text, not its index.
            var item = ((Picker) sender).Items[selectedIndex];
            _gotoGridReferenceViewModel.MapDatumSelectedValue = item;
        }

        private void BtnGo_Tapped(object sender, System.EventArgs e)
        {
            _gotoGridReferenceViewModel.GoCommand.Execute(null);
            // The command runs first, then the modal page is dismissed without animation.
            Navigation.PopModalAsync(false);
        }

        private void AddWaypointTapped(object sender, System.EventArgs e)
        {
            // The page stays open, so several waypoints can be added in a row.
            _gotoGridReferenceViewModel.AddWayPointCommand.Execute(null);
        }
    }
}
