/*
 * View model for the subscription purchase screen. Load connects to in-app billing, fetches three
 * subscription products by id and copies their name, description, localized price, a trial label
 * and a fixed benefits text into bindable properties. The buy commands go through Buy, which first
 * checks the account for subscription changes, then requires a logged-in user and starts the store
 * purchase, handling completed, deferred and empty results. Load and Buy both disconnect from
 * billing in their finally blocks. On Android a sync-event handler copies sync messages into
 * SubscriptionStatus.
 */
using Flurl.Util;
using Microsoft.Extensions.DependencyInjection;
using OMN3;
using OMN3.Azure;
using OMN3.Interfaces;
using OMN3.Services;
using OMN3.Util;
using OMN3.ViewModels;
using omn3Functions.Shared.Suppot.Utils;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OMN3Core.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using XLabs;

namespace OMN3Core.ViewModels
{
	public class CartViewModel : BaseViewModel
	{
		/// <summary>
		/// Backing fields for the bound text of the three subscription tiers; Load fills them from
		/// the store's product data.
		/// </summary>
		string osPremiumSubsName;
		string osPremiumSubsDesc;
		string osPremiumSubsBenefits;
		string osPremiumSubsPrice;
		string osPremiumSubsTrial;
		string osPremiumPlusSubsName;
		string osPremiumPlusSubsTrial;
		string osPremiumPlusSubsDesc;
		string osPremiumPlusSubsBenefits;
		string osPremiumPlusSubsPrice;
		string osPremiumPlusOSVMLCSubsName;
		string osPremiumPlusOSVMLCSubsTrial;
		string osPremiumPlusOSVMLCSubsDesc;
		string osPremiumPlusOSVMLCSubsBenefits;
		string osPremiumPlusOSVMLCSubsPrice;

		/// <summary>
		/// Wires the three buy commands, the restore command (a subscription sync run with true)
		/// and the website command to their async handlers.
		/// </summary>
		public CartViewModel()
		{
			CommandBuyOSPremium = new RelayCommand(async () => { await OnBuyPremium(); });
			CommandBuyOSPremiumPlus = new RelayCommand(async () => { await OnBuyPremiumPlus(); });
			CommandBuyOSPremiumPlusOSVMLC = new RelayCommand(async () => { await OnBuyPremiumPlusOSVMLC(); });
			CommandRestore = new RelayCommand(async () => { await RunSyncWithRecovery(true); });
			OpenWebsite = new RelayCommand<string>(async x => await OnOpenWebsitesAsync(x));

			// Only on Android: logs a cart_opened analytics event carrying the user id and
			// subscribes Handler to sync events. The ?. calls skip logging when no provider or
			// analytics service is available.
			if (Device.RuntimePlatform == Device.Android)
			{
				OMN3.Startup.ServiceProvider?.GetService<IFirebaseService>()?.LogEvent("cart_opened",
					new Dictionary<string, string>()
					{
						{"userId", StaticSettings.UserId.ToString() ?? ""},
					});
				AzureCloud.SyncEvent += Handler;
			}
		}

