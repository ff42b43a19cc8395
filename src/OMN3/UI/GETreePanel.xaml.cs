/*
 * Runs a panel that shows a tree of GPX items, keeping a view model's selection in step with
 * GPXManager's selection. The constructor builds the view model, loads its list and binds the list
 * view to the view model's Items. A tap moves the selection flag and shows info, or toggles
 * expansion when a GPX or Track row is tapped again. Long taps and detail buttons select the item
 * and its waypoints, then show a menu. A detail toggle fills the shared statistics model and
 * pushes an info page, and menu clicks are dispatched by their text.
 */
using System;
using OMN3.ViewModels;
using Xamarin.Forms;
using OMN2Core.GPX;
using System.Linq;
using System.Collections.Generic;
using OMN2.Map;
using Microsoft.Extensions.DependencyInjection;

namespace OMN3.UI
{
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class GETreePanel : ContentView
	{
		GETreeViewModel viewModel;

		public GETreePanel()
		{
			InitializeComponent();

			viewModel = new GETreeViewModel();

			// The list is loaded before BindingContext and ItemsSource are set, so the first
			// binding already sees the items.
			Refresh();

			BindingContext = viewModel;

			listViewGM.ItemsSource = viewModel.Items;
        }

		public void Refresh()
		{			
			viewModel.RefreshList();
		}

		async void ItemTapped(object sender, ItemTappedEventArgs e)
        {
			// The selection is re-read from GPXManager on each tap, so the comparison below is
			// against the manager's current item.
			viewModel.SelectedItem = GPXManager.SelectedTreeViewItem();
					
			// e.Item is typed object, so this is a reference comparison with the selected item.
			bool samer = viewModel.SelectedItem == e.Item;

			var eItem = (TreeViewItemBase)e.Item;

			// Re-tapping an already selected GPX or Track toggles its expansion; re-tapping any
			// other type does nothing.
			if (eItem is OMN2.Map.GPX || eItem is Track)
            {
				if (samer)
                {
					eItem.IsExpanded = !eItem.IsExpanded;
				}
			}
			
			if (!samer)
			{
				// The old item's flag is cleared first so that only one row shows as selected.
				if (viewModel.SelectedItem != null)
				    viewModel.SelectedItem.IsSelected = false;

				viewModel.SelectedItem = eItem;

				GPXManager.SelectItemById( viewModel.SelectedItem.Id );

				viewModel.SelectedItem.IsSelected = true;

				viewModel.ShowInfo();
			}
		}


		List<MenuItem> GetMenuItems()
        {
			List<MenuItem> itms = new List<MenuItem>();

			if (App.SharedApp.MenuVM.DeleteEnabled)
				itms.Add(new MenuItem { Text = "Delete" });

			var miWpIcon = new MenuItem { Text = App.SharedApp.MenuVM.WaypointIcon };
			
			var miWpStyle =	new MenuItem { Text = App.SharedApp.MenuVM.WaypointStyle };

			itms.Add(miWpIcon);
			itms.Add(miWpStyle);

			return itms;
		}

		void ItemLongTapped(object sender, ItemTappedEventArgs e)
        {
			// A long tap always replaces the selection and never toggles expansion, and it also
			// selects the item's waypoints for the list view before the menu shows.
			if (viewModel.SelectedItem != null)
				viewModel.SelectedItem.IsSelected = false;

			viewModel.SelectedItem = (TreeViewItemBase)e.Item;

			GPXManager.SelectItemById(viewModel.SelectedItem.Id);
			GPXManager.SelectWaypointsForListView(viewModel.SelectedItem.Id);

			viewModel.ShowMenu();
		}

		void DetailsClicked(object sender, EventArgs e)
        {
			var button = (Button)sender;

			// The row is found by reference match against the button's CommandParameter; with no
			// match, FirstOrDefault yields null.
			var smtg = viewModel.Items.Where(itm => itm == button.CommandParameter).FirstOrDefault();

			viewModel.SelectedItem = (TreeViewItemBase)smtg;

			GPXManager.SelectItemById(viewModel.SelectedItem.Id);
			GPXManager.SelectWaypointsForListView(viewModel.SelectedItem.Id);

			viewModel.ShowMenu();
		}

		void DetailClicked(object sender, ToggledEventArgs e)
		{
			// We need to set a statistics view model to the info page based on either the selected Route or selected Track locate these as follows

			// First, get reference to the statisticviewmodel
			var svm = Startup.ServiceProvider.GetService<OMN2.ViewModels.StatisticsViewModel>();

			// The toggle's row item's runtime type decides which overload fills the statistics
			// model; an item of none of these types leaves it unchanged.
			sender = ((BindableObject)sender).BindingContext;
			if (sender is OMN2.Map.Route)
			{
				// set the selected route into the view model
				svm.Set((OMN2.Map.Route)sender);
			}

			if (sender is OMN2.Map.trkseg)
			{
				// set the selected segment into the view model
				svm.Set((OMN2.Map.trkseg)sender);
			}

			if (sender is OMN2.Map.Track)
			{
				// set the selected track into the view model
				var trk = (OMN2.Map.Track)sender;

				svm.Set(trk);
			}

			if (sender is OMN2.Map.GPX)
			{
				// set the selected GPX into the view model
				var gpx = (OMN2.Map.GPX)sender;

				// A GPX row passes false, while a Waypoints row passes the manager's selected GPX
				// with true.
				svm.Set(gpx, false);
			}

			if (sender is Waypoints)
			{
				var gpx = GPXManager.GetSelectedGpx();

				svm.Set( gpx, true);
			}


			// Now push the Info page
			var infoPage = new GPXEditorInfo();

			NavigationPage.SetHasNavigationBar(infoPage, false);
			// The info page reads the statistics model filled above, so the Set calls must run
			// before this push.
			Navigation.PushAsync(infoPage, true);
		}


		async void CloseAllClicked(object sender, EventArgs e)
        {
			// Closing is awaited before the refresh, so the list no longer shows the closed items.
			await viewModel.CloseAll();
						
			viewModel.RefreshList();

			var idew = Startup.ServiceProvider.GetService<OMN3Core.Interfaces.CoreWindows.IDEWindow>();

			idew.Close();
		}

		void OnCancel(object sender, EventArgs e)
		{
			var idew = Startup.ServiceProvider.GetService<OMN3Core.Interfaces.CoreWindows.IDEWindow>();

			idew.Close();
		}

		async void OnMenuItemClick(object sender, EventArgs e)
		{
			var mi = sender as MenuItem;
			var menuItemSelected = mi.BindingContext as Waypoints;

			// Menu actions are chosen by exact text match, and text that matches no branch does
			// nothing; "Delete" is the text that GetMenuItems adds.
			if( mi.Text.Equals("Delete"))
            {
				viewModel.Delete();
				return;
			}


			if (mi.Text.Equals("Waypoint Icon"))
            {				
				var lineStyles = await  Icons.CreateAsync( RouteEditingIconOption.WpIcon );
				NavigationPage.SetHasNavigationBar(lineStyles, false);

				// Each editor page is wrapped in a NavigationPage with its bar hidden and pushed
				// modally with no animation.
				await App.SharedApp.MainPage.Navigation.PushModalAsync(new NavigationPage(lineStyles), false);
				return;
			}


			if (mi.Text.Equals("Waypoint Style"))
			{				
				var lineStyles = new IconStyles(RouteEditingIconStyleOption.WpIconStyle);
				NavigationPage.SetHasNavigationBar(lineStyles, false);

				await App.SharedApp.MainPage.Navigation.PushModalAsync(new NavigationPage(lineStyles), false);
				return;
			}
			
			if (mi.Text.Equals("Rename"))
            {
				viewModel.Rename();
				return;
            }
		
			if (mi.Text.Equals("Line Style"))
			{				
				var lineStyles = new LineStyles(RouteEditingLineStyleOption.LineStyle);
				NavigationPage.SetHasNavigationBar(lineStyles, false);

				await App.SharedApp.MainPage.Navigation.PushModalAsync(new NavigationPage(lineStyles), false);
				return;
			}
		}
	}
}
