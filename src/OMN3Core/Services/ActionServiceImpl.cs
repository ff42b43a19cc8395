/*
 * Drives map processing through the IMyMapsService resolved from the startup service provider.
 * Start and Action both return early while that service reports a run in progress. Otherwise
 * Action takes the next map from GetMapToProcess, subscribes TileDownloaded to that map's event,
 * refreshes its status and awaits its Process. Each downloaded tile then refreshes the map's
 * status information and raises a property change for it.
 */
using OMN3.Interfaces;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using omn3Functions.Shared.Suppot.Utils;
using System;
using System.Threading.Tasks;
using OMN3.Util;
using Xamarin.Forms;
using Microsoft.Extensions.DependencyInjection;
using OMN3;
using Plugin.CurrentActivity;
using OMN3Core.Map;
using static OMN3.Startup;

namespace OMN3Core.Services
{
    public class ActionServiceImpl : IActionService
    {

        public async Task Action()
        {
            var mapService = OMN3.Startup.ServiceProvider.GetService<IMyMapsService>();
            // Returns without touching any map while the maps service reports that processing is
            // already under way.
            if (mapService.IsProcessing()) { return; }

            var map = mapService.GetMapToProcess();

            if (map != null)
            {
                // The handler is attached before Process is awaited so per-tile updates during the
                // run reach TileDownloaded; each call adds it again to whichever map is returned.
                map.TileDownloaded += TileDownloaded;
                await map.SetStatusInformationAsync();

                UpdateMessage(map.ProductName, map.StatusInformation);

                await map.Process();
            }
            else
            {
                NothingQueuedOrDownloading(true);
            }
        }

        public async Task Start()
        {
            try
            {
                var mapService = OMN3.Startup.ServiceProvider.GetService<IMyMapsService>();
                if (mapService.IsProcessing()) { return; }

                // Start checks for a map itself and then calls Action, which resolves the service
                // and calls GetMapToProcess again.
                var thingToDo = mapService.GetMapToProcess();
                if (thingToDo == null)
                {
                    NothingQueuedOrDownloading(true);
                    return;
                }

                await Action();
            }
            catch (Exception ex)
            {
                // The value returned by LogException is thrown, so a failure is logged and still
                // reaches the caller.
                throw LoggingHelper.LogException(ex);
            }
        }

        public void Stop()
        {
            NothingQueuedOrDownloading(true);
        }

        public void UpdateMessage(string aContentTitle, string aContentText)
        {
        }

        public void NothingQueuedOrDownloading(bool force = false)
        {
            try
            {
                var mapService = OMN3.Startup.ServiceProvider.GetService<IMyMapsService>();
                // With force false, the method returns early while the maps service still has work
                // to do.
                if (!force)
                {
                    if (mapService.HasProcessingToDo()) { return; }
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are logged and swallowed, unlike in Start, which rethrows.
                LoggingHelper.LogException(ex);
            }

        }

		async Task TileDownloaded(OMN3Core.Map.Map map)
		{
            try
            {
				// A null map leads to the unforced check, so remaining work is taken into account.
				if (map == null)
				{
					NothingQueuedOrDownloading(false);
					return;
				}

				// Status is refreshed before the property change is raised, so listeners read the
				// new StatusInformation.
				await map?.SetStatusInformationAsync();
                map?.RaisePropertyChanged(nameof(map.StatusInformation));

                UpdateMessage(map?.ProductName + " : " + map?.MapName, map?.StatusInformation);
            }
            catch (Exception)
            {
            }
		}
	}
}
