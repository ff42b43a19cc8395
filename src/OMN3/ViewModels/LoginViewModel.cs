using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using OMN3.Util;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Interfaces.CoreWindows;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Forms;

namespace OMN3.ViewModels
{
    /// <summary>
    /// The login page: log in to a Melvatra account, or create one, with the e-mail and password
    /// typed. The credentials are kept in the settings and checked by the cloud; the login window
    /// closes only once the cloud has given a user id.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        private string _email;
        private bool _createAccount;

        public LoginViewModel()
        {
            // The e-mail field starts with the address kept in the settings.
            _email = StaticSettings.Email;
            // A null entry gives a null password, which the length check rejects.
            LoginCommand = new Command<Entry>(async entry => await LoginAsync(entry?.Text));
            LoginSigninCommand = new Command(() => CreateAccount = !CreateAccount);
        }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        /// <summary>
        /// True when the page creates a new account instead of logging in.
        /// </summary>
        public bool CreateAccount
        {
            get => _createAccount;
            set
            {
                // The three texts depend on CreateAccount, so they are raised with it.
                if (SetProperty(ref _createAccount, value))
                {
                    RaisePropertyChanged(nameof(LabelLoginSignup));
                    RaisePropertyChanged(nameof(ButtonText));
                    RaisePropertyChanged(nameof(SignInLabelText));
                }
            }
        }

        public string LabelLoginSignup => CreateAccount ? "Create a free Melvatra account" : "Log in to your Melvatra account";

        public string ButtonText => CreateAccount ? "Create Account" : "Login";

        public string SignInLabelText => CreateAccount ? "Log in to an existing account" : "Create a new account";

        /// <summary>
        /// Takes the password entry as its parameter.
        /// </summary>
        public ICommand LoginCommand { get; }

        public ICommand LoginSigninCommand { get; }

        private async Task LoginAsync(string aPassword)
        {
            try
            {
                var email = Email?.Trim();
                // The only format check is the presence of "@".
                if (string.IsNullOrEmpty(email) || !email.Contains("@"))
                {
                    await MessageBoxShared.ShowAsync("Please enter the e-mail address of your Melvatra account.", "Login");
                    return;
                }
                if (string.IsNullOrEmpty(aPassword) || aPassword.Length < 6)
                {
                    await MessageBoxShared.ShowAsync("Please enter a password of at least 6 characters.", "Login");
                    return;
                }

                // The credentials are set before the cloud call, which is given none of its own.
                // On failure they stay in memory but are not saved.
                StaticSettings.Credentials = new Credential(email, aPassword);
                var db = Startup.ServiceProvider.GetService<IDatabaseService>();

                bool ok = CreateAccount ? await db.CreateAccountAsync() : await db.LoginIfNotLoggedInAsync();
                // A true result alone is not enough. The cloud must also have set a user id above
                // 1 before the settings are saved and the window closes.
                if (ok && StaticSettings.UserId > 1)
                {
                    await StaticSettings.SaveAsync();
                    Startup.ServiceProvider.GetService<ILoginWindow>().Close();
                }
                else
                {
                    await MessageBoxShared.ShowAsync(CreateAccount
                        ? "The account could not be created. The e-mail address may already have an account."
                        : "The e-mail address or password was not accepted by Melvatra Cloud.", "Login");
                }
            }
            catch (Exception ex)
            {
                // Every exception is reported as an unreachable cloud. It is logged, not rethrown,
                // because the command does not await this task.
                ex.LogException();
                await MessageBoxShared.ShowAsync("Melvatra Cloud could not be reached. Please check the internet connection and try again.", "Login");
            }
        }
    }
}
