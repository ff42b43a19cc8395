using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN3;
using OMN3.macOS.Map;
using OMN3.Map;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Maps.MyMaps;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Forms;

namespace OMN3Core.Map
{
    /// <summary>
    /// An item of Manage Maps: a product (IsProduct), or one of the maps the user has of it,
    /// whose coverage can be downloaded, updated, verified and removed. A map's files are the map
    /// files of its map type that its coverage touches; the action asked for waits in
    /// DownloadStatus until the action service runs Process.
    /// </summary>
    public class Map : INotifyPropertyChanged
    {
        private const string MapFolder = "dbs/";
        private const string MapFileExtension = ".db3";

        private readonly MyMapsDb _myMapsDb;
        private Coverage _coverage;
        private bool _isExpanded;
        private string _statusInformation = "";
        private int _filesDone;
        private int _filesToDo;
        private CancellationTokenSource _cancellation;

        /// <summary>
        /// A map the user has, as the database lists it.
        /// </summary>
        public Map(MyMapsDb myMapsDb)
        {
            _myMapsDb = myMapsDb;
            MapId = myMapsDb.MapId ?? myMapsDb.Id;
            MapName = myMapsDb.mapName;
            ProductName = myMapsDb.ProductName;
            MapTypeId = myMapsDb.MapTypeId;
            PermissionToDownloadMap = myMapsDb.PermissionToDownloadMap;
            CreateCommands();
        }

        /// <summary>
        /// A product holding the maps given.
        /// </summary>
        public Map(string productName, List<Map> maps)
        {
            IsProduct = true;
            MapId = productName;
            MapName = productName;
            ProductName = productName;
            Maps = maps;
            MapTypeId = maps.FirstOrDefault()?.MapTypeId ?? 0;
            PermissionToDownloadMap = maps.Any(x => x.PermissionToDownloadMap);
            CreateCommands();
        }

        #region Events

        /// <summary>
        /// Raised when a map has work for the action service.
        /// </summary>
        public static event Action RunProcessOnMap;

        /// <summary>
        /// Raised when an action has been asked for or has finished.
        /// </summary>
        public static event Action ActionUpdate;

        /// <summary>
        /// Raised by "View Map": the map control shows the map's centre.
        /// </summary>
        public static event Func<Map, Task> OnViewMap;

        /// <summary>
        /// Raised after each file a running action has done.
        /// </summary>
        public event Func<Map, Task> TileDownloaded;

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Properties

        public string MapId { get; }

        public string MapName { get; }

        public string ProductName { get; }

        public int MapTypeId { get; }

        public bool IsProduct { get; }

        public bool PermissionToDownloadMap { get; }

        /// <summary>
        /// The maps of a product; null for a map.
        /// </summary>
        public List<Map> Maps { get; }

        public DownloadStatus DownloadStatus { get; set; }

