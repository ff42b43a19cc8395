/*
 * Android implementation of IXFService, registered with the Xamarin.Forms dependency service. It
 * forwards orientation and battery-settings requests to the current MainActivity and exits the
 * app.
 */
using System;

using Android.Content;
using Forms9Patch.Droid;

using Plugin.CurrentActivity;

using OMN3.Util;
using OMN3.Droid;

using OMN3.Interfaces;
using OMN3.ViewModels;

[assembly: Xamarin.Forms.Dependency(typeof(OMN3.Services.XFService))]
namespace OMN3.Services
{
    public class XFService : OMN3Core.Interfaces.IXFService
    {
        private String _currentOrientation;
        public String CurrentOrientation
        {
            get { return this._currentOrientation; }
            // Every assignment, even of the same value, is passed on to the activity.
            set
            {
                this._currentOrientation = value;
                this.SetOrientation(_currentOrientation);
            }
        }

        public void ShutDown()
        {
            // ExitAsync is not awaited, so ShutDown returns before the exit completes.
            App.SharedApp.ExitAsync(null);
        }

		public async System.Threading.Tasks.Task FastShutDown()
		{
			// Settings are saved before the exit starts.
			await StaticSettings.SaveAsync();
            App.SharedApp.ExitAsync(null);
        }

        public void OpenBatteryOptimizationSettings()
        {
            (CrossCurrentActivity.Current.Activity as MainActivity).OpenBatteryOptimizationSettings();
        }

        /// <summary>
        /// Failures, including a current activity that is not a MainActivity, are caught and
        /// reported as an AppCenter event carrying the message instead of being thrown.
        /// </summary>
        void SetOrientation(String orientation)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("XFService->SetOrientation : Start");
            try
            {
                (CrossCurrentActivity.Current.Activity as MainActivity).SetOrientation(orientation);
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("XFService->SetOrientation : Exception " + e.Message);
            }
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("XFService->SetOrientation : End");
        }
    }
}
