/*
 * Search page for places, postcodes or roads: the constructor sets the entry placeholder and page
 * title from the filter and binds a FindViewModel that holds that filter, the search command and
 * the download state. The entry gets focus only on the first appearance after construction.
 * Completing text runs the search when allowed; tapping a result selects it, runs the goto command
 * and pops the main navigation stack, while the info button opens a details page over the same
 * view model.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using OMN3.ViewModels;

namespace OMN3.UI
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindPlace : ContentPage
    {
        readonly FindViewModel _FindViewModel;
        /// <summary>
        /// Set at the end of the constructor and cleared on the first OnAppearing, so coming back
        /// from a pushed details page does not refocus the entry.
        /// </summary>
        bool bInit = false;

        public FindPlace(OMN3Core.Find.FindPlaceFilter option)
        {
            InitializeComponent();


            // A filter outside these three cases keeps the placeholder and title from the XAML.
            switch (option)
            {
                case OMN3Core.Find.FindPlaceFilter.Places:
                    TxtPlace.Placeholder = "Place name";
                    this.Title = "Find Place";
                    break;
                case OMN3Core.Find.FindPlaceFilter.Postcodes:
                    TxtPlace.Placeholder = "Postcode";
                    this.Title = "Find Postcode";
                    break;
                case OMN3Core.Find.FindPlaceFilter.Roads:
                    TxtPlace.Placeholder = "Road name";
                    this.Title = "Find Road";
                    break;
            }

            _FindViewModel = new FindViewModel();
            _FindViewModel.CurrentOption = option;
            BindingContext = _FindViewModel;
            bInit = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (bInit)
                TxtPlace.Focus();
            bInit = false;
        }

        protected override bool OnBackButtonPressed() {
            _FindViewModel.CancelDownload();
            // Returning false lets the default back navigation run after the download is
            // cancelled.
            return false;
        }

        void CancelClicked(object sender, EventArgs e)
        {
            // While a download runs, Cancel only stops it and the page stays open; a second press
            // pops the page.
            if (_FindViewModel.Download)
            {
                _FindViewModel.CancelDownload();
            }
            else
                Navigation.PopAsync();  
        }
        void OnTextCompleted(object sender, EventArgs e)
        {
            if (_FindViewModel.SearchCommand.CanExecute(null))
                _FindViewModel.SearchCommand.Execute(null);
        }

        void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem;
            if (item == null) return;
        }

        public void OnInfoClick(object sender, EventArgs e)
        {

            var item = (OMN3Core.Find.ExtendedButton)sender;
            if (item != null)
            {
                var obj = item.Tag;
                // RowPlace items are ignored, so only result items open details.
                if (obj is RowPlace) return;
                _FindViewModel.SearchResultSelectedItem = obj; 
                // The details page gets this same view model and reads the selection set just
                // above.
                var detail = new PlaceDetails(_FindViewModel);
                NavigationPage.SetHasNavigationBar(detail, false);
                Navigation.PushAsync(detail);
            }
            

        }

        public async void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is RowPlace)
                return;

            _FindViewModel.SearchResultSelectedItem = e.Item;
            _FindViewModel.GotoCommand.Execute(null);
            int count = App.SharedApp.MainPage.Navigation.NavigationStack.Count;
            await App.SharedApp.MainPage.Navigation.PopAsync();          
        }
    }

}
