/*
 * Page for editing a waypoint that binds its XAML to itself and reads its view model from the
 * shared app. Both the hardware back button and the cancel handler close it through the registered
 * window service.
 */
using OMN3.ViewModels;
using OMN3Core.Interfaces.CoreWindows;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OMN3.UI;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditWaypoint : ContentPage
     {
        public EditWaypoint()
        {
            InitializeComponent();
            // Binding to the page itself lets XAML paths reach EditWaypointVM through this page.
            BindingContext = this;
        }

        public EditWaypointViewModel EditWaypointVM
        {
            get { return App.SharedApp.EditWaypointVM; }
        }

        protected override bool OnBackButtonPressed()
        {
            ClosePage();
            // Returning true marks the back press as handled, so default navigation does not also
            // pop the page.
            return (true);
        }

        public void OnCancel(object sender, EventArgs e)
        {
            ClosePage();
        }

        public void ClosePage()
        {
            Startup.ServiceProvider.GetService<IEditWaypointWindow>().Close();
        }
    }
}
