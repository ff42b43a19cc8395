/*
 * Drives a search screen that finds places, postcodes or roads in locally stored data files and
 * lets the user centre the map on a result or add it as a waypoint. InitAsync finds which data
 * files are missing and, once the user agrees, a BackgroundWorker downloads and unpacks each one
 * while Download, Progress and ProgressValue report its state. Each search runs on a fresh
 * BackgroundWorker that queries every catalog for the current filter in parallel and replaces
 * Rows, Columns and ColumnConfig together. The CurrentOption filter, the ColN/SubTitle labels and
 * SearchResultSelectedItem together decide what the detail panel's ColNValue properties show.
 */
#region Using directives

using Microsoft.Extensions.DependencyInjection;
using OMN2.Grids.GPs;
using OMN2.Utils;
using OMN3.Commands;
using OMN3.Controls;
using OMN3.Models;
using OMN3.Util;
using OMN3.Utils;
using OMN3Core.Find;
using OMN3Core.Interfaces;
using OMN3Core.Maps;
using OMN3Core.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

#endregion Using directives

namespace OMN3.ViewModels
{
    public class FindViewModel : BaseViewModel, ICloseable
    {
        #region Public Static Properties

        /// <summary>
        /// Static hook run after ExecuteGotoCommand has centred the map, so the view that owns the
        /// screen can react, for example by leaving it.
        /// </summary>
        public static GotoDelegate OnGoto;

        public static Action<GP> OnGotoPlace;

        #endregion Public Static Properties

        /// <summary>
        /// Minimum SearchText length for ExecuteSearchCommand to start a search;
        /// CanExecuteSearchCommand uses the same limit of 3 as a literal.
        /// </summary>
        private const int MIN_SEARCH_STRING = 3;

        #region Public Instance Properties

        public RelayCommand GotoCommand { get; internal set; }

        public RelayCommand SearchCommand { get; internal set; }

        #endregion Public Instance Properties

        #region Constructors

        public FindViewModel()
        {
            // Goto and AddWayPoint both act on SearchResultSelectedItem; Goto is enabled only
            // while a row is selected.
            GotoCommand = new RelayCommand(async () => await ExecuteGotoCommand(), CanExecuteGotoCommand);
            SearchCommand = new RelayCommand(ExecuteSearchCommand, CanExecuteSearchCommand);
            AddWayPointCommand = new RelayCommand(async () => await AddWayPoint());

            // Map definitions are loaded up front because CheckGazDownload and the search both
            // query MyMaps.Maps and the current map.
            MyMaps.Maps.Load();

            // Start with the labels the CurrentOption setter uses for Places, so the detail panel
            // has names before any filter is chosen.
            Col1Name = "Distance";
            Col2Name = "Position";
            Col3Name = "Feature";
            SubTitle = "Settlement";

            // Raised so bindings pick up the initial filter state, because these properties are
            // computed from CurrentOption and have no setters of their own.
            RaisePropertyChanged("IsPlacesSelected");
            RaisePropertyChanged("IsPostCodesSelected");
            RaisePropertyChanged("IsRoadsSelected");
        }
        #endregion Constructors

        #region Public Instance Methods

        /// <summary>
        /// Call after construction; it may show a download prompt, which the constructor cannot
        /// await.
        /// </summary>
        public async Task InitAsync()
        {
            await CheckGazDownload();
        }

