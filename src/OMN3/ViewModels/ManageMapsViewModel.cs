/*
 * Drives the manage-maps list: it loads visible maps into Items, expands or collapses product rows
 * and selects coverage rows on tap, and runs a full cloud sync from a command. IsSyncRunning keeps
 * its flag in the shared StaticDataNew.SyncRunning. The flag is raised around loading and syncing,
 * and taps are ignored while it is set. The constructor subscribes to two Map events. One starts a
 * background action service when processing is pending and no sync runs; the other re-announces
 * CanExecuteSync. Init must be called after construction to fill the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.DependencyInjection;
using OMN3.Azure;
using OMN3.Helpers;
using OMN3.Services;
using OMN3.Utils;
using OMN3Core.Interfaces;
using OMN3Core.Interfaces.CoreWindows;
using OMN3Core.Map;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Forms;

namespace OMN3.ViewModels
{
    using Map = OMN3Core.Map.Map;

    public class ManageMapsViewModel : BaseViewModel
    {
        #region ICommands

        public Command CommandSync { get; }

        #endregion ICommands

        /// <summary>
        /// Recomputed on every read: false while the maps service reports pending processing. Views
        /// learn of changes only when IsSyncRunning's setter or Update raises a notification.
        /// </summary>
        public bool CanExecuteSync
        {
            get
            {
                return !(Startup.ServiceProvider.GetService<IMyMapsService>().HasProcessingToDo());
            }
        }

        #region Constructor

        public ManageMapsViewModel()
        {
            try
            {
                CommandSync = new Command(async () => await OnSyncAsync());
                // RunProcessOnMap may launch background processing, and ActionUpdate only
                // re-evaluates whether sync is allowed.
                Map.RunProcessOnMap += Map_RunProcessOnMap;
                Map.ActionUpdate += Update;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task Init()
        {
            try
            {
                await InitAsync();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        #endregion Constructor

        private object selectedItem;

        /// <summary>
        /// Setting the selection also raises a change for Items, so views bound to the list
        /// re-evaluate with it.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                try
                {
                    SetProperty(ref selectedItem, value);
                    RaisePropertyChanged(nameof(Items));
                }
                catch (Exception ex)
                {
                    throw LoggingHelper.LogException(ex);
                }
            }
        }

        private ObservableCollection<Map> items;

        public ObservableCollection<Map> Items
        {
            get { return items; }
            set { SetProperty(ref items, value); }
        }

        private string message;

        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }

        /// <summary>
        /// Reads and writes a static flag, so its value is shared by every instance and any code
        /// using StaticDataNew.SyncRunning. Each set notifies both this property and
        /// CanExecuteSync.
        /// </summary>
        public bool IsSyncRunning
        {
            get
            {
                return StaticDataNew.SyncRunning;
            }
            set
            {
                try
                {
                    StaticDataNew.SyncRunning = value;
                    OnPropertyChanged(nameof(IsSyncRunning));
                    OnPropertyChanged(nameof(CanExecuteSync));
                }
                catch (Exception ex)
                {
                    throw LoggingHelper.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Event-handler wrapper for RunProcessOnMap; being async void, the event raiser does not
        /// wait for it to complete.
        /// </summary>
        private async void Map_RunProcessOnMap()
        {
            try
            {
                await RunProcessOnMap();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Without connectivity the user sees a message box and no state changes.
        /// </summary>
        private async Task OnSyncAsync()
        {
            try
            {
                if (!CoreDeviceServices.Connectivity)
                {
                    await MessageBoxShared.ShowAsync("OMN needs an internet connection to Sync.", "No Internet Connectivity.");
                    return;
                }

                // The flag is cleared even if PostSyncAsync throws, so taps in OnItemTapped are
                // accepted again.
                IsSyncRunning = true;
                try
                {
                    await PostSyncAsync();
                }
                finally
                {
                    IsSyncRunning = false;
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Ignored while loading or syncing, and items that are not Map are ignored. The work runs
        /// on the main thread because it changes UI-bound state.
        /// </summary>
        public async Task OnItemTapped(object item)
        {
            try
            {
                if (IsSyncRunning)
                    return;

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    if (item is Map)
                    {
                        Map itemUI = (Map)item;
                        var myMapService = Startup.ServiceProvider.GetService<IMyMapsService>();
                        // Product rows toggle expansion, clear the selected coverage and rebuild
                        // Items. Coverage rows only set SelectedMapCoverage.
                        if (itemUI.IsProduct)
                        {
                            // The item was a Product need to expand and show the Coverage items
                            itemUI.IsExpanded = !itemUI.IsExpanded;
                            await myMapService.ExpandCollapseItemAsync(itemUI);
                            myMapService.SelectedMapCoverage = null;

                            // Have to update items at the moment or list view did not show the added Coverages.
                            await RefreshMapsAsync();
                        }
                        else
                        {
                            // The item was a Coverage
                            myMapService.SelectedMapCoverage = await itemUI.GetCoverageAsync();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Raises the sync flag so taps are ignored during loading, and clears it in finally even
        /// if refresh or restore throws. When reached from PostSyncAsync, this finally clears the
        /// flag before ICoreWindow.Refresh runs, earlier than OnSyncAsync's own finally.
        /// </summary>
        private async Task InitAsync()
        {
            try
            {
                IsSyncRunning = true;

                try
                {
                    await RefreshMapsAsync();
                    await OnRestore();
                }
                finally
                {
                    IsSyncRunning = false;
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Clears and drops any existing collection, then assigns a new one from VisibleMaps.
        /// Replacing the collection raises a change on Items itself rather than per-item
        /// notifications.
        /// </summary>
        private async Task RefreshMapsAsync()
        {
            try
            {
                if (Items != null && Items.Count > 0)
                {
                    Items.Clear();
                    Items = null;
                }

                Items = await Startup.ServiceProvider.GetService<IMyMapsService>().VisibleMaps();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void Update()
        {
            try
            {
                OnPropertyChanged(nameof(CanExecuteSync));
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Order matters: the full cloud sync finishes before the list is reloaded, and the core
        /// window refreshes only after the reload.
        /// </summary>
        public async Task PostSyncAsync()
        {
            try
            {
                await AzureCloud.FullSyncBackgroundTaskAsync(false);
                await InitAsync();

                Startup.ServiceProvider.GetService<ICoreWindow>().Refresh();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Does nothing while a sync runs. It starts ActionService with "START" only when
        /// processing is pending, and always re-announces CanExecuteSync afterwards.
        /// </summary>
        private async Task RunProcessOnMap()
        {
            try
            {
                if (!IsSyncRunning)
                {
                    if (Startup.ServiceProvider.GetService<IMyMapsService>().HasProcessingToDo())
                        MapsHelper.StartService("START", typeof(ActionService));

                    Update();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are recorded as an analytics event and not rethrown, unlike the rest
                // of the class.
                Analytics.TrackEvent("MapManagerViewModel->DoAction : Exception " + ex.Message);
            }
        }
    }
}
