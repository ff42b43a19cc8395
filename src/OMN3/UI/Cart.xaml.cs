/*
 * Builds a cart page bound to a CartViewModel through an async factory, which checks connectivity
 * and awaits the view model's Load before handing the page back; a tap closes the page by popping
 * it from the navigation stack.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using OMN3.Services;
using omn3Functions.Shared.Suppot.Utils;

using OMN3Core.ViewModels;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Cart : ContentPage
    {
        /// <summary>
        /// The constructor is private, so callers use CreateAsync, which loads the view model's
        /// data before returning the page.
        /// </summary>
        private Cart()
        {
            InitializeComponent();

            this.ViewModel = new CartViewModel();
            this.BindingContext = ViewModel;
        }

        public static async Task<Cart> CreateAsync()
        {
            try
            {
                // When offline, the user sees an alert and the caller gets null, so callers must
                // check for null before navigating.
                if (CoreDeviceServices.Connectivity)
                {
                    Cart cart = new Cart();

                    await cart.ViewModel.Load();
                    return cart;
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert("Error", "An internet connection is required to view the available subscriptions", "Ok");
                }
                return null;
            }
            catch (Exception ex)
            {
                // The exception is passed through LogException and the result is rethrown.
                throw (ex.LogException());
            }
        }

        #region Properties

        public CartViewModel ViewModel { get; set; }

        #endregion

        #region Methods
        public void ClosePage()
        {
            try
            {
                // This starts an animated pop of the page without awaiting it.
                Navigation.PopAsync(true);
            }
            catch (Exception ex)
            {
                throw (ex.LogException());
            }
        }

        /// <summary>
        /// Handles a tap by closing the page.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ClosePage();
        }

        #endregion
    }
}
