// Stand-in for Android.Content.Context and ContextWrapper: system services, the app's storage
// folders (under Application.HostStorageRoot), and starting services, activities and broadcasts.
// Services are created and driven by Android.App.ServiceHost on the main looper; activities and
// broadcasts have no other app to reach here, so they are printed.
using System;
using System.IO;
using Android.App;
using Android.Locations;
using Android.OS;

namespace Android.Content
{
    public abstract class Context
    {
        public const string ActivityService = "activity";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        static readonly object s_lock = new object();
        static ActivityManager s_activityManager;
        static LocationManager s_locationManager;
        static NotificationManager s_notificationManager;
        static PowerManager s_powerManager;

        public virtual string PackageName => Android.App.Application.HostPackageName;

        public virtual object GetSystemService(string name)
        {
            lock (s_lock)
            {
                switch (name)
                {
                    case ActivityService: return s_activityManager ??= new ActivityManager(this);
                    case LocationService: return s_locationManager ??= new LocationManager();
                    case NotificationService: return s_notificationManager ??= new NotificationManager();
                    case PowerService: return s_powerManager ??= new PowerManager();
                    default: return null;
                }
            }
        }

        /// <summary>The app's private files folder (internal storage).</summary>
        public virtual Java.IO.File FilesDir => Folder(Path.Combine(Android.App.Application.HostStorageRoot, "data", "data", PackageName, "files"));

        /// <summary>The app's folder on the shared (external) storage, or a subfolder of it for a
        /// type such as "Download".</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(Android.App.Application.HostStorageRoot, "storage", "emulated", "0", "Android", "data", PackageName, "files");
            return Folder(string.IsNullOrEmpty(type) ? path : Path.Combine(path, type));
        }

        /// <summary>One entry per storage volume; the stand-in phone has one.</summary>
        public virtual Java.IO.File[] GetExternalFilesDirs(string type) => new[] { GetExternalFilesDir(type) };

        public virtual ComponentName StartService(Intent service) => ServiceHost.Start(this, service, false);

        public virtual ComponentName StartForegroundService(Intent service) => ServiceHost.Start(this, service, true);

        public virtual bool StopService(Intent name) => ServiceHost.Stop(name);

        public virtual void StartActivity(Intent intent) => Console.WriteLine("[activity] start " + intent);

        /// <summary>No receivers are registered in this process, so the broadcast is printed.</summary>
        public virtual void SendBroadcast(Intent intent) => Console.WriteLine("[broadcast] " + intent);

        static Java.IO.File Folder(string path)
        {
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public class ContextWrapper : Context
    {
        protected ContextWrapper()
        {
        }
    }

    public class ComponentName
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }

        public string ClassName { get; }

        public override string ToString() => PackageName + "/" + ClassName;
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
        }
    }
}
