/*
 * Carries cache, download and data-folder settings as plain settable properties behind
 * IAppSettings, with no defaults or checks, so an unset count stays zero and an unset path stays
 * null.
 */
using omn3Functions.Shared.Suppot.Interfaces;

namespace omn3Functions.Shared.Suppot.Services
{
    /// <summary>
    /// The settings Startup reads from appsettings.json and the device.
    /// </summary>
    public class AppSettings : IAppSettings
    {
        public int CacheMaxTileCount { get; set; }
        public int MaxDownloadThreadCount { get; set; }
        public string ParentDirectory { get; set; }
        public string DataDirectory { get; set; }
        public string OMN3LocalData { get; set; }
        public string OMN4NASData { get; set; }
        public string OMN3NASData { get; set; }
    }
}
