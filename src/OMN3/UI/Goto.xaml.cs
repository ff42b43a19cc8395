/*
 * Code-behind for a page offering "Go To..." options. Tapping a list item matches its text against
 * fixed labels and pushes the matching grid-reference or search page onto the app-wide main page's
 * navigation stack, with that page's navigation bar hidden. Cancel pops a modal from this page's
 * own navigation.
 */
using System;



using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OMN3Core;

namespace OMN3.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Goto : ContentPage
	{
        public Goto()
		{
            InitializeComponent();
        }
        public void Item_Tapped(object sender, ItemTappedEventArgs e)
        {
            //  Opens the page for the chosen "Go To..." option
            String transferred = ((String)(e.Item));
            // Matching is exact and case-sensitive, so these labels must equal the list's item
            // text.
            if(transferred == "National Grid UK")
            {
                NationalGridRef gotoPage = new NationalGridRef();
                // The bar is hidden before the push so the new page never shows it.
                NavigationPage.SetHasNavigationBar(gotoPage, false);
                // The push is not awaited, so the handler returns before navigation finishes.
                App.SharedApp.MainPage.Navigation.PushAsync(gotoPage);
            }
            else if (transferred == "Latitude and Longitude")
            {
                LatLonGridRef gotoPage = new LatLonGridRef();
                NavigationPage.SetHasNavigationBar(gotoPage, false);
                App.SharedApp.MainPage.Navigation.PushAsync(gotoPage);
            }
            else if (transferred == "UTM")
            {
                UTMGridRef gotoPage = new UTMGridRef();
                NavigationPage.SetHasNavigationBar(gotoPage, false);
                App.SharedApp.MainPage.Navigation.PushAsync(gotoPage);
            }
            else if (transferred == "Place")
            {
                // Place, Postcode and Road searches share one page and differ only in the filter
                // passed.
                FindPlace gotoPage= new FindPlace(OMN3Core.Find.FindPlaceFilter.Places);
                NavigationPage.SetHasNavigationBar(gotoPage, false);
                App.SharedApp.MainPage.Navigation.PushAsync(gotoPage);
            }
            else if (transferred == "Postcode")
            {
                FindPlace gotoPage = new FindPlace(OMN3Core.Find.FindPlaceFilter.Postcodes);
                NavigationPage.SetHasNavigationBar(gotoPage, false);
                App.SharedApp.MainPage.Navigation.PushAsync(gotoPage);
            }
            else if (transferred == "Road")
            {
                FindPlace gotoPage = new FindPlace(OMN3Core.Find.FindPlaceFilter.Roads);
                NavigationPage.SetHasNavigationBar(gotoPage, false);
                App.SharedApp.MainPage.Navigation.PushAsync(gotoPage);
            }
            else
            {
                // Any unrecognised label does nothing.
                return;
            }
           

        }

        public void OnCancel(object sender, EventArgs e)
        {
            // The true argument animates the dismissal.
            this.Navigation.PopModalAsync(true);
        }

	}
}
