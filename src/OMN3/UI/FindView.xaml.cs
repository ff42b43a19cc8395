/*
 * Code-behind for a search panel where the user picks a filter (places, postcodes or roads), runs
 * a search and jumps to a result. The constructor wires the checkboxes, the text entry and a
 * shared map-focus event. InitAsync creates and initialises the FindViewModel, copies the checked
 * filter into it and makes it the binding context. It must finish before any handler runs, since
 * they all use the view model. Focus passes between the map and the entry through
 * StaticDataNew.MapFocusChanged, which this view both raises and listens to.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OMN3Core.Find;
using System;
using OMN3.ViewModels;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindView : ContentView
    {
        /// <summary>
        /// Null until InitAsync runs, and every handler below dereferences it.
        /// </summary>
        FindViewModel _FindViewModel;

        public FindView()
        {
            InitializeComponent();
            ChkPlaces.CheckedChanged += ChkPlaces_CheckedChanged;
            ChkPostCode.CheckedChanged += ChkPostCode_CheckedChanged;
            ChkRoadName.CheckedChanged += ChkRoadName_CheckedChanged;
            TxtPlace.Focused += TxtPlace_Focused;
            OMN3.Utils.StaticDataNew.MapFocusChanged += MapFocused;
        }

        /// <summary>
        /// The shared IsMapFocused flag is updated first either way; while the map has focus, the
        /// entry and result list are unfocused and disabled so input goes to the map.
        /// </summary>
        public void MapFocused(bool isFocused)
        {
            OMN3.Utils.StaticDataNew.IsMapFocused = isFocused;
            if (isFocused)
            {
                TxtPlace.Unfocus();
                TxtPlace.IsEnabled = false;
                lstView.Unfocus();
                lstView.IsEnabled = false;
            }
            else
            {
                TxtPlace.IsEnabled = true;
                lstView.IsEnabled = true;
            }
        }

        private void TxtPlace_Focused(object sender, FocusEventArgs e)
        {
            // Tells every listener, MapFocused on this view included, that the map has lost focus.
            OMN3.Utils.StaticDataNew.MapFocusChanged?.Invoke(false);
        }


        private void BtnSearch_Clicked(object sender, EventArgs e)
        {
            if (_FindViewModel.SearchCommand.CanExecute(null))
            {
                _FindViewModel.SearchCommand.Execute(null);
            }
            // Once the search command has been run, the first result row, if there is one, becomes
            // the list selection.
            if (_FindViewModel.Rows != null && _FindViewModel.Rows.Count > 0)
            {
                lstView.SelectedItem = _FindViewModel.Rows[0];
            }
        }

        private void OnTextCompleted(object sender, EventArgs e)
        {
            OMN3.Utils.StaticDataNew.MapFocusChanged?.Invoke(false);

            if (_FindViewModel.SearchCommand.CanExecute(null))
            {
                _FindViewModel.SearchCommand.Execute(null);
            }
        }

        private void ChkRoadName_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                _FindViewModel.CurrentOption = FindPlaceFilter.Roads;
                _FindViewModel.ShowInfoPanel = false;
            }
            else
            {
                // If CurrentOption still names roads, the uncheck is undone so the active filter
                // stays checked; if another box has already taken over CurrentOption, the uncheck
                // stands.
                if (_FindViewModel.CurrentOption == FindPlaceFilter.Roads)
                {
                    ChkRoadName.IsChecked = true;
                }
            }
        }

        private void ChkPostCode_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                _FindViewModel.CurrentOption = FindPlaceFilter.Postcodes;
                // Same pattern as the road handler: choosing a filter hides the info panel, and
                // unchecking the active filter is reverted.
                _FindViewModel.ShowInfoPanel = false;
            }
            else
            {
                if (_FindViewModel.CurrentOption == FindPlaceFilter.Postcodes)
                {
                    ChkPostCode.IsChecked = true;
                }
            }
        }

        private void ChkPlaces_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                _FindViewModel.CurrentOption = FindPlaceFilter.Places;
                _FindViewModel.ShowInfoPanel = false;
            }
            else
            {
                if (_FindViewModel.CurrentOption == FindPlaceFilter.Places)
                {
                    ChkPlaces.IsChecked = true;
                }
            }
        }

        bool bInit;
        public async Task InitAsync()
        {
            _FindViewModel = new FindViewModel();
            await _FindViewModel.InitAsync();
            // The first checked box in the order places, postcodes, roads wins; if none is
            // checked, CurrentOption keeps whatever FindViewModel.InitAsync left.
            if (ChkPlaces.IsChecked)
            {
                _FindViewModel.CurrentOption = FindPlaceFilter.Places;
            }
            else if (ChkPostCode.IsChecked)
            {
                _FindViewModel.CurrentOption = FindPlaceFilter.Postcodes;
            }
            else if (ChkRoadName.IsChecked)
            {
                _FindViewModel.CurrentOption = FindPlaceFilter.Roads;
            }
            // The binding context is set only after the filter has been copied, so bindings first
            // see the matching option.
            this.BindingContext = _FindViewModel;
            bInit = true;
        }

        
        public void CancalDownload()
        {
            _FindViewModel.CancelDownload();
        }

        public void OnInfoClick(object sender, EventArgs e)
        {
            // The button's Tag carries the result row to go to.
            var s = (ExtendedButton)sender;
            Go(s.Tag);
        }

        public async void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // RowPlace items are ignored and change neither the selection nor the panel.
            if (e.Item is RowPlace)
            {
                return;
            }
            // Tapping the already selected item toggles the info panel, while tapping a new one
            // always opens it; for example, tapping A shows it, tapping A again hides it, and
            // tapping B shows it.
            if (_FindViewModel.SearchResultSelectedItem == e.Item)
            {
                _FindViewModel.ShowInfoPanel = !_FindViewModel.ShowInfoPanel;
            }
            else
            {
                _FindViewModel.ShowInfoPanel = true;
            }

            _FindViewModel.SearchResultSelectedItem = e.Item;
        }

        async void Go(object item)
        {
            OMN3.Utils.StaticDataNew.MapFocusChanged?.Invoke(false);

            if (item is RowPlace)
            {
                return;
            }
            // The item becomes the selection before GotoCommand runs, then the current page is
            // popped off the navigation stack.
            _FindViewModel.SearchResultSelectedItem = item;
            _FindViewModel.GotoCommand.Execute(null);
            var c = App.SharedApp.MainPage.Navigation.NavigationStack.Count;
            await App.SharedApp.MainPage.Navigation.PopAsync();
        }
    }
}
