/*
 * Adapters that let shared core code show, close and refresh app screens by pushing and popping
 * Xamarin.Forms pages, mostly on the navigation stack of App.SharedApp.MainPage (MyMapsWindow uses
 * a parent page given to its constructor). Each adapter holds the page it pushed in a field; most
 * clear that field on Close so the next Show builds a new page, while OpenWindow and MyMapsWindow
 * keep theirs for reuse. CoreWindows.Refresh resolves seven of the other adapters from
 * Startup.ServiceProvider and calls Refresh on each. LoginWindow.Show returns a task that
 * completes only when Close runs, so a caller can await the end of the login screen.
 */
using OMN3.Map;

using OMN3.UI;

using OMN3Core;
using OMN3Core.OGrids;
using OMN3Core.Interfaces.CoreWindows;

using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using omn3Functions.Shared.Suppot.Utils;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Geolocator;
using Microsoft.Extensions.DependencyInjection;

namespace OMN3.CoreWindows
{
    public class CoreWindows : ICoreWindow
    {
        public void Close()
        {

        }

        public void Refresh()
        {
            // The adapters are looked up from the provider rather than held here, so every one of
            // these seven interfaces must be registered; GetService returns null for an
            // unregistered one and the chained Refresh call would then throw.
            IServiceProvider myProvider = Startup.ServiceProvider;

            myProvider.GetService<IMyMapsWindow>().Refresh();
            myProvider.GetService<IDEWindow>().Refresh();
            myProvider.GetService<IOpenWindow>().Refresh();
            myProvider.GetService<IFindWindow>().Refresh();
            myProvider.GetService<ISMLineWindow>().Refresh();
            myProvider.GetService<ISMWpWindow>().Refresh();
            myProvider.GetService<IIconManagerWindow>().Refresh();
        }

        public Task Save()
        {
            return null;
        }

        public void Show()
        {

        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }
    }

    public class SettingsWindow : ISettingsWindow
    {
        Settings _SettingsPage;

        public void Show()
        {
            // The page is kept until Close clears it, so a second Show before Close pushes the
            // same instance again instead of building a new one.
            if (_SettingsPage == null)
            {
                _SettingsPage = new Settings();
            }
            NavigationPage.SetHasNavigationBar(_SettingsPage, false);
            App.SharedApp.MainPage.Navigation.PushAsync(_SettingsPage, false);
        }

        public void Close()
        {
            // PopAsync removes whatever page is on top of the main stack, so Close relies on the
            // settings page still being topmost; clearing the field makes the next Show create a
            // fresh page.
            App.SharedApp.MainPage.Navigation.PopAsync();
            _SettingsPage = null;
        }

        public async Task Refresh()
        {
            // Refresh works through the shared settings view model, not the page, so it has an
            // effect even while the page is not shown.
            await App.SharedApp.SettingsVM.Refresh();
        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }

    }

    class EditWaypointWindow : IEditWaypointWindow
    {
        EditWaypoint _editWaypointPage;

        public void Show()
        {
            _editWaypointPage = new EditWaypoint();
            NavigationPage.SetHasNavigationBar(_editWaypointPage, false);
            // Unlike the other adapters, the editor is wrapped in its own NavigationPage before
            // the push, giving it a navigation stack separate from the main one.
            App.SharedApp.MainPage.Navigation.PushAsync(new NavigationPage(_editWaypointPage), false);
        }

        public void Close()
        {
            App.SharedApp.MainPage.Navigation.PopAsync();
            _editWaypointPage = null;
        }

        public void Refresh()
        {

        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }
    }

    class InfoWindow : IInfoWindow
    {
        InfoPanel infoPanel;

        public void Show()
        {
            // A new panel is built on every Show, so nothing carries over from an earlier display.
            infoPanel = new InfoPanel();
            NavigationPage.SetHasNavigationBar(infoPanel, false);
            App.SharedApp.MainPage.Navigation.PushAsync(infoPanel, false);
        }

        public void Close()
        {
            App.SharedApp.MainPage.Navigation.PopAsync();
            infoPanel = null;
        }

        public void Refresh()
        {

        }

