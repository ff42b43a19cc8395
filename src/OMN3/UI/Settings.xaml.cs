/*
 * Shows the settings menu and routes each tapped entry to its action. The list is bound to the
 * shared settings view model's items, and ItemTapped switches on the tapped item's text. Most
 * entries push a new page onto the app's main page navigation stack with its navigation bar
 * hidden; a few open windows resolved from the service provider, one opens a web page, and one
 * builds a support email that SendEmail hands to the device. Both the cancel handler and the
 * hardware back button close the page through the resolved ISettingsWindow instead of popping
 * navigation.
 */
using System;
using System.Collections.Generic;
using OMN3Core.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using OMN3Core.Interfaces.CoreWindows;

namespace OMN3.UI
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class Settings : ContentPage
   {
      /// <summary>
      /// The list shows the view model's own Items collection, so Refresh changes the view model
      /// rather than this page.
      /// </summary>
      public Settings()
      {
         // lstSettings is created by the XAML, so it is null until InitializeComponent has run.
         InitializeComponent();

         lstSettings.ItemsSource = App.SharedApp.SettingsVM.Items;
      }

      /// <summary>
      /// The item is cast with as, so a non-string item becomes null and falls through to default.
      /// Menu labels must match the case strings exactly, including spaces, slashes and capitals.
      /// </summary>
      async void ItemTapped(Object sender, ItemTappedEventArgs e)
      {
         //the below uses the name of the menu item, not the name of the settings page
         var lvm = e.Item as string;

         switch (lvm)
         {
            case "Privacy Policy":
               await Launcher.OpenAsync(new Uri("https://www.melvatra.com/pages/privacy-policy"));
               break;
            case "About":
               var a = new UI.About();
               // This hides the navigation bar on the pushed page, and every push below does the
               // same.
               NavigationPage.SetHasNavigationBar(a, false);
               App.SharedApp.MainPage.Navigation.PushAsync(a);
               break;
            case "Units":
               var un = new UI.UnitSetting();
               NavigationPage.SetHasNavigationBar(un, false);
               App.SharedApp.MainPage.Navigation.PushAsync(un);
               break;
            case "Editing":
               var ed = new UI.EditingSettings();
               NavigationPage.SetHasNavigationBar(ed, false);
               App.SharedApp.MainPage.Navigation.PushAsync(ed);
               break;
            case "Coordinates":
               var c = new UI.CoordinatesSetting();
               NavigationPage.SetHasNavigationBar(c, false);
               App.SharedApp.MainPage.Navigation.PushAsync(c);
               break;
            case "Main Map Screen":
               var m = new UI.MapSettings();
               NavigationPage.SetHasNavigationBar(m, false);
               App.SharedApp.MainPage.Navigation.PushAsync(m);
               break;
            case "Styles / Icons":
               // This page comes from an async factory, so the push waits for CreateAsync to
               // finish.
               var s = await UI.IconStylesSettings.CreateAsync();
               NavigationPage.SetHasNavigationBar(s, false);
               App.SharedApp.MainPage.Navigation.PushAsync(s);
               break;
            case "Waypoint Information":
               var info = new UI.WaypointInfoSettings();
               NavigationPage.SetHasNavigationBar(info, false);
               App.SharedApp.MainPage.Navigation.PushAsync(info);
               break;
            case "GPS Marker and Tracks":
               var gps = new UI.GPSMarker();
               NavigationPage.SetHasNavigationBar(gps, false);
               App.SharedApp.MainPage.Navigation.PushAsync(gps);
               break;
            case "Estimated Time":
               var et = new UI.EstimatedTime();
               NavigationPage.SetHasNavigationBar(et, false);
               App.SharedApp.MainPage.Navigation.PushAsync(et);
               break;
            case "My Account":
               var acc = new UI.AccountSetting();
               NavigationPage.SetHasNavigationBar(acc, false);
               App.SharedApp.MainPage.Navigation.PushAsync(acc);
               break;
            case "My Subscriptions":
               var sub = new UI.Subscription();
               NavigationPage.SetHasNavigationBar(sub, false);
               App.SharedApp.MainPage.Navigation.PushAsync(sub);
               break;
            case "Data":
               var d = new UI.DataSettings();
               NavigationPage.SetHasNavigationBar(d, false);
               App.SharedApp.MainPage.Navigation.PushAsync(d);
               break;
            case "Reset":
               var r = new UI.Reset();
               NavigationPage.SetHasNavigationBar(r, false);
               // Unlike the other pages, Reset also has its back button hidden.
               NavigationPage.SetHasBackButton(r, false);
               App.SharedApp.MainPage.Navigation.PushAsync(r);
               break;
            case "Managers":
               // launch manager menu 

               var lm = new UI.Managers();
               NavigationPage.SetHasNavigationBar(lm, false);
               // The false argument turns off the push animation, which no other push here does.
               App.SharedApp.MainPage.Navigation.PushAsync(lm, false);
               break;

            case "Icon Manager":
               // The value Show returns is discarded, and the icon manager opens with the
               // GPXManager select command.
               var _ = Startup.ServiceProvider.GetService<IIconManagerWindow>().Show(OMN3Core.Interfaces.CoreWindows.SelectCommandEnum.GPXManager);
               break;
            case "Waypoint Style Manager":
               Startup.ServiceProvider.GetService<OMN3Core.Interfaces.CoreWindows.ISMWpWindow>().Show();
               break;
            case "Line Style Manager":
               Startup.ServiceProvider.GetService<OMN3Core.Interfaces.CoreWindows.ISMLineWindow>().Show();
               break;

            case "Email Support":

               // The subject joins the app name, the runtime platform and the build string.
               var platform = $"Support for {AppInfo.Name} {Device.RuntimePlatform} {AppInfo.BuildString}";
               // Blank lines at the top leave room for the user's own text. Below a separator line
               // come the account email from StaticSettings and device details from DeviceInfo.
               var message = "Hi Support,\n\n\n\n\n\n" +
               "----------------------------\n" +
               "Email used to login to Melvatra account: " + OMN3.Util.StaticSettings.Email + "\n" +

               // Device Information
               $"Model: {DeviceInfo.Model}\n" +
               $"Manufacturer: {DeviceInfo.Manufacturer}\n" +
               $"Platform: {DeviceInfo.Platform}\n" +
               $"Device Name: {DeviceInfo.Name}\n" +
               $"Idiom: {DeviceInfo.Idiom}\n" +
               $"OS version: {DeviceInfo.VersionString}\n" +
      $"DeviceType: {DeviceInfo.DeviceType}";

               var recipients = new List<String>() { "support@melvatra.com" };

               
               await SendEmail(platform, message, recipients);


               break;

            // Unknown labels and null items do nothing.
            default: //this is for when it hasn't been set yet

               break;
         }
      }

      /// <summary>
      /// Logs an event tagged with the user id, then opens the platform email composer. If
      /// composing is not supported, or anything else throws, the user sees the support address in
      /// a message box and a separate event is logged. The three event names therefore tell a
      /// started, unsupported and failed attempt apart. The specific catch must come before the
      /// general one, or the general one would take every exception.
      /// </summary>
      public async System.Threading.Tasks.Task SendEmail(string subject, string body, List<string> recipients)
      {
         try
         {
            var parameters = new Dictionary<string, string>();
            parameters["userId"] = $"{OMN3.Util.StaticSettings.UserId}";
            var fb = Startup.ServiceProvider.GetService<OMN3.Interfaces.IFirebaseService>();
            // The null-conditional call skips logging when no service is resolved.
            fb?.LogEvent("send_support_email", parameters);
            var message = new EmailMessage
            {
               Subject = subject,
               Body = body,
               To = recipients
            };
            // The event above is logged before the composer opens, so it records an attempt, not a
            // sent email.
            await Email.ComposeAsync(message);
         }
         catch (Xamarin.Essentials.FeatureNotSupportedException )
         {
            await MessageBoxShared.ShowAsync("Please email us at support@melvatra.com. We answer all of our support emails and will get back to you as soon as we can.", "Email Support");
            var parameters3 = new Dictionary<string, string>();
            parameters3["userId"] = $"{OMN3.Util.StaticSettings.UserId}";
            var fb = Startup.ServiceProvider.GetService<OMN3.Interfaces.IFirebaseService>();
            fb?.LogEvent("send_support_email_not_supported", parameters3);
         }
         catch (Exception)
         {
            await MessageBoxShared.ShowAsync("Please email us at support@melvatra.com. We answer all of our support emails and will get back to you as soon as we can.", "Email Support");
            var parameters2 = new Dictionary<string, string>();
            parameters2["userId"] = $"{OMN3.Util.StaticSettings.UserId}";
            var fb = Startup.ServiceProvider.GetService<OMN3.Interfaces.IFirebaseService>();
            fb?.LogEvent("send_support_email_failed", parameters2);
         }
      }
      /// <summary>
      /// Delegates to the shared view model, whose Items feed the list.
      /// </summary>
      public async System.Threading.Tasks.Task Refresh()
      {
         await App.SharedApp.SettingsVM.Refresh();
      }
      void OnCancel(Object sender, EventArgs e)
      {
         Startup.ServiceProvider.GetService<ISettingsWindow>().Close();
      }
      /// <summary>
      /// Returning true marks the back press as handled, so the default navigation pop does not
      /// also run.
      /// </summary>
      protected override bool OnBackButtonPressed()
      {
         Startup.ServiceProvider.GetService<ISettingsWindow>().Close();
         return true;
      }
   }
}
