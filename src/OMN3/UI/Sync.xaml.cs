/*
 * Page that builds its own SyncViewModel, binds the XAML to it, and stops the hardware back button
 * from leaving the page.
 */
using OMN3.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Sync : ContentPage
    {
        private readonly SyncViewModel _syncViewModel;

        public Sync()
        {
            InitializeComponent();

            _syncViewModel = new SyncViewModel();

            BindingContext = _syncViewModel;
        }

        public async System.Threading.Tasks.Task DoSync()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so no back navigation happens.
            return true;
        }
    }
}
