// Stand-in for Xamarin.Forms.Forms (Xamarin.Forms.Platform.Android): Init puts the headless
// platform services in place (main thread on the Android.OS main looper, timers, named sizes,
// a plain size measure), the device info of the stand-in phone and the system resources, and
// registers renderers, effects and dependencies. RunPending / RunUntil let the host run the
// main-thread queue. SetDesktop lets a desktop host show the pages in its window instead.
using System;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>True while a desktop host's window (1280 x 800 dp at density 1, Device.RuntimePlatform
        /// macOS, the desktop idiom) takes the place of the phone's screen.</summary>
        public static bool IsDesktop { get; private set; }

        /// <summary>Host: shows the pages in a desktop window, or (false) on the phone's screen again.</summary>
        public static void SetDesktop(bool desktop)
        {
            IsDesktop = desktop;
            Device.SetIdiom(desktop ? TargetIdiom.Desktop : TargetIdiom.Phone);
        }

        /// <summary>Called by the activity from its OnCreate, on the main thread.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Looper.PrepareMainLooper();
            Context = activity;
            if (IsInitialized)
                return;

            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(IsDesktop ? TargetIdiom.Desktop : TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            Platform.Android.Platform.SubscribeToPopups();
            IsInitialized = true;
        }

        /// <summary>Runs the main-thread work queued so far; returns how many items ran.</summary>
        public static int RunPending() => Looper.MainLooper.RunPending();

        /// <summary>Runs the main-thread queue until the condition holds or the timeout passes.</summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout) => Looper.MainLooper.RunUntil(condition, timeout);
    }
}