        public void RefreshColumns()
        {

        }
        
        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }
    }

    class DEWindow : IDEWindow
    {
        GEGrid _DataExplorerPage;

        public void Show()
        {
            _DataExplorerPage = new GEGrid();
            NavigationPage.SetHasNavigationBar(_DataExplorerPage, false);
            App.SharedApp.MainPage.Navigation.PushAsync(_DataExplorerPage, false);
        }

        public void Close()
        {
            // Close pops through the page's own Navigation and disposes it; the null-conditional
            // operators make Close do nothing when Show was never called or Close has already run.
            _DataExplorerPage?.Navigation?.PopAsync();
            _DataExplorerPage?.Dispose();
            _DataExplorerPage = null;
        }

        public void Refresh()
        {

        }

        public void RefreshColumns()
        {

        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }
    }

    public class OpenWindow : IOpenWindow
    {
        /// <summary>
        /// Created on first use and never cleared: Close pops it but keeps the reference, so later
        /// calls to Show push the same instance.
        /// </summary>
        GM _MelvatraCloudPage;

        /// <summary>
        /// Lets callers build and initialise the page ahead of the first Show.
        /// </summary>
        public async Task Init()
        {
            await CreateIfRequired();
        }

        public async Task Show()
        {
            try
            {
                // CreateIfRequired runs the page's Init on every Show, not only at creation, so
                // the reused page is initialised again each time it is shown.
                await CreateIfRequired();
                NavigationPage.SetHasNavigationBar(_MelvatraCloudPage, false);
                App.SharedApp.MainPage.Navigation.PushAsync(_MelvatraCloudPage, false);
            }
            catch (Exception ex)
            {
                // Whatever LoggingHelper.LogException returns is thrown, so the failure is logged
                // and still reaches the caller.
                throw LoggingHelper.LogException(ex);
            }
        }

        public void Close()
        {
            _MelvatraCloudPage?.Navigation?.PopAsync();
        }

        public void Refresh()
        {
            // Refresh leaves the page alone and only sets ForceReload on the shared open view
            // model.
            App.SharedApp.OpenVM.ForceReload = true;
        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        private async Task CreateIfRequired()
        {
            try
            {
                if (_MelvatraCloudPage == null)
                {
                    _MelvatraCloudPage = new GM();
                }
                await _MelvatraCloudPage.Init();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
    }

    class MyMapsWindow : IMyMapsWindow
    {
        ManageMaps _MyMap;
        /// <summary>
        /// ShowAsync and Close navigate through this page, so they need an adapter built with the
        /// one-argument constructor; the parameterless one leaves it null.
        /// </summary>
        readonly Xamarin.Forms.Page _ParentPage;

        public MyMapsWindow() { }

        public MyMapsWindow(Xamarin.Forms.Page parent)
        {
            try
            {
                _ParentPage = parent;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task ShowAsync()
        {
            try
            {
                // The maps page is created asynchronously once and cached, so later calls push the
                // same instance.
                _MyMap = _MyMap ?? (_MyMap = await ManageMaps.CreateAsync());
                _ParentPage.Navigation.PushAsync(_MyMap);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public void Refresh()
        {

        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        public void Close()
        {
            try
            {
                // The pop is not animated, and _MyMap is left set so the next ShowAsync pushes the
                // cached page again.
                _ParentPage.Navigation.PopAsync(false);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
    }

    class SMLineWindow : ISMLineWindow
    {
        LineStyle lineStyle;

        public async Task Show()
        {
            // While a page is held, Show does nothing, so repeated calls cannot stack two copies;
            // Close must run before another page can be shown.
            if (lineStyle == null)
            {
                lineStyle = new LineStyle();
                // InitAsync completes before the push, so the page is initialised by the time it
                // appears.
                await lineStyle.InitAsync();
                NavigationPage.SetHasNavigationBar(lineStyle, false);
                App.SharedApp.MainPage.Navigation.PushAsync(lineStyle, false);
            }
        }

        public void Close()
        {
            // Dropping the reference lets the next Show build and initialise a fresh page.
            App.SharedApp.MainPage.Navigation.PopAsync();
            lineStyle = null;
        }

        public void Refresh()
        {

        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        public Task Save()
        {
            return null;
        }

        public void Sync()
        {

        }
    }

    class SMWpWindow : ISMWpWindow
    {
        WaypointStyle _waypointStylePage;

        public async Task Show()
        {
            // Same guard and initialise-then-push sequence as SMLineWindow.Show.
            if (_waypointStylePage == null)
            {
                _waypointStylePage = new WaypointStyle();
                await _waypointStylePage.InitAsync();
                NavigationPage.SetHasNavigationBar(_waypointStylePage, false);
                App.SharedApp.MainPage.Navigation.PushAsync(_waypointStylePage, false);
            }
        }

        public void Close()
        {
            App.SharedApp.MainPage.Navigation.PopAsync();
            _waypointStylePage = null;
        }

        public void Refresh()
        {

        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        public Task Save()
        {
            return null;
        }

        public void Sync()
        {

        }
    }

    public class IconManagerWindow : IIconManagerWindow
    {
        IconManager _iconManagerPage;

        public async Task Show(SelectCommandEnum aSelectCommandChoice)
        {
            // While a page is held this call is ignored, even if it asks for a different option
            // than the page was created with.
            if (_iconManagerPage == null)
            {
                _iconManagerPage = await IconManager.CreateAsync(aSelectCommandChoice);
                NavigationPage.SetHasNavigationBar(_iconManagerPage, false);
                App.SharedApp.MainPage.Navigation.PushAsync(_iconManagerPage, false);
            }
        }

        /// <summary>
        /// Differs from the other overload only in the option type handed to
        /// IconManager.CreateAsync; the same held-page guard applies.
        /// </summary>
        public async Task Show(RouteEditingIconOption aSelectCommandEnum)
        {
            if (_iconManagerPage == null)
            {
                _iconManagerPage = await IconManager.CreateAsync(aSelectCommandEnum);
                NavigationPage.SetHasNavigationBar(_iconManagerPage, false);
                App.SharedApp.MainPage.Navigation.PushAsync(_iconManagerPage, false);
            }
        }

        public void Close()
        {
            App.SharedApp.MainPage.Navigation.PopAsync();
            // Clearing the field after the pop is what allows either Show overload to create a new
            // page.
            _iconManagerPage = null;
        }

        public void Refresh()
        {

        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }
        public void Sync()
        {

        }
    }

    class FindWindow : IFindWindow
    {
        public void Show()
        {

        }

        public void Close()
        {

        }

        public void Refresh()
        {

        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }
    }

    class LoginWindow : ILoginWindow
    {
        private Login _loginPage;
        /// <summary>
        /// Completed by Close; the task returned from Show lets a caller await the end of the
        /// login.
        /// </summary>
        TaskCompletionSource<object> _taskSource;

        /// <summary>
        /// Set only when the login page was pushed modally, which tells Close it has to pop it.
        /// </summary>
        private bool shouldRemove;

        public Task Show()
        {
            _taskSource = new TaskCompletionSource<object>();

            _loginPage = new Login();


            // Three cases: with no main page the login page becomes the root; if the current
            // root's type is named Splash the login page replaces it; otherwise it is pushed
            // modally over the current page, which is the only case that leaves shouldRemove true.
            if (App.SharedApp.MainPage == null)
                App.SharedApp.MainPage = _loginPage;
            else
            {
                shouldRemove = true;
                if (App.SharedApp.MainPage.GetType().Name == "Splash")
                {
                    App.SharedApp.MainPage = _loginPage;
                    shouldRemove = false;
                }
                else
                    App.SharedApp.MainPage.Navigation.PushModalAsync(_loginPage, false);
            }
            return _taskSource.Task;
        }


        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        /// <summary>
        /// Being async void, Close cannot be awaited by its caller; the modal pop is awaited before
        /// the task is completed, so a caller awaiting Show resumes after the page has gone.
        /// </summary>
        public async void Close()
        {
            try
            {
                if (shouldRemove)
                    await _loginPage?.Navigation?.PopModalAsync();
                // SetResult throws if the task is already complete, for instance on a second
                // Close; the catch then uses TrySetResult, which returns false rather than
                // throwing, so a waiting caller is released even when the pop fails.
                _taskSource.SetResult("");
            }
            catch (Exception e) { string err = e.Message; _taskSource.TrySetResult(""); }
        }
    }

    public class SyncWindow : ISyncWindow
    {
        private Sync _sync;
        TaskCompletionSource<object> _taskSource;

        public async Task Show()
        {
            // A fresh completion source is made on each Show and completed by Close.
            _taskSource = new TaskCompletionSource<object>();
            _sync = new Sync();
            // DoSync is awaited before the push, so the sync work finishes before the modal page
            // appears; the page then stays until Close.
            await _sync.DoSync();
            await App.SharedApp.MainPage.Navigation.PushModalAsync(_sync, false);
        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        public void Close()
        {
            _sync?.Navigation?.PopModalAsync();
            try
            {
                // The null check covers Close running before any Show; the empty catch swallows
                // the exception SetResult throws when the task has already been completed.
                if (_taskSource != null)
                    _taskSource.SetResult("");
            }
            catch (Exception) { }
        }
    }
}
