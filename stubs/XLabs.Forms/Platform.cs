// Stand-in for XLabs.Platform: the device (there is no Android device here) and the service
// namespaces the app imports.
namespace XLabs.Platform.Device
{
    public interface IDevice
    {
    }

    /// <summary>The phone the app runs on; here the launcher's stand-in phone.</summary>
    public class AndroidDevice : IDevice
    {
        static readonly AndroidDevice Device = new AndroidDevice();

        AndroidDevice()
        {
        }

        public static IDevice CurrentDevice => Device;
    }
}

namespace XLabs.Platform.Services.Geolocation
{
    /// <summary>XLabs' location service; the app uses Plugin.Geolocator instead.</summary>
    public interface IGeolocator
    {
    }
}

namespace XLabs.Platform.Services.IO
{
    /// <summary>XLabs' file service; the app uses System.IO instead.</summary>
    public interface IFileManager
    {
    }
}

namespace XLabs.Platform.Services.Media
{
    /// <summary>XLabs' media picker; the app does not pick media.</summary>
    public interface IMediaPicker
    {
    }
}
