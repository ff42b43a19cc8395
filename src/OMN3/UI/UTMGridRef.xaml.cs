/*
 * A modal page for entering a UTM grid reference: it creates and binds its own view model, focuses
 * the zone entry when shown, passes precision choices to it, and closes after running Go.
 */
using System;
using OMN3.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UTMGridRef : ContentPage
    {
        private readonly GoToGridReferenceViewModel _gotoGridReferenceViewModel;
        
        public UTMGridRef()
        {
            InitializeComponent();
            
            _gotoGridReferenceViewModel = new GoToGridReferenceViewModel();
            // Set before the assignment to BindingContext, so bindings see index 2 when they first
            // read it.
            _gotoGridReferenceViewModel.TabPositionEditSelectedIndex = 2;
            BindingContext = _gotoGridReferenceViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            TxtZone.Focus();
        }

        private void Precision_IndexChanged(object sender, EventArgs e)
        {
            var p = (Picker) sender; 
            // A Picker reports -1 when nothing is selected, and this guard keeps Items from being
            // indexed out of range.
            if (p.SelectedIndex >= 0)
            {
                _gotoGridReferenceViewModel.UtmPrecisionSelectedItem = p.Items[p.SelectedIndex];
            }
        }
        
        private void BtnGo_Tapped(object sender, EventArgs e)
        {
            _gotoGridReferenceViewModel.GoCommand.Execute(null);
            // Pops without animation and without awaiting, right after GoCommand returns.
            Navigation.PopModalAsync(false);
        }
        
        private void AddWaypointTapped(object sender, EventArgs e)
        {
            _gotoGridReferenceViewModel.AddWayPointCommand.Execute(null);
        }
    }
}
