// Stand-in for Android.App.Application: the process-wide application context. The package name
// and the folder that plays the phone's storage are host settings of the stand-in.
using System;
using System.IO;

namespace Android.App
{
    public class Application : Android.Content.ContextWrapper
    {
        static readonly object s_lock = new object();
        static Application s_context;

        /// <summary>The app's package name (host setting).</summary>
        public static string HostPackageName { get; set; } = "com.melvatra.omn3";

        /// <summary>The folder that holds the stand-in phone's storage (host setting).</summary>
        public static string HostStorageRoot { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "omn3-phone");

        public Application()
        {
        }

        public static Android.Content.Context Context
        {
            get
            {
                lock (s_lock)
                    return s_context ??= new Application();
            }
        }
    }
}
