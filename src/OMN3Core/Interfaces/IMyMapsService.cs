/*
 * Map download lifecycle: download, verify, update, remove and cancel, with Can queries for
 * download, remove, cancel and update, plus status, processing and visible-list calls.
 * ProductStatusAsync reports a MapStatus. GetMapToProcess, IsProcessing, HasProcessingToDo,
 * RemoveStatuses, IsServiceLoaded, Reset and SelectedMapCoverage are synchronous; the rest return
 * Tasks.
 */
namespace OMN3Core.Interfaces
{
    using OMN3.macOS.Map;
    using OMN3Core.DataObject;
    using OMN3Core.Map;
    using OMN3Core.Maps.MyMaps;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Collections.Generic;

    public interface IMyMapsService
    {
        /// <summary>
        /// map defaults to null, so a bare call passes no map.
        /// </summary>
        Task CancelAllDownloadsAsync(Map map = null);

        Task<Map> GetMapForDownloadAsync();

        /// <summary>
        /// mapServiceLocked defaults to false here and in SetProductDownloadStatusAsync.
        /// </summary>
        Task<MapStatus> ProductStatusAsync(Map map, bool mapServiceLocked = false);

        Task SetProductDownloadStatusAsync(Map map, bool mapServiceLocked = false);

        Task<Map> GetProductMapAsync(Map map);

        Task<bool> IsDownloadingAsync();

        Map GetMapToProcess();

        bool IsProcessing();

        bool HasProcessingToDo();

        Task<Map> GetMapBeingDownloadedAsync();

        Task DownloadAsync(Map map);

        Task VerifyAsync(Map map);

        Task RemoveAsync(Map map);

        Task UpdateAsync(Map map);

        Task<bool> CanDownloadAsync(Map map);

        Task<bool> CanRemoveAsync(Map map);

        Task<bool> CanCancelAsync(Map map);

        Task<bool> CanUpdateAsync(Map map);

        Task ExpandCollapseItemAsync(Map product);

        Task<ObservableCollection<Map>> VisibleMaps();

        /// <summary>
        /// excludeMapTypeId is a string while mapTypeId is an int, so an id to exclude must be
        /// passed as text.
        /// </summary>
        Task<List<Coverage>> InstalledCoverages(int mapTypeId, string excludeMapTypeId = "");

        Task SaveMapStatusesAsync();

        void RemoveStatuses();

        bool IsServiceLoaded();
        Coverage SelectedMapCoverage { get; set; }
        void Reset();
    }
}