        public MapStatus MapStatus { get; set; } = MapStatus.UnKnown;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
                RaisePropertyChanged(nameof(Expanded));
            }
        }

        /// <summary>
        /// The arrow shown beside a product.
        /// </summary>
        public string Expanded => IsProduct ? (IsExpanded ? "arrowexpanded" : "arrowcollapsed") : null;

        public Color BackgroundBrush => IsProduct ? Color.FromRgb(230, 230, 230) : Color.Transparent;

        public string StatusInformation
        {
            get => _statusInformation;
            private set
            {
                _statusInformation = value;
                RaisePropertyChanged(nameof(StatusInformation));
            }
        }

        public Command CommandDownload { get; private set; }
        public Command CommandViewMap { get; private set; }
        public Command CommandUpdate { get; private set; }
        public Command CommandVerify { get; private set; }
        public Command CommandRemove { get; private set; }
        public Command CommandCancel { get; private set; }

        #endregion

        private static IMyMapsService MyMapsService => Startup.ServiceProvider.GetService<IMyMapsService>();

        private static ITileIOService TileIO => Startup.ServiceProvider.GetService<ITileIOService>();

        private void CreateCommands()
        {
            CommandDownload = new Command(async () => await RunCommandAsync(() => MyMapsService.DownloadAsync(this)));
            CommandUpdate = new Command(async () => await RunCommandAsync(() => MyMapsService.UpdateAsync(this)));
            CommandVerify = new Command(async () => await RunCommandAsync(() => MyMapsService.VerifyAsync(this)));
            CommandRemove = new Command(async () => await RunCommandAsync(() => MyMapsService.RemoveAsync(this)));
            CommandCancel = new Command(async () => await RunCommandAsync(() => MyMapsService.CancelAllDownloadsAsync(this)));
            CommandViewMap = new Command(async () => await RunCommandAsync(async () =>
            {
                if (OnViewMap != null) await OnViewMap.Invoke(this);
            }));
        }

        private async Task RunCommandAsync(Func<Task> action)
        {
            try
            {
                await action();
                await SetStatusInformationAsync();
                ActionUpdate?.Invoke();
                RunProcessOnMap?.Invoke();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }
        }

        #region Checks

        public Task<bool> CanDownload() => MyMapsService.CanDownloadAsync(this);

        public Task<bool> CanUpdate() => MyMapsService.CanUpdateAsync(this);

        public Task<bool> CanRemove() => MyMapsService.CanRemoveAsync(this);

        public Task<bool> OnCanCancel() => MyMapsService.CanCancelAsync(this);

        /// <summary>
        /// A map with a coverage can be shown; a product cannot.
        /// </summary>
        public async Task<bool> CanView()
        {
            return !IsProduct && await GetCoverageAsync() != null;
        }

        #endregion

        #region Coverage

        /// <summary>
        /// A map's own coverage; for a product, the coverages of all its maps together.
        /// </summary>
        public Task<Coverage> GetCoverageAsync()
        {
            try
            {
                if (_coverage == null)
                {
                    if (IsProduct)
                        _coverage = new Coverage(Maps.SelectMany(x => x.GetCoverageAsync().Result?.Polygons ?? new List<wgs84Polygon>()).ToList());
                    else if (_myMapsDb?.Coverage != null)
                        _coverage = Coverage.FromBytes(_myMapsDb.Coverage);
                }

                return Task.FromResult(_coverage);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task<wgs84Pt> GetCentre()
        {
            var coverage = await GetCoverageAsync();
            return coverage.Centre;
        }

        /// <summary>
        /// The map files the coverage needs, as the map index names them.
        /// </summary>
        public async Task<List<string>> FileNamesAsync(CancellationToken token = default)
        {
            var coverage = await GetCoverageAsync();
            if (coverage == null) return new List<string>();
            return await TileIO.FileNames(coverage, MapTypeId, token);
        }

        #endregion

        #region Status

        public async Task SetStatusInformationAsync()
        {
            try
            {
                // While an action waits or runs, the files on disk are not counted again.
                var status = DownloadStatus == DownloadStatus.NoAction ? await MyMapsService.ProductStatusAsync(this) : MapStatus;
                StatusInformation = StatusText(status);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private string StatusText(MapStatus status)
        {
            var progress = _filesToDo > 0 ? $" {_filesDone} of {_filesToDo}" : "";
            switch (DownloadStatus)
            {
                case DownloadStatus.Downloading:
                    return "Downloading" + progress;
                case DownloadStatus.Updating:
                    return "Updating" + progress;
                case DownloadStatus.Verifying:
                    return "Verifying" + progress;
                case DownloadStatus.Removing:
                    return "Removing" + progress;
                case DownloadStatus.PendingDownload:
                    return "Waiting to download";
                case DownloadStatus.PendingUpdate:
                    return "Waiting to update";
                case DownloadStatus.PendingVerify:
                    return "Waiting to verify";
                case DownloadStatus.PendingRemove:
                    return "Waiting to remove";
                case DownloadStatus.Cancelling:
                    return "Cancelling";
            }

            switch (status)
            {
                case MapStatus.Installed:
                    return "Installed";
                case MapStatus.Partial:
                    return "Partly installed";
                case MapStatus.Downloadable:
                    return PermissionToDownloadMap ? "Available to download" : "Streaming only";
                default:
                    return "";
            }
        }

        #endregion

        #region Processing

        /// <summary>
        /// Runs the action waiting on this map (on each of a product's maps), reporting each file
        /// done through TileDownloaded, then asks for the next map to be processed.
        /// </summary>
        public async Task Process()
        {
            try
            {
                if (IsProduct)
                {
                    foreach (var map in Maps)
                    {
                        map.TileDownloaded += OnMapFileDone;
                        try
                        {
                            await map.ProcessOne();
                        }
                        finally
                        {
                            map.TileDownloaded -= OnMapFileDone;
                        }
                    }
                    DownloadStatus = DownloadStatus.NoAction;
                }
                else
                {
                    await ProcessOne();
                    await MyMapsService.SetProductDownloadStatusAsync(this);
                }

                await MyMapsService.SaveMapStatusesAsync();
                await SetStatusInformationAsync();
                if (TileDownloaded != null) await TileDownloaded.Invoke(this);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            finally
            {
                ActionUpdate?.Invoke();
                RunProcessOnMap?.Invoke();
            }
        }

        private async Task OnMapFileDone(Map map)
        {
            if (TileDownloaded != null) await TileDownloaded.Invoke(this);
        }

        private async Task ProcessOne()
        {
            var pending = DownloadStatus;
            DownloadStatus running;
            switch (pending)
            {
                case DownloadStatus.PendingDownload:
                    running = DownloadStatus.Downloading;
                    break;
                case DownloadStatus.PendingUpdate:
                    running = DownloadStatus.Updating;
                    break;
                case DownloadStatus.PendingVerify:
                    running = DownloadStatus.Verifying;
                    break;
                case DownloadStatus.PendingRemove:
                    running = DownloadStatus.Removing;
                    break;
                default:
                    return;
            }

            _cancellation = new CancellationTokenSource();
            var token = _cancellation.Token;
            DownloadStatus = running;
            try
            {
                var tileIO = TileIO;
                List<string> files;
                if (running == DownloadStatus.Removing)
                {
                    files = await tileIO.FilesToRemove(await GetCoverageAsync(), MapId, MapTypeId, token);
                }
                else
                {
                    var index = await tileIO.LoadMapIndexAsync(MapTypeId, token);
                    files = new List<string>();
                    foreach (var file in await FileNamesAsync(token))
                    {
                        // Downloading fetches the files not on disk; updating and verifying also
                        // fetch those older than the index says.
                        var localVersion = await tileIO.MaxVersion(file);
                        if (localVersion < 0 || running != DownloadStatus.Downloading && localVersion < index[file].Item2)
                            files.Add(file);
                    }
                }

                _filesToDo = files.Count;
                _filesDone = 0;
                foreach (var file in files)
                {
                    token.ThrowIfCancellationRequested();

                    if (running == DownloadStatus.Removing)
                        tileIO.RemoveFiles(MapTypeId, file);
                    else
                        await tileIO.DownloadDb3Async(MapFolder + file, MapTypeId, null, MapFileExtension, token);

                    _filesDone++;
                    await SetStatusInformationAsync();
                    if (TileDownloaded != null) await TileDownloaded.Invoke(this);
                }

                // The tiles drawn so far may have been streamed or built before the files came.
                Startup.ServiceProvider.GetService<ITileCacheService>()?.EmptyCache(MapTypeId);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                DownloadStatus = DownloadStatus.NoAction;
                _filesToDo = 0;
                _filesDone = 0;
                _cancellation = null;
            }
        }

        /// <summary>
        /// Stops the running action after the file in hand.
        /// </summary>
        public void Cancel()
        {
            _cancellation?.Cancel();
        }

        /// <summary>
        /// How many of the map's files are on disk, and how many it has.
        /// </summary>
        public async Task<(int OnDisk, int All)> FilesOnDiskAsync()
        {
            var files = await FileNamesAsync();
            int onDisk = 0;
            foreach (var file in files)
            {
                if (await TileIO.MaxVersion(file) >= 0) onDisk++;
            }

            return (onDisk, files.Count);
        }

        #endregion
    }
}
