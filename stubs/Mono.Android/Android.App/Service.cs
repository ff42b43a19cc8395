// Stand-in for Android.App.Service and [Service]: a service's lifecycle as Android drives it.
// StartService / StartForegroundService with an intent naming a [Service] class creates the
// service (OnCreate) if it is not running, then calls OnStartCommand; StopService or StopSelf
// calls OnDestroy. Every step runs as work on the main looper, as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    [Flags]
    public enum StopForegroundFlags
    {
        Remove = 1,
        Detach = 2,
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }

        public string Permission { get; set; }

        public string Process { get; set; }

        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PermissionAttribute : Attribute
    {
        public string Name { get; set; }

        public Android.Content.PM.Protection ProtectionLevel { get; set; }
    }

    public abstract class Service : ContextWrapper
    {
        protected Service()
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            ((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
            Console.WriteLine($"[service] {GetType().Name} runs in the foreground with notification {id}");
        }

        public void StopForeground(StopForegroundFlags flags)
        {
            Console.WriteLine($"[service] {GetType().Name} leaves the foreground ({flags})");
        }

        public void StopSelf() => ServiceHost.Stop(GetType());
    }

    /// <summary>The services running in this process.</summary>
    internal static class ServiceHost
    {
        sealed class Record
        {
            public Service Instance;
            public int LastStartId;
            public bool Stopped;
        }

        static readonly object s_lock = new object();
        static readonly Dictionary<Type, Record> s_running = new Dictionary<Type, Record>();

        /// <summary>The class name Android knows the class by: the [Service] Name if given.</summary>
        internal static string ClassName(Type type) =>
            type.GetCustomAttribute<ServiceAttribute>()?.Name ?? type.FullName;

        internal static ComponentName Start(Context context, Intent intent, bool foreground)
        {
            var type = intent?.ComponentType;
            if (type == null || !typeof(Service).IsAssignableFrom(type) || type.GetCustomAttribute<ServiceAttribute>() == null)
            {
                Console.WriteLine("[service] unable to start service " + intent + ": not found");
                return null;
            }

            // Nothing here requires StartForeground after a foreground start, while Android
            // enforces it within a time limit.
            var handler = new Handler(Looper.MainLooper);
            int startId;
            Record record;
            lock (s_lock)
            {
                if (!s_running.TryGetValue(type, out record))
                {
                    var created = record = new Record();
                    s_running[type] = created;
                    handler.Post(() =>
                    {
                        created.Instance = (Service)Activator.CreateInstance(type, true);
                        Console.WriteLine("[service] created " + type.Name + (foreground ? " (foreground)" : ""));
                        created.Instance.OnCreate();
                    });
                }
                startId = ++record.LastStartId;
            }
            handler.Post(() =>
            {
                // Flags are always 0 here; Android sets Redelivery or Retry when it restarts a
                // service.
                if (!record.Stopped)
                    record.Instance.OnStartCommand(intent, 0, startId);
            });
            return intent.Component;
        }

        internal static bool Stop(Intent intent) => intent?.ComponentType != null && Stop(intent.ComponentType);

        internal static bool Stop(Type type)
        {
            Record record;
            lock (s_lock)
            {
                if (!s_running.Remove(type, out record))
                    return false;
                record.Stopped = true;
            }
            new Handler(Looper.MainLooper).Post(() =>
            {
                if (record.Instance == null)
                    return;
                Console.WriteLine("[service] destroyed " + type.Name);
                record.Instance.OnDestroy();
            });
            return true;
        }

        internal static IList<ActivityManager.RunningServiceInfo> Running(string packageName)
        {
            lock (s_lock)
            {
                return s_running.Keys
                    .Select(t => new ActivityManager.RunningServiceInfo(
                        t.GetCustomAttribute<ServiceAttribute>()?.Process ?? packageName,
                        new ComponentName(packageName, ClassName(t))))
                    .ToList();
            }
        }
    }
}