		/// <summary>
		/// Shows the sync message in SubscriptionStatus and does not use the percentage. Any
		/// failure is passed to LoggingHelper.LogException, and whatever that returns is thrown.
		/// </summary>
		private void Handler(double aPct, string aMessage)
		{
			try
			{
				SubscriptionStatus = aMessage;
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}
		
		public RelayCommand<string> OpenWebsite { get; set; }

		/// <summary>
		/// Opens the URL given to the OpenWebsite command through the platform launcher.
		/// </summary>
		public async Task OnOpenWebsitesAsync(string url)
		{
			await Launcher.OpenAsync(url);
		}

		/// <summary>
		/// Each tier's buy command calls Buy with that tier's product id as a subscription item.
		/// </summary>
		async Task OnBuyPremium() => await Buy(subsOSPremium, ItemType.Subscription);
		async Task OnBuyPremiumPlus() => await Buy(subsOSPremiumPlus, ItemType.Subscription);
		async Task OnBuyPremiumPlusOSVMLC() => await Buy(subsOSPremiumPlusOSVMLC, ItemType.Subscription);
		public RelayCommand CommandBuyOSPremium { get; set; }
		public RelayCommand CommandBuyOSPremiumPlus { get; set; }
		public RelayCommand CommandBuyOSPremiumPlusOSVMLC { get; set; }
		public RelayCommand CommandRestore { get; set; }

		public string OSPremiumSubsName
		{
			get => osPremiumSubsName;
			set => SetProperty(ref osPremiumSubsName, value);
		}

		public string OSPremiumSubsDesc
		{
			get => osPremiumSubsDesc;
			set => SetProperty(ref osPremiumSubsDesc, value);
		}

		public string OSPremiumSubsBenefits
		{
			get => osPremiumSubsBenefits;
			set => SetProperty(ref osPremiumSubsBenefits, value);
		}

		public string OSPremiumSubsPrice
		{
			get => osPremiumSubsPrice;
			set => SetProperty(ref osPremiumSubsPrice, value);
		}

		public string OSPremiumSubsTrial
		{
			get => osPremiumSubsTrial;
			set => SetProperty(ref osPremiumSubsTrial, value);
		}

		public string OSPremiumPlusSubsName
		{
			get => osPremiumPlusSubsName;
			set => SetProperty(ref osPremiumPlusSubsName, value);
		}

		public string OSPremiumPlusSubsTrial
		{
			get => osPremiumPlusSubsTrial;
			set => SetProperty(ref osPremiumPlusSubsTrial, value);
		}

		public string OSPremiumPlusSubsDesc
		{
			get => osPremiumPlusSubsDesc;
			set => SetProperty(ref osPremiumPlusSubsDesc, value);
		}

		public string OSPremiumPlusSubsBenefits
		{
			get => osPremiumPlusSubsBenefits;
			set => SetProperty(ref osPremiumPlusSubsBenefits, value);
		}

		public string OSPremiumPlusSubsPrice
		{
			get => osPremiumPlusSubsPrice;
			set => SetProperty(ref osPremiumPlusSubsPrice, value);
		}

		public string OSPremiumPlusOSVMLCSubsName
		{
			get => osPremiumPlusOSVMLCSubsName;
			set => SetProperty(ref osPremiumPlusOSVMLCSubsName, value);
		}

		public string OSPremiumPlusOSVMLCSubsTrial
		{
			get => osPremiumPlusOSVMLCSubsTrial;
			set => SetProperty(ref osPremiumPlusOSVMLCSubsTrial, value);
		}

		public string OSPremiumPlusOSVMLCSubsDesc
		{
			get => osPremiumPlusOSVMLCSubsDesc;
			set => SetProperty(ref osPremiumPlusOSVMLCSubsDesc, value);
		}

		public string OSPremiumPlusOSVMLCSubsBenefits
		{
			get => osPremiumPlusOSVMLCSubsBenefits;
			set => SetProperty(ref osPremiumPlusOSVMLCSubsBenefits, value);
		}

		public string OSPremiumPlusOSVMLCSubsPrice
		{
			get => osPremiumPlusOSVMLCSubsPrice;
			set => SetProperty(ref osPremiumPlusOSVMLCSubsPrice, value);
		}

		/// <summary>
		/// Returns after an alert when billing is unsupported, and without any message when the
		/// connection fails. The finally block disconnects on every path once the outer try is
		/// entered, including that early return.
		/// </summary>
		public async Task Load()
		{
			if (!CrossInAppBilling.IsSupported)
			{
				await Application.Current.MainPage.DisplayAlert("Error", "Billing not supported.", "Ok");
				return;
			}

			try
			{
				var connected = await CrossInAppBilling.Current.ConnectAsync();
				if (!connected)
				{
					return;
				}

				InAppBillingProduct osPremiumSubs = null;
				InAppBillingProduct subPremiumPlusSubs = null;
				InAppBillingProduct osPremiumPlusOSVMLCSubs = null;

				// The inner try shows "Product not found" on a lookup failure and lets the method
				// go on. The three products stay null, so none of the tier properties change.
				try
				{
					var products = await CrossInAppBilling.Current.GetProductInfoAsync(ItemType.Subscription, subsOSPremium, subsOSPremiumPlus, subsOSPremiumPlusOSVMLC);
					// Products are matched by id, so a tier the store did not return stays null
					// and its properties keep their earlier values.
					var list = products != null ? products.ToList() : null;
					if (list != null)
					{
						osPremiumSubs = list.FirstOrDefault(x => x.ProductId == subsOSPremium);
						subPremiumPlusSubs = list.FirstOrDefault(x => x.ProductId == subsOSPremiumPlus);
						osPremiumPlusOSVMLCSubs = list.FirstOrDefault(x => x.ProductId == subsOSPremiumPlusOSVMLC);
					}
				}
				catch (Exception e)
				{
					await Application.Current.MainPage.DisplayAlert("Error", "Product not found. " + e.Message, "Ok");
				}

				if (osPremiumSubs != null)
				{
					OSPremiumSubsName = osPremiumSubs.Name;
					OSPremiumSubsDesc = osPremiumSubs.Description;
					OSPremiumSubsPrice = osPremiumSubs.LocalizedPrice;
					// The trial label uses a fixed seven days, giving "7 Day Free Trial"; the same
					// steps repeat for the other two tiers.
					var t = 7;
					if (t > 0)
					{
						OSPremiumSubsTrial = t + " Day Free Trial";
					}
					else
					{
						OSPremiumSubsTrial = ""; 
					}

					// The benefits text is a fixed string, not read from the store product.
					OSPremiumSubsBenefits =
						$"Full GB Ordnance Survey:\n\t• OS 1:25,000 HD Explorer map\n\t• OS 1:50,000 HD Landranger map";
				}

				if (subPremiumPlusSubs != null)
				{
					OSPremiumPlusSubsName = subPremiumPlusSubs.Name;
					OSPremiumPlusSubsDesc = subPremiumPlusSubs.Description;
					OSPremiumPlusSubsPrice = subPremiumPlusSubs.LocalizedPrice;
					var t = 7;
					if (t > 0)
					{
						OSPremiumPlusSubsTrial = t + " Day Free Trial";
					}
					else
					{
						OSPremiumPlusSubsTrial = "";
					}

					OSPremiumPlusSubsBenefits =
						$"In addition to OS Premium, full GB:\n\t• OS 1:25,000 SD Explorer map\n\t• OS 1:50,000 SD Landranger map \n\t• OS 1:10,000 Open Map Local";
				}

				if (osPremiumPlusOSVMLCSubs != null)
				{
					OSPremiumPlusOSVMLCSubsName = osPremiumPlusOSVMLCSubs.Name;
					OSPremiumPlusOSVMLCSubsDesc = osPremiumPlusOSVMLCSubs.Description;
					OSPremiumPlusOSVMLCSubsPrice = osPremiumPlusOSVMLCSubs.LocalizedPrice;
					var t = 7;
					if (t > 0)
					{
						OSPremiumPlusOSVMLCSubsTrial = t + " Day Free Trial";
					}
					else
					{
						OSPremiumPlusOSVMLCSubsTrial = "";
					}

					OSPremiumPlusOSVMLCSubsBenefits =
						$"In addition to OS Premium Plus, full GB:\n\t• OS 1:10,000 OS Vector Map Local";
				}
			}
			catch (InAppBillingPurchaseException purchaseEx)
			{
				// Maps the four known billing error kinds to friendly text. Any other kind keeps
				// the exception's own message, and the alert is skipped only when that message is
				// blank.
				var message = purchaseEx.Message;

				switch (purchaseEx.PurchaseError)
				{
					case PurchaseError.AppStoreUnavailable:
						message = "Currently the app store seems to be unavailable. Try again later.";
						break;
					case PurchaseError.BillingUnavailable:
						message = "Billing seems to be unavailable, please try again later.";
						break;
					case PurchaseError.PaymentInvalid:
						message = "Payment seems to be invalid, please try again.";
						break;
					case PurchaseError.PaymentNotAllowed:
						message = "Payment does not seem to be enabled/allowed, please try again.";
						break;
				}

				if (!string.IsNullOrWhiteSpace(message))
				{
					await Application.Current.MainPage.DisplayAlert("Error", "Purchase was not successful. " + message, "Ok");
				}
			}
			catch (Exception e)
			{
				// Any other failure gets a generic alert that does not include the exception
				// detail.
				await Application.Current.MainPage.DisplayAlert("Error", "Purchase was not successful, try again later.", "Ok");
			}
			finally
			{
				await CrossInAppBilling.Current.DisconnectAsync();
			}
		}

		/// <summary>
		/// Drops the first character, then reads the single character before "D" as days and the
		/// one before "W" as weeks of 7. "P1W" gives 7, "P3D" gives 3 and "P1W3D" gives 10. A
		/// failure at any step is caught and returns the days summed so far, so an empty string
		/// gives 0.
		/// </summary>
		int GetTrialDays(string trial)
		{
			var d = 0;
			try
			{
				if (trial != null && trial.Length >= 0)
				{
					trial = trial.Substring(1);

					if (trial.Contains("D"))
					{
						var i = trial.IndexOf("D");
						var sub = trial.Substring(i - 1, 1);
						d = d + int.Parse(sub);
					}

					if (trial.Contains("W"))
					{
						var i = trial.IndexOf("W");
						var sub = trial.Substring(i - 1, 1);
						d = d + int.Parse(sub) * 7;
					}
				}
			}
			catch (Exception ex)
			{
			}

			return d;
		}

		/// <summary>
		/// Runs one purchase attempt: it logs a subscription_clicked analytics event with the id,
		/// refreshes the account's subscription state if the device is online, then connects to
		/// billing, requires a login and buys.
		/// </summary>
		async Task Buy(string id, ItemType itemType)
		{
			Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetService<OMN3.Interfaces.IFirebaseService>(OMN3.Startup.ServiceProvider)?.LogEvent("subscription_clicked",
																																   new System.Collections.Generic.Dictionary<string, string>(){ { "name", id } });
			if (!CrossInAppBilling.IsSupported)
			{
				await Application.Current.MainPage.DisplayAlert("Error", "Billing not supported.", "Ok");
				return;
			}

			try
			{
				//check for updates
				if (CoreDeviceServices.Connectivity)
				{
					IsProcesssingSubscriptions = true;
					SubscriptionStatus = "Checking for subscription updates on your account. ...";
					// If CheckSubsChangeAsync reports a change, settings are re-synced and
					// navigation pops to the root page. The method then returns without buying.
					var reload = await BackgroundSync.CheckSubsChangeAsync();
					if (reload)
					{
						//reload settings
						SubscriptionStatus = "There are subscription updates available on your account. OMN needs to apply these. ...";
						await App.SharedApp?.SettingsVM?.SubsSyncAsync(false);
						await App.SharedApp.MainPage.Navigation.PopToRootAsync();
						return;
					}
				}
				// When the device is offline the update check is skipped and the purchase goes
				// ahead directly.
				IsProcesssingSubscriptions = true;
				SubscriptionStatus = "Please wait, while processing payment ...";
				var connected = await CrossInAppBilling.Current.ConnectAsync();
				if (!connected)
				{
					return;
				}

				// User ids below 2 count as not logged in, so the method stops with a message
				// asking the user to reset and sign in.
				if (StaticSettings.UserId < 2)
				{
					await MessageBoxShared.ShowAsync("You must be logged into an Melvatra account to make a purchase. Please use Menu->Settings->Reset and use the top option. On restarting OMN login or create an account. If you need help, please email support@melvatra.com", "Not logged into an active Melvatra account", 0);
					return;
				}

				//try to purchase item
				var details = Guid.NewGuid() + "_" + StaticSettings.UserId;
				InAppBillingPurchase purchase = null;

				// The payload is a fresh GUID joined to the user id with "_", for example
				// "<guid>_1234" for user 1234, so each attempt is unique and names the account.
				purchase = await CrossInAppBilling.Current.PurchaseAsync(id, itemType, details);

				//possibility that a null came back, might have been canceled
				if (purchase == null)
				{
					// A null result is treated as a failed or cancelled purchase, and the user is
					// told to try again later.
					await Application.Current.MainPage.DisplayAlert("Purchase Not Successful", "Purchase was not successful, please try again later.", "Ok");
					SubscriptionStatus = "Purchase was not successful, please try again later.";
				}
				else if (purchase.State == PurchaseState.Purchased)
				{
					//purchased!
					await PurchaseComplete(purchase, id);
				}
				else if (purchase.State == PurchaseState.Deferred)
				{
					// For a deferred purchase the token is stored in Preferences under the key for
					// the matching tier. An id outside the three tiers stores nothing.
					if (id == subsOSPremium)
					{
						Preferences.Set(BaseViewModel.KEY_SUB_TOK_OSPREMIUM, purchase.PurchaseToken);
					}
					else if (id == subsOSPremiumPlus)
					{
						Preferences.Set(BaseViewModel.KEY_SUB_TOK_OSPREMIUM_PLUS, purchase.PurchaseToken);
					}
					else if (id == subsOSPremiumPlusOSVMLC)
					{
						Preferences.Set(BaseViewModel.KEY_SUB_TOK_OSPREMIUM_PLUS_OSVMLC, purchase.PurchaseToken);
					}

					//Purchased, pending authorization
					await Application.Current.MainPage.DisplayAlert("Payment Pending", "You will have access to the product when the payment completes", "Ok");
					SubscriptionStatus = "You will have access to the product when the payment completes";
				}
			}
			catch (InAppBillingPurchaseException purchaseEx)
			{
				// Same error mapping as in Load; afterwards the processing flag set before the
				// purchase is cleared.
				var message = purchaseEx.Message;

				switch (purchaseEx.PurchaseError)
				{
					case PurchaseError.AppStoreUnavailable:
						message = "Currently the app store seems to be unavailable. Try again later.";
						break;
					case PurchaseError.BillingUnavailable:
						message = "Billing seems to be unavailable, please try again later.";
						break;
					case PurchaseError.PaymentInvalid:
						message = "Payment seems to be invalid, please try again.";
						break;
					case PurchaseError.PaymentNotAllowed:
						message = "Payment does not seem to be enabled/allowed, please try again.";
						break;
				}

				if (!string.IsNullOrWhiteSpace(message))
				{
					await Application.Current.MainPage.DisplayAlert("Error", "Purchase was not successful. " + message, "Ok");
				}
				IsProcesssingSubscriptions = false;
			}
			catch (Exception e)
			{
				// Any other failure gets a generic alert, and the processing flag is cleared.
				await Application.Current.MainPage.DisplayAlert("Error", "Purchase was not successful, try again later.", "Ok");
				IsProcesssingSubscriptions = false;
			}
			finally
			{
				//dissconnect from billing service
				await CrossInAppBilling.Current.DisconnectAsync();
			}
		}
	}
}
