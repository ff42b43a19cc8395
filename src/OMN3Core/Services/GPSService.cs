/*
 * Runs an Android service that listens to the Plugin.Geolocator position stream while it is alive
 * and passes each reported position to GPSServiceCore. OnCreate calls StartListeningAsync, which
 * initialises GPSServiceCore, stops any listening already in progress, then listens at one-second
 * intervals and attaches the PositionChanged and PositionError handlers. OnDestroy reverses this
 * and then calls GPSServiceCore.Stop. Every handler passes exceptions to
 * LoggingHelper.LogException and throws what it returns.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using AndroidX.Core.App;
using OMN3.Droid.Services;
using OMN3Core.DataObject;
using omn3Functions.Shared.Suppot.Utils;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Realms;
using System;
using System.Threading.Tasks;

namespace OMN3Core.Services
{
    [Service(Name = "com.melvatra.omn3.gpsservice")]
    public class GPSService : Service
    {
        public override StartCommandResult OnStartCommand(Android.Content.Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                // Asks Android to restart the service after it is killed and to deliver the last
                // intent again; the intent itself is not read here.
                return StartCommandResult.RedeliverIntent;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// The override returns void, so OnCreate returns to Android at the first unfinished await
        /// while the listening start continues afterwards.
        /// </summary>
        public override async void OnCreate()
        {
            try
            {
                base.OnCreate();

                await StartListeningAsync();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public override Android.OS.IBinder OnBind (Android.Content.Intent intent)
		{
            // Returning null means clients cannot bind to this service; it can only be started.
            return null;
        }

        public override async void OnDestroy()
        {
            try
            {
                await StopListeningAsync();

                GPSServiceCore.Stop();
                
                base.OnDestroy();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private async Task StartListeningAsync()
        {
            try
            {
                GPSServiceCore.Init();

                // Stopping first detaches any handlers from an earlier start, so the handlers
                // below are not attached twice.
                await StopListeningAsync();

                CrossGeolocator.Current.DesiredAccuracy = 1;

                // Requests an update every second with a minimum distance of zero, so small moves
                // are not filtered out; the third argument asks for heading to be included.
                await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(1), 0, true);

                CrossGeolocator.Current.PositionChanged += PositionChanged;
                CrossGeolocator.Current.PositionError += PositionError;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private async void PositionChanged(object sender, PositionEventArgs e)
        {
            try
            {
                // The null-conditional lets a null event argument pass a null position on to
                // GPSServiceCore.
                var position = e?.Position;

                await GPSServiceCore.PositionChangedAsync(position);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void PositionError(object sender, PositionErrorEventArgs e)
        {
            try
            {
                LoggingHelper.TrackEvent("Position error " + e.Error.ToString());
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private async Task StopListeningAsync()
        {
            try
            {
                if (!CrossGeolocator.Current.IsListening)
                {
                    return;
                }

                await CrossGeolocator.Current.StopListeningAsync();

                CrossGeolocator.Current.PositionChanged -= PositionChanged;
                CrossGeolocator.Current.PositionError -= PositionError;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
    }
}
