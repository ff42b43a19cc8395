// Stand-in for Android.App.ActivityManager: lists the services running in this process.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public sealed class ActivityManager
    {
        readonly Context _context;

        internal ActivityManager(Context context) => _context = context;

        public IList<RunningServiceInfo> GetRunningServices(int maxNum)
        {
            var all = ServiceHost.Running(_context.PackageName);
            while (all.Count > maxNum)
                all.RemoveAt(all.Count - 1);
            return all;
        }

        public class RunningServiceInfo
        {
            internal RunningServiceInfo(string process, ComponentName service)
            {
                Process = process;
                Service = service;
            }

            public string Process { get; }

            public ComponentName Service { get; }
        }
    }
}