        private async Task CheckGazDownload()
        {
            var GazNotInstalled = await MyMaps.Maps.GazMapsNotInstalledAsync();
            // warningShown is static, so the prompt appears at most once per process across all
            // instances, and it is set even when the user declines.
            if (GazNotInstalled.Count > 0 && !warningShown)
            {
                // Item3 of each tuple is summed and divided by 1024, then rounded for the prompt;
                // for example, sizes 1500 and 600 give 2100 / 1024 = 2.05, shown as 2 Mb.
                double i = GazNotInstalled.Sum(tuple => tuple.Item3);
                i = Math.Round((i / 1024d), 0);

                if (await MessageBoxShared.ShowQuestionAsync($"Find needs to download data for offline searching to be enabled. This data is approximately {i} Mb. Download now?", "Find"))
                {
                    Download = true;
                    tBackgroundWorker.WorkerReportsProgress = true;
                    tBackgroundWorker.WorkerSupportsCancellation = true;
                    tBackgroundWorker.DoWork +=
                        new DoWorkEventHandler(bw_DoWork);
                    tBackgroundWorker.ProgressChanged +=
                        new ProgressChangedEventHandler(bw_ProgressChanged);
                    tBackgroundWorker.RunWorkerCompleted +=
                        new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                    ProgressValue = 0;
                    // Total is read by bw_ProgressChanged to turn the file count into a
                    // percentage, so it must be set before the worker starts.
                    Total = GazNotInstalled.Count;
                    tBackgroundWorker.RunWorkerAsync(GazNotInstalled);
                }
                warningShown = true;
            }
        }
        /// <summary>
        /// CancelAsync only sets CancellationPending, which bw_DoWork checks at the top of each
        /// file, so the file already in progress is finished first.
        /// </summary>
        public void CancelDownload()
        {
            if (tBackgroundWorker.WorkerSupportsCancellation)
            {
                // Cancel the asynchronous operation.
                tBackgroundWorker.CancelAsync();
                Progress = "Cancelling – finishing current data block download.";
            }
        }
        /// <summary>
        /// ProgressPercentage carries the count of files started rather than a percentage; for
        /// example, 3 of 8 becomes (int)(0.375 * 100) = 37.
        /// </summary>
        private void bw_ProgressChanged(object sender,
                   ProgressChangedEventArgs e)
        {
            var gData = e.ProgressPercentage;
            ProgressValue = (int)((gData / (double)Total) * 100);
            Progress = $"Downloading {gData} of {Total}";
        }

        int Total = 0;
        /// <summary>
        /// Runs on the worker thread, handling each (path, unpacked length, size) tuple in turn;
        /// files that already exist unpacked at the expected length are skipped, and failed
        /// downloads are skipped without stopping the loop.
        /// </summary>
        private void bw_DoWork(object sender,
                       DoWorkEventArgs e)
        {

            var worker = sender as BackgroundWorker;

            var GazNotInstalled = (List<Tuple<string, int, int>>)e.Argument;

            var gData = 0;
            foreach (var gaz in GazNotInstalled)

            {
                // Check for cancellation.
                if (worker != null && worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                gData++;

                // Progress is reported before the skip checks, so skipped and failed files still
                // advance the count toward Total.
                worker.ReportProgress(gData);

                // Item1 is split at its second slash; for example, "/abc/def/x.gazx" gives "abc"
                // here and "def/x.gazx" on the next line, which are rejoined into the download
                // url.
                var tmpString = gaz.Item1.Substring(1, gaz.Item1.IndexOf("/", 1) - 1);
                var tmpString2 = gaz.Item1.Substring(gaz.Item1.IndexOf("/", 1) + 1);

                var Filename = Path.GetFileName(gaz.Item1);
                var fileFullPath = Path.Combine(StaticSettings.GazetteersFolder, Filename);
                // The downloaded file ends in "gazx" and is unpacked to the same path ending in
                // "gaz"; the length check compares that unpacked file against Item2.
                var UnzippedFileName = fileFullPath.Replace("gazx", "gaz");
                if (File.Exists(UnzippedFileName))
                {
                    var fileInfo = new FileInfo(UnzippedFileName);
                    if (fileInfo.Length == gaz.Item2)
                    {
                        continue;
                    }
                }
                // Removes an unpacked file of the wrong length before downloading again;
                // File.Delete does nothing when the file is absent.
                File.Delete(UnzippedFileName);
                try
                {
                    var url = Flurl.Url.Combine(tmpString, tmpString2);
                    // The async download is blocked on with Result because DoWork must not return
                    // until the file is on disk; a false result leaves the file skipped.
                    if (!Task.Run(async () => await Startup.ServiceProvider.GetService<IDownloadServiceNew>().GetBlobAsFileAsync(url, fileFullPath, StaticDataNew.Map.MapTypeId, true)).Result)
                        continue;
                }
                catch (Exception ex)
                {
                    var msg = ex.Message;
                    continue;
                }

                // This runs only when the download succeeded.
                UnZipGazetteer(fileFullPath);

                // Only the unpacked copy is kept; the downloaded "gazx" file is removed once
                // UnZipGazetteer has read it.
                File.Delete(fileFullPath);
            }
            return;
        }

        /// <summary>
        /// Inflates the zlib-packed download into a sibling file whose name replaces "gazx" with
        /// "gaz"; File.OpenWrite does not truncate, so bw_DoWork deletes any older unpacked file
        /// first.
        /// </summary>
        private static void UnZipGazetteer(string filename)
        {
            using (Stream fIn = File.OpenRead(filename))
            {
                var fileFullPath = filename.Replace("gazx", "gaz");
                using (Stream streamOut = File.OpenWrite(fileFullPath))
                {
                    ZipStream.UnZlib(fIn, streamOut);
                }
            }
        }

        private void bw_RunWorkerCompleted(object sender,
       RunWorkerCompletedEventArgs e)
        {
            // The Progress text is only overwritten when the run was cancelled; after a normal
            // finish the last "Downloading n of Total" stays visible.
            if (e.Cancelled) Progress = "Canceled!";

            this.Download = false;
        }

        #region Downloading
        /// <summary>
        /// A single download worker per view model; CheckGazDownload attaches its handlers each
        /// time the user accepts the prompt.
        /// </summary>
        BackgroundWorker tBackgroundWorker = new BackgroundWorker { WorkerReportsProgress = true };
        private static bool warningShown = false;

        private bool _download;
        private string _progress;
        private int _progressValue;

        public bool Download
        {
            get
            {
                return _download;
            }
            set
            {
                SetProperty(ref _download, value);
            }
        }

        public string Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                SetProperty(ref _progress, value);
            }
        }

