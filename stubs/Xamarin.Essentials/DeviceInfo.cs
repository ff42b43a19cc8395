// Stand-in for Xamarin.Essentials DeviceInfo and AppInfo: this headless phone and the app it runs.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    /// <summary>The app runs as its Android build on a virtual phone; name and OS version are the host's.</summary>
    public static class DeviceInfo
    {
        public static string Model => "Headless phone";

        public static string Manufacturer => "OMN3 stand-in";

        public static string Name => Environment.MachineName;

        public static string VersionString => Environment.OSVersion.Version.ToString();

        public static DevicePlatform Platform => new DevicePlatform("Android");

        public static DeviceIdiom Idiom => new DeviceIdiom("Phone");

        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        internal DevicePlatform(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    public readonly struct DeviceIdiom
    {
        readonly string name;

        internal DeviceIdiom(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    public enum DeviceType
    {
        Physical,
        Virtual
    }

    /// <summary>Read from the app's assembly (OMN3.Android when loaded, else the program that started).</summary>
    public static class AppInfo
    {
        public static string Name
        {
            get
            {
                var assembly = App();
                return assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly.GetName().Name;
            }
        }

        public static string BuildString => App().GetName().Version?.ToString() ?? "";

        static Assembly App()
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "OMN3.Android")
                ?? Assembly.GetEntryAssembly();
        }
    }
}
