/*
 * Shows one of two child views, a find view or a grid-reference view, keeping the choice in a view
 * model bound to the page. The tap handlers set visibility and the view-model flag together, and
 * InitAsync passes initialization on to the find view.
 */
using OMN3.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace OMN3.UI
{
    public partial class FindPanelMainMacOS : ContentPage
    {
        private readonly FindPanelMainViewModel viewModel;

        public FindPanelMainMacOS()
        {
            InitializeComponent();
            viewModel = new FindPanelMainViewModel();

            // Opens on the find view, matching OnFindTapped.
            findView.IsVisible = true;
            gridRefView.IsVisible = false;

            BindingContext = viewModel;
        }

        public async Task InitAsync()
        {
            // Skips initialization when the find view is null.
            if (findView != null)
                await findView.InitAsync();
        }

        public void OnFindTapped(object sender, EventArgs e)
        {
            viewModel.IsFindSelected = true;
            findView.IsVisible = true;
            gridRefView.IsVisible = false;
        }

        public void OnGridRefTapped(object sender, EventArgs e)
        {
            viewModel.IsFindSelected = false;
            findView.IsVisible = false;
            gridRefView.IsVisible = true;
        }

        public FindView GetFindView()
        {
            return findView;
        }

    }
}