        public int ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                SetProperty(ref _progressValue, value);
            }
        }
        #endregion
        #region Public Instance Properties
        public bool IsPlacesSelected
        {
            get
            {
                return CurrentOption == FindPlaceFilter.Places;
            }
        }

        public bool IsPostCodesSelected
        {
            get
            {
                return CurrentOption == FindPlaceFilter.Postcodes;
            }
        }

        public bool IsRoadsSelected
        {
            get
            {
                return CurrentOption == FindPlaceFilter.Roads;
            }
        }

        private bool showInfoPanel;

        public bool ShowInfoPanel
        {
            get
            {
                return showInfoPanel;
            }

            set
            {
                SetProperty(ref showInfoPanel, value);
            }
        }

        public bool IsMobile
        {
            get
            {
                return true;
            }
        }

        private FindPlaceFilter _currentOption;

        /// <summary>
        /// Changing the filter reruns the search with the new catalogs and then relabels the detail
        /// panel; Roads and Postcodes blank Col3Name, so Col3Value usually falls back to the empty
        /// string.
        /// </summary>
        public FindPlaceFilter CurrentOption
        {
            get { return _currentOption; }
            set
            {
                if (value != _currentOption)
                {
                    SetProperty(ref _currentOption, value);
                    ExecuteSearchCommand();
                }
                SetProperty(ref _currentOption, value);
                RaisePropertyChanged("IsRoadsSelected");
                RaisePropertyChanged("IsPostCodesSelected");
                RaisePropertyChanged("IsPlacesSelected");

                if (value == FindPlaceFilter.Places)
                {
                    Col1Name = "Distance";
                    Col2Name = "Position";
                    Col3Name = "Feature";
                    SubTitle = "Settlement";
                }

                if (value == FindPlaceFilter.Roads)
                {
                    Col1Name = "Distance";
                    Col2Name = "Position";
                    Col3Name = "";
                    SubTitle = "CountySettlement";
                }
                if (value == FindPlaceFilter.Postcodes)
                {
                    Col1Name = "Distance";
                    Col2Name = "Position";
                    Col3Name = "";
                    SubTitle = "";
                }
            }
        }

        /// <summary>
        /// Reads one field of the selected ExpandoObject row by key and returns the empty string
        /// when nothing is selected or the key is absent.
        /// </summary>
        string GetItemValue(string key)
        {
            if (SearchResultSelectedItem != null)
            {
                IDictionary<string, object> row = (IDictionary<string, object>)SearchResultSelectedItem;
                if (row.ContainsKey(key))
                {
                    return (string)row[key];
                }
            }
            return "";
        }

        private string _SearchText;
        private bool _Searching;
        private List<Object> _Rows;
        private List<Column> _columns;

        public String SearchText
        {
            get { return _SearchText; }
            set
            {
                // Re-evaluates the search command so the button becomes enabled once the text
                // reaches the minimum length.
                SetProperty(ref _SearchText, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public Boolean Searching
        {
            get { return _Searching; }
            set { SetProperty(ref _Searching, value); }
        }

        public List<Object> Rows
        {
            get { return _Rows; }
            set { SetProperty(ref _Rows, value); }
        }

        public List<Column> Columns
        {
            get { return _columns; }
            set { SetProperty(ref _columns, value); }
        }

        protected virtual Boolean CanExecuteGotoCommand()
        {
            return SearchResultSelectedItem != null;
        }

        /// <summary>
        /// Exeucte Goto command
        /// </summary>
        public async Task ExecuteGotoCommand()
        {
            // Only ExpandoObject rows are dictionaries; the RowPlace note rows fail this cast and
            // make the command do nothing.
            var f = SearchResultSelectedItem as IDictionary<string, object>;
            if (f == null)
                return;

            string pos = (string)f["Position"];
            if (string.IsNullOrEmpty(pos))
                return;

            var Lat = f["Lat"];
            var Lon = f["Lon"];
            OMN3Core.Interfaces.IMMC MMC = StaticDataNew.Map;
            // Lat and Lon are the WGS84 values stored in the row, not the datum-converted Position
            // text, so they can be unboxed straight to double.
            var newMapCenter = new GPGrid_WGS84((double)Lat, (double)Lon);
            StaticDataNew.FindPlaceResult = newMapCenter;
            await MMC.SetCentre(newMapCenter, true);
            OnGoto?.Invoke();
        }

        public ICommand AddWayPointCommand { get; set; }
        private async Task AddWayPoint()
        {
            var f = SearchResultSelectedItem as IDictionary<string, object>;
            if (f == null)
                return;

            string pos = (string)f["Position"];
            if (string.IsNullOrEmpty(pos))
                return;

            var Lat = f["Lat"];
            var Lon = f["Lon"];

            var newWayPoint = new GPGrid_WGS84((double)Lat, (double)Lon);

            await StaticDataNew.Map.AddWaypointAsync(newWayPoint);
        }
        #endregion Public Instance Methods


        #region Protected Instance Methods

        protected virtual Boolean CanExecuteSearchCommand()
        {
            // A null SearchText gives a null length, and null >= 3 is false, so the command stays
            // disabled.
            return SearchText?.Length >= 3;
        }

        private object _searchResultSelectedItem;
        private ColumnConfig _ColumnConfig;
        private System.ComponentModel.BackgroundWorker _backgroundWorker;

        public object SearchResultSelectedItem
        {
            get
            {
                return _searchResultSelectedItem;
            }
            set
            {
                // The ColNValue properties and GotoCommand depend on the selection, so they are
                // refreshed only when the stored value actually changes.
                if (SetProperty(ref _searchResultSelectedItem, value))
                {
                    RaisePropertyChanged("Col1Value");
                    RaisePropertyChanged("Col2Value");
                    RaisePropertyChanged("Col3Value");
                    GotoCommand.RaiseCanExecuteChanged();
                };
            }
        }

        public ColumnConfig ColumnConfig
        {
            get { return _ColumnConfig; }
            set { SetProperty(ref _ColumnConfig, value); }
        }

        /// <summary>
        /// Each call starts a new worker and replaces _backgroundWorker; backgroundWorker_DoWork
        /// compares its sender with this field to drop results from older searches.
        /// </summary>
        public void ExecuteSearchCommand()
        {
            if (SearchText == null || SearchText.Length < MIN_SEARCH_STRING)
            {
                return;
            }

            ShowInfoPanel = false;
            // Each search creates a new worker. An earlier search still running is not cancelled,
            // but it uses its own list and its results are discarded.
            _backgroundWorker = new System.ComponentModel.BackgroundWorker();
            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.DoWork += backgroundWorker_DoWork;
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.RunWorkerAsync();
        }

        async void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            {
                Searching = true;

                var places = new List<Place>();

                var catalogs = await Gazetteer.GetGazetteerCatalogs(_currentOption, StaticDataNew.Map.MapTypeId);

                // Catalogs are searched concurrently and List is not thread-safe, so every
                // AddRange is done under a lock on the shared list.
                Parallel.ForEach(catalogs, (catalog) =>
                {
                    var r = Gazetteer.FindPlace(SearchText, catalog);
                    lock (places)
                    {
                        places.AddRange(r);
                    }
                });

                // A newer search has replaced _backgroundWorker, so these results are discarded
                // rather than overwriting the newer ones.
                if (sender != _backgroundWorker)
                {
                    return;
                }

                // Collects every custom column name across all results, each once in first-seen
                // order, to build extra grid columns.
                var propertyNames = places.SelectMany(p => p.CustomColumns.Select(c => c.Name)).Distinct().ToList();

                // Each distinct place becomes an ExpandoObject whose keys match the Column
                // DataField values built below, so the grid can bind by name.
                Rows = places.Distinct().Select(f =>
                {
                    dynamic o = new ExpandoObject();
                    IDictionary<string, object> row = (IDictionary<string, object>)o;

                    // Position is shown in the user's chosen datum while Lat and Lon stay in WGS84
                    // for Goto and waypoints.
                    var gpWGS84 = new GP(new GPGrid_WGS84(f.Lat, f.Lon));
                    gpWGS84.ConvertTo(StaticSettings.Datum);

                    row["Name"] = f.Name;
                    row["Position"] = gpWGS84.coordinatePoint.ToString();
                    
                    row["Lat"] = f.Lat;
                    row["Lon"] = f.Lon;
                    row["IsMobile"] = IsMobile;

                    if (StaticDataNew.Map.GetCentreAsync() != null)
                    {
                        var c = StaticDataNew.Map.GetCentreAsync().Result;
                        // GP takes longitude before latitude here, so the map centre is passed as
                        // (datum, longitude, latitude).
                        var gpL = new GP(GPDatum.WGS84, c.longitudeValue, c.latitudeValue);
                        row["Distance"] = f.GetDistance(gpL);
                    }

                    foreach (var col in f.CustomColumns)
                    {
                        row[GetCleanPropertyName(col.Name)] = col.Value;
                    }
                    return o;
                }).Take(200).ToList();
                // A full first 200 adds a note row, making 201 rows; exactly 200 real matches also
                // trigger the note.
                if (Rows.Count == 200)
                {
                    RowPlace rp = new RowPlace { Name = "Only first 200 results were returned" };
                    Rows.Add(rp);
                }
                Columns = new List<Column>();
                // With no matches a single note row is shown under one Error column bound to Name,
                // so the grid still has something to display.
                if (Rows.Count == 0)
                {
                    RowPlace rp = new RowPlace { Name = "No results found" };
                    Rows.Add(rp);
                    Columns.Add(new Column { Header = "Error", DataField = "Name" });
                }
                else
                {
                    Columns.Add(new Column { Header = "Name", DataField = "Name" });
                    Columns.Add(new Column { Header = "Position", DataField = "Position" });
                    // Fixed columns come first, followed by one column per custom name in
                    // propertyNames order.
                    Column col1 = new Column { Header = "Distance", DataField = "Distance"};
                    Columns.Add(col1);
                    foreach (var cName in propertyNames)
                    {
                        // DataField uses the cleaned name so it matches the row key written in the
                        // row builder above, while Header keeps the original text.
                        Column col3 = new Column { Header = cName, DataField = GetCleanPropertyName(cName) };
                        Columns.Add(col3);
                    }
                }

                // ColumnConfig wraps the same Columns list, so both properties describe one
                // layout.
                ColumnConfig = new ColumnConfig()
                {
                    Columns = Columns
                };

                Searching = false;
            }
        }

        /// <summary>
        /// Removes slashes and spaces to form row keys; for example, "Local Type/Code" becomes
        /// "LocalTypeCode".
        /// </summary>
        private string GetCleanPropertyName(string propertyName)
        {
            return propertyName.Replace("/", "").Replace(" ", "");
        }

        #endregion Protected Instance Methods

        #region Public Events
        public event EventHandler<EventArgs> RequestClose;
        #endregion Public Events

        /// <summary>
        /// Reruns the search with the current text and filter.
        /// </summary>
        public void Refresh()
        {
            ExecuteSearchCommand();
        }

        string col1Name;
        public string Col1Name
        {
            get
            {
                return col1Name;
            }
            set
            {
                SetProperty(ref col1Name, value);
                // ColNValue is computed from ColNName, so it must be re-raised whenever the name
                // changes.
                RaisePropertyChanged("Col1Value");
            }
        }
        /// <summary>
        /// Reads the selected row's value under the key currently held in Col1Name, such as
        /// "Distance".
        /// </summary>
        public string Col1Value { get { return GetItemValue(Col1Name); } }

        string col2Name;
        public string Col2Name
        {
            get
            {
                return col2Name;
            }
            set
            {
                SetProperty(ref col2Name, value);
                RaisePropertyChanged("Col2Value");
            }
        }
        public string Col2Value { get { return GetItemValue(Col2Name); } }

        string col3Name;
        public string Col3Name
        {
            get
            {
                return col3Name;
            }
            set
            {
                SetProperty(ref col3Name, value);
                RaisePropertyChanged("Col3Value");
            }
        }
        /// <summary>
        /// Reads the selected row's value under Col3Name; the Roads and Postcodes filters blank
        /// that name, which leaves this value empty.
        /// </summary>
        public string Col3Value {
            get { return GetItemValue(Col3Name); }
        }


        string subTitle;
        public string SubTitle
        {
            get
            {
                return subTitle;
            }
            set
            {
                SetProperty(ref subTitle, value);
            }
        }
    }
    #endregion Public Instance Fields
}
