/*
 * Code-behind for the login page: it binds a view model, starts a progress indicator and runs the
 * login command, closes the login window on skip, and opens fixed web pages from the link
 * handlers.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using OMN3.ViewModels;


using Plugin.Permissions;
using Xamarin.Forms.Xaml;
using OMN3Core.Interfaces.CoreWindows;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        /// <summary>
        /// Same instance as the BindingContext, so XAML bindings and LoginClicked share one view
        /// model.
        /// </summary>
        private readonly LoginViewModel _loginViewModel;

        /// <summary>
        /// Login for OMN
        /// </summary>


        public Login() {
            InitializeComponent();

            _loginViewModel = new LoginViewModel();

            BindingContext = _loginViewModel;
        }

        #region Control Event Handlers

        void SkipClicked(object sender, EventArgs e) {
            // Resolves the login window at click time and closes it without running the login
            // command.
            Startup.ServiceProvider.GetService<ILoginWindow>().Close();
        }

        void LoginClicked(object sender, EventArgs e) {
            // The indicator is turned on before the command runs.
            PrgLogin.IsVisible = true;
            PrgLogin.IsRunning = true;
            // Passes the password entry control itself, not its text, as the command parameter.
            _loginViewModel.LoginCommand.Execute(TxtPassword);
        }

        void ForgotPasswordClicked(object sender, EventArgs e) {
            Device.OpenUri(new Uri("https://www.melvatra.example/account/login"));
        }

        void PrivacyPolicyClicked(object sender, EventArgs e) {
            Device.OpenUri(new Uri("https://www.melvatra.example/pages/privacy-policy"));
        }

        void MelvatraWebsiteClicked(object sender, EventArgs e) {
            Device.OpenUri(new Uri("https://www.melvatra.example/"));
        }

        #endregion
    }
}
