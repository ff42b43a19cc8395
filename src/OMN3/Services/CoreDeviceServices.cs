/*
 * Wraps device state for the map: static connectivity checks over Xamarin.Essentials, and a
 * compass feed. The feed writes a heading, corrected by the map's rotation, into
 * StatsViewModel.SharedVM and flags a map repaint when a GPS grid point exists. The rotation is
 * static and is refreshed only by the display-change handler that an instance subscribes in its
 * constructor, so it stays 0 until an instance exists and the display info changes. StartCompass
 * and StopCompass manage the sensor and the ReadingChanged subscription together.
 */
#nullable enable
using System;

using Forms9Patch.Droid;

using Xamarin.Essentials;
using Microsoft.Extensions.DependencyInjection;

using OMN2.Grids.GPs;

using OMN3Core.Interfaces;

using OMN3.ViewModels;
using OMN3.Utils;

using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.Services
{
    public class CoreDeviceServices
    {
        /// <summary>
        /// Map rotation in degrees, subtracted from every compass heading and shared by all
        /// instances.
        /// </summary>
        private static Int32 rotation;

        public event EventHandler CompassChanged;

        /// <summary>
        /// Time of the last processed compass reading; its default of DateTime.MinValue lets the
        /// first reading through.
        /// </summary>
        private static DateTime _LastUpdate;

        public delegate System.Threading.Tasks.Task AsyncEventHandler(Object sender, EventArgs e);

        public CoreDeviceServices()
        {
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
        }

		/// <summary>
		/// True when any active connection profile is WiFi. Unlike the other connectivity checks, a
		/// failure here is logged and reported as false rather than thrown.
		/// </summary>
		public static Boolean ConnectivityWiFi
        {
            get
            {
                try
                {
					var connections = Xamarin.Essentials.Connectivity.ConnectionProfiles;
					foreach (ConnectionProfile cnx in connections)
					{
						if (cnx == ConnectionProfile.WiFi)
							return true;
					}
				}
				catch (Exception e)
                {
                    LoggingHelper.LogException(e);
                    return false;
                }
                return false;
            }
        }

        public static Boolean ConnectivityCellular
        {
            get
            {
                try
                {
					var connections = Xamarin.Essentials.Connectivity.ConnectionProfiles;
					foreach (ConnectionProfile cnx in connections)
					{
                        if (cnx == ConnectionProfile.Cellular)
                            return true;
                    }
                    return false;
                }
                catch (Exception e)
                {
                    // Exceptions are passed to LoggingHelper.LogException, and the value it
                    // returns is thrown.
                    throw LoggingHelper.LogException(e);
                }
            }
        }


        public static Boolean Connectivity
        {
            get
            {
                try
                {
                    return Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet;
                }
                catch (Exception e)
                {
                    throw LoggingHelper.LogException(e);
                }
            }
        }

        public static void StartCompass()
        {
            try
            {
                // Stopping first detaches the handler while the compass is monitoring, so a
                // repeated start does not subscribe Compass_Changed twice.
                StopCompass();

                // Register for reading changes, be sure to unsubscribe when finished
                try
                {
                    // Runs at UI speed with the low-pass filter enabled. A missing sensor is
                    // ignored silently, and other errors are only logged.
                    Compass.Start(SensorSpeed.UI, true);
                    Compass.ReadingChanged += Compass_Changed;
                }
                catch (FeatureNotSupportedException)
                {
                    // The device doesn't have the required sensor
                }
                catch (Exception e)
                {
                    LoggingHelper.LogException(e, "Compass Error");
                }
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        public static void StopCompass()
        {
            try
            {
                if (Compass.IsMonitoring)
                {
                    Compass.Stop();
                    Compass.ReadingChanged -= Compass_Changed;
                }

            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        static void Compass_Changed(Object? sender, CompassChangedEventArgs e)
        {
            try
            {
                // Process Compass Data
                if (_LastUpdate.AddMilliseconds(50) > DateTime.UtcNow)
                    return;
                _LastUpdate = DateTime.UtcNow;

                // Heading relative to the rotated map, wrapped into 0–360: a heading of 10 with a
                // rotation of 90 gives -80, then 280.
                Double d = e.Reading.HeadingMagneticNorth - rotation;
                if (d < 0)
                    d = 360 + d;
                if (d > 360)
                    d -= 360;
                StatsViewModel.SharedVM.CompassDirection = d;
                var loc = Startup.ServiceProvider.GetService<IGPSConnectionService>()?.Location;
                if (loc?.GridPoint != null)
                    StaticDataNew.ForceRepaintNoForceRedraw = true;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        void DeviceDisplay_MainDisplayInfoChanged(object? sender, DisplayInfoChangedEventArgs e)
        {
            try
            {
                // With no map the rotation falls back to 0.
                rotation = StaticDataNew.Map == null ? 0 : StaticDataNew.Map.Rotation();
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex);
            }
        }
    }
}
