/*
 * Lets a user choose printer, orientation, map type, zoom or fixed scale, page layout and overlap.
 * It turns those choices into pixel rectangles on the map, one per page, and sends prepared
 * bitmaps to the printer. CreateAsync builds the view model: it fills the picker lists, reads the
 * default printer's printable area into StaticDataNew and subscribes to GPX selection changes. The
 * setters for printer, orientation, map type, zoom, scale, layout and overlap clear the stored
 * rectangles and set StaticDataNew.ForceRepaint. UpdatePageCalculationsAsync rebuilds the
 * rectangles, one call at a time under a static semaphore. Print2 passes the view model to
 * MyPrinter, which prints iBitmaps one bitmap per page.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;

using Android.Graphics.Pdf;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Webkit;

using omn3Functions.Shared.Suppot.Utils;

using OMN2.Grids.GPs;
using OMN2.Map;

using OMN3.Map;
using OMN3.Utils;

using OMN3Core.Helpers;
using OMN3Core.Interfaces;
using OMN3Core.OGrids;

using SkiaSharp;

using Syncfusion.SfPopupLayout.XForms;

using Xamarin.Forms;

using Application = Android.App.Application;
using Color = System.Drawing.Color;
using FileInfo = System.IO.FileInfo;
using Microsoft.Extensions.DependencyInjection;
using System.Threading;
using static OMN3.App;
using System.Text.RegularExpressions;
using TelreTra.OGrids;

namespace OMN3.ViewModels.MyMaps
{
    /// <summary>
    /// Built only through CreateAsync, since the constructor is private and the setup it needs is
    /// asynchronous.
    /// </summary>
    public class PrintingViewModel : BaseViewModel
    {
        /// <summary>
        /// One permit shared by all instances. UpdatePageCalculationsAsync waits on it at the start
        /// and releases it in its finally block, so overlapping calls, even from different
        /// instances, run one after another instead of interleaving their writes to Rectangles.
        /// </summary>
        static readonly SemaphoreSlim UpdateRect = new SemaphoreSlim(1, 1);

        #region Page Setup

        /// <summary>
        /// Printable area of the selected printer in hundredths of an inch, with fractions dropped.
        /// It is static, so every instance sees whichever printer SetPaperSize read last.
        /// </summary>
        private static System.Drawing.Rectangle	iPrinterRect;

        #endregion

        #region Lifetime methods

        /// <summary>
        /// Set only as the last step of InitializeAsync. Until then, or if setup threw,
        /// UpdatePageCalculationsAsync returns without building rectangles.
        /// </summary>
        bool _initialised;

        IMapTypeService mapTypeService;

        public delegate void UpdateUI();

        /// <summary>
        /// Optional callback run by UpdateProgressLabel after LabelText changes; null is allowed.
        /// </summary>
        public UpdateUI delUpdateUI;

        /// <summary>
        /// One bitmap per printed page, read by MyPrinter.Print in index order. This class never
        /// assigns it, so it must be set before Print2 or nothing prints.
        /// </summary>
        public SKBitmap[] iBitmaps { get; set; }

		/// <summary>
		/// Appends each installed printer name to Printers, which InitializeAsync must create
		/// first. It then selects the system default printer through the SelectedPrinter setter,
		/// which also reruns SetPaperSize and clears Rectangles.
		/// </summary>
		private void PlatformInit()
		{
			foreach (string printer in PrinterSettings.InstalledPrinters)
				Printers.Add(printer);
			SelectedPrinter = new PrinterSettings().PrinterName;
        }

		/// <summary>
		/// Reads the selected printer's default page settings, switched to landscape when
		/// isPortrait is false. It stores the printable area in iPrinterRect and, in metres, in
		/// StaticDataNew.
		/// </summary>
		private void SetPaperSize(bool isPortrait)
		{
			var pageSettings = new PrinterSettings { PrinterName = SelectedPrinter }.DefaultPageSettings;
			pageSettings.Landscape = !isPortrait;
			// Truncate drops fractions, so an area 812.5 wide becomes 812, and 812 × 0.000254
			// gives about 0.206 m.
			iPrinterRect = System.Drawing.Rectangle.Truncate(pageSettings.PrintableArea);
			// Hundredths of an inch to metres.
			StaticDataNew.PrintablePaperSizeW = iPrinterRect.Width * 0.000254;
			StaticDataNew.PrintablePaperSizeH = iPrinterRect.Height * 0.000254;
        }

        /// <summary>
        /// Default Ctor.
        /// </summary>
        private PrintingViewModel()
		{
        }

		/// <summary>
		/// Part 2 of the Ctor.
		/// Runs the async code
		/// </summary>
		/// <returns></returns>
		private async Task<PrintingViewModel> InitializeAsync()
		{
            try
			{
                // Resolved before UpdateMapTypeToPrintAsync, which needs it to turn the current
                // map type id into a display name.
                mapTypeService = Startup.ServiceProvider.GetService<IMapTypeService>();

                Printers = new List<string>();

                Orientations = new List<string>
				{
					"Portrait",
					"Landscape"
				};

                // Leaves MapTypesToPrint and SelectedMapTypeToPrint null when there is no map, no
                // centre or no positive map type id. UpdatePageCalculationsAsync then does nothing
                // until a map type is chosen.
                await UpdateMapTypeToPrintAsync();
                
                var zoomList = new List<double>
                {
                    3.00, 2.75, 2.50, 2.25, 2.00, 1.75, 1.50, 1.25, 1.00, 0.9, 0.85, 0.8, 0.75, 0.7, 0.6, 0.5, 0.4, 0.3, 0.25
                };
                Zooms = new List<string>();
                // P0 formats fractions as whole percentages, so 0.85 becomes "85%" and 2.75
                // becomes "275%". The zoom setter strips the sign and divides by 100 to get the
                // fraction back.
                foreach (var zoom in zoomList) Zooms.Add($"{zoom:P0}");
                
                var scaleList = new List<double>
                {
                    10000.0, 10560.0, 20000.0, 25000.0, 25344.0, 30000.0, 40000.0, 50000.0, 60000.0, 63360.0, 75000.0, 100000.0, 126720.0, 190080.0, 200000.0, 250000.0, 253440.0, 500000.0, 633600.0, 1000000.0
                };
                Scales = new List<string>();
                // N0 adds group separators, so 10560 shows as "10,560" in an English culture;
                // double.Parse in the scale setter accepts those separators.
                foreach (var scale in scaleList) Scales.Add($"{scale:N0}");
                PrintToScale = false;

                // These strings are compared literally in UpdatePageCalculationsAsync, and for the
                // tiled entries the digits in the name give the page count. Renaming an entry
                // therefore changes which branch runs.
                PageLayouts = new List<string>
                {
                    "Single page",
                    "Best fit",
                    "2 Pages: Side by Side",
                    "2 Pages: Above and Below",
                    "Tiled 4 pages",
                    "Tiled 9 pages",
                    "Tiled 16 pages",
                    "Tiled 25 pages"
                };

                var overlapList = new List<double>
                {
                    0.0, 0.05, 0.1, 0.15, 0.2, 0.25
                };
                Overlaps = new List<string>();
                foreach (var overlap in overlapList) Overlaps.Add($"{overlap:P0}");

                // Overlap stays off until a multi-page layout is computed.
                OverlapEnabled = false;

                PlatformInit();
                // Uses the initial portrait setting; the SelectedPrinter assignment inside
                // PlatformInit has already run this once.
                SetPaperSize(_portrait);

                // A GPX selection change only clears Rectangles through Refresh; it does not
                // recompute them.
                GPXManager.GPXSelectionEventUpdate += GpxManagerOnGpxSelectionEventUpdate;

                _initialised = true;
			}
			catch (Exception ex)
			{
				// Rethrows whatever LogException returns, so callers of CreateAsync see the
				// failure.
				throw ex.LogException("");
			}

            return this;
		}

		/// <summary>
		/// This is the one to use!!!
		/// </summary>
		/// <returns></returns>
		public static Task<PrintingViewModel> CreateAsync()
		{
			// The constructor does nothing; the returned task completes with this same instance
			// once InitializeAsync finishes.
			var ret = new PrintingViewModel();
			return ret.InitializeAsync();
		}

		#endregion

		#region Picker Stuff

		public List<string>		Printers { get; private set; } 
		public List<string>		Orientations { get; private set; }
		public List<string>		Zooms { get; private set; }
		public List<string>		Scales { get; private set; }
		public List<string>		PageLayouts { get; private set; }
        public List<string>		Overlaps { get; private set; }

        #endregion

        #region Local variables

        private bool			_portrait = true;

        private List<string>    _mapTypesToPrint;
        /// <summary>
        /// Replacing the list requests a repaint but leaves Rectangles as they are.
        /// </summary>
        public List<string>   MapTypesToPrint
        {
            get => _mapTypesToPrint;
            set
            {
                try
                {
                    SetProperty(ref _mapTypesToPrint, value);
                    StaticDataNew.ForceRepaint = true;
                }
                catch (Exception ex)
                {
                    throw ex.LogException("");
                }
            }
        }

        #region Display Label

        string _labelText;
		public string LabelText
		{
			get => _labelText;
			set => SetProperty(ref _labelText, value);
		}

        #endregion

        #region Overlap

        private bool _overlapEnabled;
        public bool OverlapEnabled
        {
            get => _overlapEnabled;
            set => SetProperty(ref _overlapEnabled, value);
        }

        #endregion

        private bool            _printToScale;
        public bool             PrintToScale
        {
            get => _printToScale;
            set => SetProperty(ref _printToScale, value);
        }

        private bool            _printGridLines;
        public bool             PrintGridLines
        {
            get => _printGridLines;
            set => SetProperty(ref _printGridLines, value);
        }
        
        private bool            _printGridNumbers;
        public bool             PrintGridNumbers
        {
            get => _printGridNumbers;
            set => SetProperty(ref _printGridNumbers, value);
        }
        
        private string          _selectedPrinter;
        public string           SelectedPrinter
        {
            get => _selectedPrinter;
            set
            {
                try
                {
                    // A new printer can have a different printable area, so the paper size is read
                    // again and the old rectangles are discarded.
                    SetProperty(ref _selectedPrinter, value);
                    SetPaperSize(_portrait);
                    Rectangles = null;
                    StaticDataNew.ForceRepaint = true;
                }
                catch (Exception ex)
                {
                    throw ex.LogException("");
                }
            }
        }

        public string SelectedOrientation
        {
            // Orientation is kept as the _portrait flag; any value other than exactly "Portrait",
            // including null, selects landscape.
            get => _portrait == true ? "Portrait" : "Landscape";
            set
            {
                try
                {
                    SetProperty(ref _portrait, value == "Portrait");
                    SetPaperSize(_portrait);
                    Rectangles = null;
                    StaticDataNew.ForceRepaint = true;
                }
                catch (Exception ex)
                {
                    throw ex.LogException("");
                }
            }
        }
        
        /// <summary>
        /// Id of the map type to print. It is set from the current map at start-up and derived
        /// again from _selectedMapTypeToPrint on each page calculation, and DesiredWidthHeightAsync
        /// reads it for scale and resolution.
        /// </summary>
        private int			_selectedMapTypeId;
        
        private string      _selectedMapTypeToPrint;
        public string SelectedMapTypeToPrint
        {
            get => _selectedMapTypeToPrint;
            set
            {
                try
                {
                    SetProperty(ref _selectedMapTypeToPrint, value);
                    Rectangles = null;
                    StaticDataNew.ForceRepaint = true;
                }
                catch (Exception ex)
                {
                    throw ex.LogException("");
                }
            }
        }

		private double			_selectedZoom = 1.0;
		public string SelectedZoom
		{
			get => $"{_selectedZoom:P0}";
			set
			{
				try
				{
					// Example: "75%" or "75 %" trims to "75" and gives 0.75. A value that does not
					// parse throws, and the exception is logged and rethrown.
					_selectedZoom = double.Parse(value.TrimEnd('%', ' ')) / 100.0;
					Rectangles = null;
					StaticDataNew.ForceRepaint = true;
				}
				catch (Exception ex)
				{
					throw ex.LogException("");
				}
			}
		}

		private double 			_selectedScale = 50000.0;
		public string SelectedScale
		{
			get => $"{_selectedScale:N0}";
			set
			{
				try
				{
					// Only trailing spaces are removed; "25,000" parses to 25000 because group
					// separators are accepted.
					_selectedScale = double.Parse(value.TrimEnd(' '));
					Rectangles = null;
                    StaticDataNew.ForceRepaint = true;
				}
				catch (Exception ex)
				{
					throw ex.LogException("");
				}
			}
		}

		private string			_selectedPageLayout = "Single page";
		public string SelectedPageLayout
		{
			get => _selectedPageLayout;
			set
			{
				try
				{
					_selectedPageLayout = value;
					Rectangles = null;
					StaticDataNew.ForceRepaint = true;
				}
				catch (Exception ex)
				{
					throw ex.LogException("");
				}
			}
		}

        private double _selectedOverlap;
        public string SelectedOverlap
        {
            get => $"{_selectedOverlap:P0}";
            set
            {
                try
                {
                    // Example: "15%" gives 0.15, and UpdatePageCalculationsAsync then spaces page
                    // anchors 1 − 0.15 = 0.85 of a page apart.
                    _selectedOverlap = double.Parse(value.TrimEnd('%', ' ')) / 100.0;
                    Rectangles = null;
                    StaticDataNew.ForceRepaint = true;
                }
                catch (Exception ex)
                {
                    throw ex.LogException("");
                }
            }
        }

        #endregion

        #region Rectangles

        List<OPointRect> _rectangles;
        public List<OPointRect> Rectangles
        {
            // Callers get a new list of cloned rectangles, so changing what they receive does not
            // alter the stored ones; null means the rectangles need recomputing. The setter stores
            // the given list itself.
            get => _rectangles?.Select(x => x.Clone()).ToList();
            set => _rectangles = value;
        }
		/// <summary>
		/// Counts the stored rectangles directly, without cloning, and returns 0 when they have
		/// been cleared.
		/// </summary>
		public int Pages()
		{
			try
			{
				return _rectangles?.Count ?? 0;
			}
			catch (Exception ex)
			{
				throw ex.LogException("");
			}
		}

		#endregion

		#region Events

		private void GpxManagerOnGpxSelectionEventUpdate()
		{
			try
			{
				Refresh();
			}
			catch (Exception ex)
			{
				throw ex.LogException("");
			}
		}

		#endregion
		
		/// <summary>
		/// Marks the current rectangle as invalid.
		/// </summary>
		public void Refresh()
		{
			try
			{
				Rectangles = null;
			}
			catch (Exception ex)
			{
				throw ex.LogException("");
			}
		}

		/// <summary>
		/// Fills the map type picker from the live map; each guard returns quietly and leaves the
		/// previous values.
		/// </summary>
		private async Task UpdateMapTypeToPrintAsync()
		{
            try
			{
                if (StaticDataNew.Map == null) return;
                var gp = await StaticDataNew.Map.GetCentreAsync();
                if (gp == null) return;
                if (StaticDataNew.Map.MapTypeId <= 0) return;
                // set up the map types drop-down list.
                MapTypesToPrint = await App.SharedApp.MainVM.GetMapsAtCurrentLocation();
                // The current map's type becomes the initial selection, and its full name is what
                // the picker shows.
                _selectedMapTypeId = StaticDataNew.Map.MapTypeId;
                SelectedMapTypeToPrint = await mapTypeService.FullNameAsync(_selectedMapTypeId);
            }
			catch (Exception ex)
			{
				throw ex.LogException("");
			}
		}

		/// <summary>
		/// Updates the printing rectangle
		/// </summary>
		public async Task UpdatePageCalculationsAsync()
		{
			try
			{
                // Awaited inside the try, so every return below, and any exception, passes through
                // the finally block that releases the permit and requests a repaint.
                await UpdateRect.WaitAsync();

				if (!_initialised) return;

				var rects = new List<OPointRect>();

				// Do nothing if nothing has yet been selected for printing.
				if (_selectedMapTypeToPrint == null) return;

				// Find the map type matching the selection.
				_selectedMapTypeId = await Startup.ServiceProvider.GetService<IMapTypeService>().GetMapTypeIdAsync(_selectedMapTypeToPrint);

                // Get the location from the current map instance.
                var location = await StaticDataNew.Map.GetLocation();

				// The location is converted to pixels at the map type's highest level of detail,
				// so every rectangle below is measured in pixels at that level.
				var maxLevelOfDetail = await Startup.ServiceProvider.GetService<IMapTypeService>().MaxZoomAsync(_selectedMapTypeId);
                var oPoint = await Microsoft.MapPoint.TileSystem.LatLongToPixelXY(location.WGS84Pt.lat, location.WGS84Pt.lon, maxLevelOfDetail, _selectedMapTypeId);

                // One page gives a single rectangle at the map location, and OverlapEnabled is
                // cleared because nothing can overlap.
                if (_selectedPageLayout == "Single page")
				{
                    await CreatePrintablePixelRectAsync(oPoint);

					OverlapEnabled = false;
					return;
				}

                // Page size in map pixels for the chosen scale or zoom; see
                // DesiredWidthHeightAsync.
                var res = await DesiredWidthHeightAsync();
				var desiredWidth = res[0];
				var desiredHeight = res[1];

				OverlapEnabled = true;

				// Best fit covers the last route or track. The points go to LeastPages with a step
				// of 1 − overlap of a page, and overlap is switched off again when at most one
				// page results. With no route it falls back to a single page at the map location.
				if (_selectedPageLayout == "Best fit")
				{
					// get the latest route
					var points = await GPXManager.GetPixelPointsLastRouteOrTrack(_selectedMapTypeId, maxLevelOfDetail);

					if (points != null)
                    {
                        rects = LeastPages.GetLeastPages(points, 1.0 - _selectedOverlap, new Size(desiredWidth, desiredHeight));
                        if (rects == null || rects.Count <= 1) OverlapEnabled = false;
                    }
					else
					{
						await CreatePrintablePixelRectAsync(oPoint);
						OverlapEnabled = false;
						return;
					}

					Rectangles = rects;
					return;
				}

				// Example: a width of 1000 px and an overlap of 0.1 put the two anchors 450 px
				// left and right of the location, 900 px apart, so pages of equal width share 100
				// px. The above-and-below branch does the same on the Y axis.
				if (_selectedPageLayout == "2 Pages: Side by Side")
				{
					// Create 2 printable rects equally spaced about the map centre.
                    var tmpPoint = new OPoint((float)(oPoint.X - desiredWidth * (1.0 - _selectedOverlap) / 2.0), oPoint.Y, oPoint.MapTypeId, oPoint.LevelOfDetail);
					rects.Add(new OPointRect(tmpPoint, desiredWidth, desiredHeight, -1));

                    tmpPoint = new OPoint((float)(oPoint.X + desiredWidth * (1.0 - _selectedOverlap) / 2.0), oPoint.Y, oPoint.MapTypeId, oPoint.LevelOfDetail);
					rects.Add(new OPointRect(tmpPoint, desiredWidth, desiredHeight, -1));
					Rectangles = rects;

					return;
				}

				if (_selectedPageLayout == "2 Pages: Above and Below")
				{
					// Create 2 printable rects equally spaced about the map centre.
                
					var tmpPoint = new OPoint(oPoint.X, (float)(oPoint.Y - desiredHeight * (1.0 - _selectedOverlap) / 2.0), oPoint.MapTypeId, oPoint.LevelOfDetail);
					rects.Add(new OPointRect(tmpPoint, desiredWidth, desiredHeight, -1));

					tmpPoint = new OPoint(oPoint.X, (float)(oPoint.Y + desiredHeight * (1.0 - _selectedOverlap) / 2.0), oPoint.MapTypeId, oPoint.LevelOfDetail);
					rects.Add(new OPointRect(tmpPoint, desiredWidth, desiredHeight, -1));
					Rectangles = rects;

					return;
				}

                // Create a rectangle for each page of the matrix about the selected area
                // Regex pattern to match the page count in the layout name
                var pattern = @"\d+";

                // Get the matched text
                var number = Regex.Match(_selectedPageLayout, pattern).Value;
                // The first run of digits in the layout name is the page count, and its square
                // root is the number of pages per side: "Tiled 9 pages" gives 3. A name with no
                // digits gives an empty match, which Convert.ToInt32 rejects with an exception.
                var gridSize = Math.Sqrt(Convert.ToInt32(number));

				// With gridSize 3 the loop runs x = −1.5, −0.5, 0.5. Adding half a page gives
				// offsets of −1, 0 and +1 page widths at zero overlap, so the grid is centred on
				// the location. The X loop is outer, so rectangles are added column by column.
				for (var x = gridSize * -0.5; x < gridSize * 0.5; x++)
				{
					for (var y = gridSize * -0.5; y < gridSize * 0.5; y++)
					{
						OPoint tmpPoint;

                        tmpPoint = new OPoint((float)(oPoint.X + x * (desiredWidth * (1.0 - _selectedOverlap)) + desiredWidth / 2.0),
                                              (float)(oPoint.Y + y * (desiredHeight * (1.0 - _selectedOverlap)) + desiredHeight / 2.0),
											  oPoint.MapTypeId, oPoint.LevelOfDetail);
						rects.Add(new OPointRect(tmpPoint, desiredWidth, desiredHeight, -1));
					}
				}
				Rectangles = rects;
			}
			catch (Exception ex)
			{
				throw ex.LogException("");
			}
			finally
			{
                // Runs on every exit path, so the early returns also free the permit and trigger a
                // repaint.
                UpdateRect.Release();
                StaticDataNew.ForceRepaint = true;
            }
		}

        /// <summary>
        /// Returns the page size in map pixels as [width, height]. Example: a scale value of 25000
        /// at zoom 0.5 gives 50000; 0.2 m of paper × 100 × 50000 is 1,000,000 cm of ground. At 5
        /// metres per pixel, which is 500 cm per pixel, that is 2000 pixels. With PrintToScale set,
        /// _selectedScale replaces scale ÷ zoom.
        /// </summary>
        private async Task<int[]> DesiredWidthHeightAsync()
		{
			try
			{
                var scale = await Startup.ServiceProvider.GetService<IMapTypeService>().ScaleAsync(_selectedMapTypeId);
                
                var desiredScale = PrintToScale ? _selectedScale : scale / _selectedZoom;

				var realW = OMN3.Utils.StaticDataNew.PrintablePaperSizeW * 100.0 * desiredScale;
				var realH = OMN3.Utils.StaticDataNew.PrintablePaperSizeH * 100.0 * desiredScale;

                var meters = await Startup.ServiceProvider.GetService<IMapTypeService>().MetresPerPixel(_selectedMapTypeId);
                
                var res = meters * 100.0f;

				// The casts truncate, so a partial pixel is dropped.
				var desiredWidth = (int)(realW / res);
				var desiredHeight = (int)(realH / res);

                return new[] { desiredWidth, desiredHeight };
			}
			catch (Exception ex)
			{
				throw ex.LogException("");
			}
		}

        /// <summary>
        /// Stores a single rectangle of one page's pixel size at the given point, replacing any
        /// previous rectangles.
        /// </summary>
        private async Task CreatePrintablePixelRectAsync(OPoint point)
		{
			try
			{
                var res = await DesiredWidthHeightAsync();
                var desiredWidth = res[0];
				var desiredHeight = res[1];
				
				Rectangles = new List<OPointRect> { new OPointRect(point, desiredWidth, desiredHeight, -1) };
			}
			catch (Exception ex)
			{
				throw ex.LogException("");
			}
		}

		/// <summary>
		/// Sets the label and then runs the optional UI callback.
		/// </summary>
		public void UpdateProgressLabel(string aString)
		{
			try
			{
				LabelText = aString;
                delUpdateUI?.Invoke();
			}
			catch (Exception ex)
			{
				throw ex.LogException("");
			}
		}

		/// <summary>
		/// Launches the platform specific printing control
		/// </summary>
		public void Print2()
		{
			try
			{
				using MyPrinter aPrinter = new MyPrinter();

				// MyPrinter, together with its PrintDocument, is disposed when the try block ends
				// after Print returns.
				aPrinter.Print(this);
			}
			catch (Exception ex)
			{
				throw ex.LogException("");
			}
		}

		/// <summary>
		/// Same clearing as Refresh, plus a repaint request.
		/// </summary>
		public void Reset()
		{
			try
			{
				Rectangles = null;
				StaticDataNew.ForceRepaint = true;
			}
			catch (Exception ex)
			{
				throw ex.LogException("");
			}
		}
    }

    /// <summary>
    /// Wraps one PrintDocument for printing a view model's bitmaps; dispose it after printing.
    /// </summary>
    public class MyPrinter : IDisposable
    {
        readonly PrintDocument document = new PrintDocument { DocumentName = "OMN Map" };

        public void Dispose()
        {
            document.Dispose();
        }

        /// <summary>
        /// Prints one page per bitmap, each filling the printable area; the bitmaps are used up
        /// before this returns.
        /// </summary>
        public void Print(PrintingViewModel printVM)
        {
            // Nothing is printed when iBitmaps is null or empty: the null-conditional gives null,
            // and null > 0 is false.
            if (!(printVM.iBitmaps?.Length > 0))
                return;
            // Page index captured by the handler below and advanced once per printed page.
            var page = 0;
            document.PrinterSettings.PrinterName = printVM.SelectedPrinter;
            // Landscape unless the view model reports "Portrait", matching how SetPaperSize
            // computed the printable area.
            document.DefaultPageSettings.Landscape = printVM.SelectedOrientation != "Portrait";
            document.PrintPage += (sender, e) =>
            {
                // Each bitmap is encoded to PNG and reloaded as a System.Drawing image, the type
                // Graphics.DrawImage takes.
                using (var image = SKImage.FromBitmap(printVM.iBitmaps[page]))
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                using (var printed = System.Drawing.Image.FromStream(data.AsStream()))
                {
                    // The image is stretched to the printable area's size from the graphics
                    // origin, so its aspect ratio follows the page, not the bitmap.
                    e.Graphics.DrawImage(printed, new System.Drawing.RectangleF(System.Drawing.PointF.Empty, e.PageSettings.PrintableArea.Size));
                }
                // With 3 bitmaps, after page 0 the index becomes 1 and 1 < 3 asks for more; after
                // page 2 it becomes 3 and printing stops.
                e.HasMorePages = ++page < printVM.iBitmaps.Length;
            };
            // Print raises PrintPage repeatedly while HasMorePages is true.
            document.Print();
        }
    }
}
