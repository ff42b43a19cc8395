/*
 * Platform service with a settable orientation string, a synchronous ShutDown, an awaitable
 * FastShutDown and a battery-optimization settings call.
 */
namespace OMN3Core.Interfaces
{
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public interface IXFService
    {
        string CurrentOrientation { get; set; }

        void ShutDown();

        Task FastShutDown();

        void OpenBatteryOptimizationSettings();
    }
}
