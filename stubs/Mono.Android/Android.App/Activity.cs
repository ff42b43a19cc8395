// Stand-in for Android.App.Activity: the lifecycle callbacks, which the host calls through the
// Perform* methods as Android does (create, start, resume, pause, stop, restart, destroy, and
// the back key), each run as main-thread work; the intent that started it, the requested orientation, the back key
// and Finish.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        public Activity()
        {
        }

        public Intent Intent { get; set; }

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>The back key: by default the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        /// <summary>Asks for the activity to close; the host then pauses, stops and destroys it.</summary>
        public virtual void Finish()
        {
            IsFinishing = true;
            Console.WriteLine("[activity] finishing " + GetType().Name);
        }

        public void PerformCreate(Bundle savedInstanceState) => Looper.MainLooper.RunAsMain(() => OnCreate(savedInstanceState));

        public void PerformStart() => Looper.MainLooper.RunAsMain(OnStart);

        public void PerformRestart() => Looper.MainLooper.RunAsMain(OnRestart);

        public void PerformResume() => Looper.MainLooper.RunAsMain(OnResume);

        public void PerformPause() => Looper.MainLooper.RunAsMain(OnPause);

        public void PerformStop() => Looper.MainLooper.RunAsMain(OnStop);

        /// <summary>The back key, delivered as main-thread work.</summary>
        public void PerformBackPressed() => Looper.MainLooper.RunAsMain(OnBackPressed);

        public void PerformDestroy()
        {
            Looper.MainLooper.RunAsMain(OnDestroy);
            IsDestroyed = true;
        }
    }
}
