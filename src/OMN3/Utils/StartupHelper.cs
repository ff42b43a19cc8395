/*
 * Brings the app to the point where the map can be shown: it initializes settings, checks for the
 * local database, handles login, optionally runs a full cloud sync, then initializes the map type
 * and coverage services. A sync is forced when the database file is missing or the user changes,
 * and otherwise happens only when the caller or StaticSettings.ForceSync asks. Without
 * connectivity on a first run, or when cloud login fails, a message is shown and FastShutDown is
 * requested. The order matters: settings are re-initialized after the database is deleted, and the
 * map services are set up only after any sync.
 */
using Microsoft.Extensions.DependencyInjection;
using OMN2.Map;
using OMN3.Azure;
using OMN3.Services;
using OMN3.Util;
using OMN3Core.Interfaces;
using OMN3Core.Interfaces.CoreWindows;
using OMN3Core.Utils;
using System.Threading.Tasks;

namespace OMN3.Utils
{
    public static class StartupHelper
    {
        public static async Task PerformTasksNeededForMapAsync(bool sync = false)
        {
            await StaticSettings.Initialize();

            IDatabaseService dbService = Startup.ServiceProvider.GetService<IDatabaseService>();
            bool fileExist = await dbService.DatabaseFileExistsAsync();

            // No local database means a first run, so the maps must be synced from the cloud.
            if (!fileExist)
            {
                sync = true;
                if (!CoreDeviceServices.Connectivity)
                {
                    await Startup.ServiceProvider.GetService<ILoginWindow>().Show();
                    await MessageBoxShared.ShowAsync("OMN needs an internet connection on initial startup to obtain maps. OMN will now shutdown. Please check internet connectivity and try again.",
                        "No Internet Connectivity.");
                    await Startup.ServiceProvider.GetService<IXFService>().FastShutDown();
                }
            }

            // By this check, ids of 1 or below are not a real account, so the login window is
            // shown. An id above 1 afterwards counts as a user change. An id of -1 leaves
            // everything as it is. Any other id switches to the demo credentials and counts as a
            // change only if the id moved, for example from 0 to 1, but not from 1 to 1.
            if (StaticSettings.UserId <= 1)
            {
                bool bUserChanged = false;
                long tCurrentUserId = StaticSettings.UserId;

                await Startup.ServiceProvider.GetService<ILoginWindow>().Show();
                if (StaticSettings.UserId > 1)
                {
                    bUserChanged = true;
                }
                else if (StaticSettings.UserId != -1)
                {
                    StaticSettings.Credentials = new OMN3Core.DataObject.Credential { Email=  "demo@demo-account.example", Password = "DEMO_PASSWORD_PLACEHOLDER" };
                    if (tCurrentUserId != StaticSettings.UserId)
                    {
                        bUserChanged = true;
                    }
                }
                // After a user change the local database is deleted and the settings are reloaded,
                // so the sync below starts empty for the new user.
                if (bUserChanged)
                {
                    sync = true;
                    await dbService.DeleteDatabaseAsync();
                    await StaticSettings.Initialize();
                }
            }

            // Logs in only if needed and shuts down on failure. ForceSync is cleared after the
            // full sync, so a forced sync happens once.
            if (sync || StaticSettings.ForceSync)
            {
                IDatabaseService iDatabase = Startup.ServiceProvider.GetService<IDatabaseService>();
                bool loggedIn = await iDatabase.LoginIfNotLoggedInAsync();
                if (!loggedIn)
                {
                    await MessageBoxShared.ShowAsync("OMN has failed to login to Melvatra Cloud. OMN will now shutdown.",
                        "Login Failed");
                    await Startup.ServiceProvider.GetService<IXFService>().FastShutDown();
                }

                await AzureCloud.FullSyncBackgroundTaskAsync(true);
                StaticSettings.ForceSync = false;

            }

            // Map types are initialized before the coverage service, and both after any sync.
            IMapTypeService ms = Startup.ServiceProvider.GetService<IMapTypeService>();
            ms.Init();

            await Startup.ServiceProvider.GetService<IMyCoverageService>().InitAsync();
        }
    }
}
