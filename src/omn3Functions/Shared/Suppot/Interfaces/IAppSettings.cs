/*
 * Read-write application settings: tile cache and download thread limits as ints and several
 * directory paths as strings.
 */
namespace omn3Functions.Shared.Suppot.Interfaces
{
    public interface IAppSettings
    {
        int CacheMaxTileCount { get; set; }
        int MaxDownloadThreadCount { get; set; }
        string ParentDirectory { get; set; }

        string DataDirectory { get; set; }

        string OMN3LocalData { get; set; }
        string OMN4NASData { get; set; }
        string OMN3NASData { get; set; }
    }
}
