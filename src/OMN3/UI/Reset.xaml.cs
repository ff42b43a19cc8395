/*
 * Runs reset operations from the app's shared settings view model and shows a progress view while
 * each one is awaited. The progress view's visibility also serves as the busy flag: while it is
 * shown, both the back button and the cancel handler keep the page open.
 */
using OMN3.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Reset : ContentPage
    {
        private readonly SettingsViewModel _SettingsViewModel = App.SharedApp.SettingsVM;
        private SettingsPanelViewModel settingsPanelVM;

        public Reset()
        {
            InitializeComponent();
            // The page is its own binding context, so markup bindings resolve against page
            // properties such as SettingsPanelVM.
            this.BindingContext = this;
        }

        public SettingsPanelViewModel SettingsPanelVM
        {
            get
            {
                // Created on first read and then reused.
                if (settingsPanelVM == null)
                {
                    this.settingsPanelVM = new SettingsPanelViewModel();
                }
                return this.settingsPanelVM;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page stays open while a reset
            // is running.
            return progressView.IsVisible;
        }

        async void ResetClicked(object sender, EventArgs e)
        {
            progressView.IsVisible = true;
            await _SettingsViewModel.ResetAsync();
            progressView.IsVisible = false;
        }

        async void ResetIconsClicked(object sender, EventArgs e)
        {
            progressView.IsVisible = true;
            await _SettingsViewModel.ResetIconsAsync();
            progressView.IsVisible = false;
        }

        async void ResetStylesClicked(object sender, EventArgs e)
        {
            progressView.IsVisible = true;
            await _SettingsViewModel.ResetStylesAsync();
            progressView.IsVisible = false;
        }

        async void ResetGazetteerClicked(object sender, EventArgs e)
        {
            progressView.IsVisible = true;
            await _SettingsViewModel.ResetGazetteersAsync();
            progressView.IsVisible = false;
        }

        void CancelPageClicked(object sender, EventArgs e)
        {
            // Same guard as the back button, so cancelling does nothing while a reset is running.
            if (!progressView.IsVisible)
            {
                Navigation.PopAsync();
            }
        }
    }
}
