using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;

namespace OMN3.Droid
{
    /// <summary>
    /// The activity Android starts. A GPX file opened with the app arrives as a view intent whose
    /// path App imports once its start has finished.
    /// </summary>
    public class MainActivity : FormsAppCompatActivity
    {
        private string _currentOrientation;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            var app = new App("appsettings.json");
            if (Intent?.Action == Intent.ActionView && Intent.Data != null)
            {
                app.ImportPath = Intent.Data.Path;
            }
            LoadApplication(app);
        }

        /// <summary>
        /// One of the names the map settings offer: Auto, Portrait, Reversed Portrait, Landscape,
        /// Reversed Landscape.
        /// </summary>
        public string CurrentOrientation
        {
            get { return _currentOrientation; }
            set
            {
                _currentOrientation = value;
                SetOrientation(value);
            }
        }

        public void SetOrientation(string orientation)
        {
            switch (orientation)
            {
                case "Portrait":
                    RequestedOrientation = ScreenOrientation.Portrait;
                    break;
                case "Reversed Portrait":
                    RequestedOrientation = ScreenOrientation.ReversePortrait;
                    break;
                case "Landscape":
                    RequestedOrientation = ScreenOrientation.Landscape;
                    break;
                case "Reversed Landscape":
                    RequestedOrientation = ScreenOrientation.ReverseLandscape;
                    break;
                default:
                    RequestedOrientation = ScreenOrientation.Unspecified;
                    break;
            }
        }

        public void OpenBatteryOptimizationSettings()
        {
            StartActivity(new Intent("android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS"));
        }
    }
}
