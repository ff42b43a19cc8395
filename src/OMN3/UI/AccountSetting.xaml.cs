/*
 * Account settings page that warns when the shared settings hold the demo email, binds to itself
 * and sends its password button to the shared settings view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OMN3.ViewModels;
using OMN3Core.Utils;



namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountSetting : ContentPage
    {
        SettingsPanelViewModel settingsPanelVM;

        public AccountSetting()
        {
            InitializeComponent();

            // Exact, case-sensitive match; any other email shows no message.
            if (App.SharedApp.SettingsVM.Email.Equals("demo@account.example"))
            {
                MessageBoxShared.ShowNonAsync("You are not currently logged in. To create a free account, please close and re-start OMN - on restart OMN you can then create a free account.", "Demo Login");
            }

            // Binding to the page lets the XAML reach SettingsPanelVM.
            this.BindingContext = this; 
        }

        public SettingsPanelViewModel SettingsPanelVM
        {
            get
            {
                // Built on first read, then reused.
                if (settingsPanelVM == null)
                {
                    settingsPanelVM = new SettingsPanelViewModel();
                }
                return settingsPanelVM;
            }
        }

        async void EnterPasswordClicked(object sender, EventArgs e)
        {
            // Waits on the shared view model's password prompt.
            await App.SharedApp.SettingsVM.EnterPasswordAsync();
        }
    }
}
