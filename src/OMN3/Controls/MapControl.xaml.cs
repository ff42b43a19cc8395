/*
 * Renders a tiled map on a SkiaSharp canvas and turns touch input into panning, pinch zoom, route
 * editing and a context menu. On each paint, OnPaintSurface first applies any pending gesture
 * matrix from the TouchManipulationBitmap to the screen MapRect. UpdateBufferAsync then refreshes
 * an off-screen bitmap three times the canvas size that covers a wider MapRect, and the visible
 * window of that bitmap is copied to the canvas. Tiles come from the tile cache service as an
 * async stream. Pending tiles start a 17 ms timer that triggers one repaint, while tiles reporting
 * no internet or disabled streaming start a one-second connectivity poll. Init must run before any
 * other member, because it creates both MapRects, the timers, the placeholder tiles and the event
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using System.Timers;
using System.Windows.Input;
using omn3Functions.Shared.Suppot.Utils;
using OMN2.Grids.GPs;
using OMN2.Map;
using OMN2.ViewModels;
using OMN3;
using OMN3.Interfaces;
using OMN3.macOS.Map;
using OMN3.Map;
using OMN3.Services;
using OMN3.Util;
using OMN3.ViewModels;
using OMN3Core.Interfaces;
using OMN3Core.Map;
using OMN3Core.OGrids;
using OMN3Core.Utils;
using OMN3.Utils;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelreTra.OGrids;

namespace OMN3.Controls
{
	using Map = OMN3Core.Map.Map;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapControl : ContentView, IMMC
    {
	    #region - Data Members -

	    // Size of Buffer relative to canvas size
	    private const int BufferMultiplier = 3;
	    /// <summary>
	    /// Visible viewport: position, zoom, map type and canvas size. The public location, centre
	    /// and zoom members all read or write this rect.
	    /// </summary>
	    private MapRect _screenMapRect;
	    /// <summary>
	    /// Area drawn into _buffer. It is realigned to the screen rect only when the screen leaves
	    /// it or the canvas size changes, so small pans only shift the copy offset in
	    /// OnPaintSurface.
	    /// </summary>
	    private MapRect _bufferMapRect;
	    /// <summary>
	    /// Source rectangle for every tile draw. Tile images and the TextTile placeholders are all
	    /// 256 by 256 pixels.
	    /// </summary>
	    private readonly SKRect _src = new SKRect(0, 0, 256, 256);
	    /// <summary>
	    /// Off-screen bitmap sized from _bufferMapRect. It is disposed and replaced only when that
	    /// size changes.
	    /// </summary>
	    private SKBitmap _buffer;
	    private ITileCacheService _tileCacheService;
	    /// <summary>
	    /// Print page outlines fetched on each buffer pass. It is null when the print service
	    /// returns none.
	    /// </summary>
	    private List<OPointRect> _printRects;
	    /// <summary>
	    /// Quad keys covering the screen rect. They are recomputed only when the screen's map
	    /// rectangle differs from _lastScreenPointRect.
	    /// </summary>
	    private List<string> _requiredTiles = new List<string>();
	    /// <summary>
	    /// Quads already drawn into the buffer as Loaded or White. Required minus loaded is what
	    /// still has to be submitted, so this list is trimmed to _requiredTiles on moves and
	    /// cleared whenever the buffer is blanked.
	    /// </summary>
	    private List<string> _loadedTiles = new List<string>();
        private readonly SKPaint _skPaint = new SKPaint() { IsAntialias = true };
        private readonly SKPaint _printPaint = new SKPaint() { IsAntialias = true, Style = SKPaintStyle.Stroke, Color = SKColors.Red, StrokeWidth = 3 };
        private IMyMapsService _myMapsService;
	    /// <summary>
	    /// Repaint timer. Its Elapsed handler stops it, so each Start yields one repaint about 17
	    /// ms later.
	    /// </summary>
	    private Timer _timerInvalidatedSurface;
        /// <summary>
        /// Connectivity poll started when a tile reports NoInternet or StreamingDisabled. It stops
        /// itself once a connection is seen.
        /// </summary>
        private Timer _timerInvalidatedSurfaceNoInternet;
	    private const int mapScrollFactor = 4;
		/// <summary>
		/// Placeholder images built in Init by TextTile. DrawTile chooses one of them from the
		/// tile's status.
		/// </summary>
		private SKImage _downloading;
		private SKImage _queued;
		private SKImage _streamingDisabled;
		private SKImage _noInternet;
		private SKImage _noAccess;
        private SKImage _white;
        /// <summary>
        /// Assigned from canvasView1 in Init. Members that use it require Init to have run.
        /// </summary>
        private SKCanvasView canvasView;
        private MapImage _mapImage;
        /// <summary>
        /// Wraps _buffer to turn pan and pinch touches into a matrix, which OnPaintSurface applies
        /// to the map and then resets. It is null until UpdateBufferAsync allocates the first
        /// buffer, and it is recreated with each new buffer.
        /// </summary>
        private TouchManipulationBitmap bitmap;

		// Touch Processing
		private long lastTap = -1;
		/// <summary>
		/// Pixels a touch may drift from startPoint on either axis before it counts as a drag. For
		/// example, a move of (10, 16) exceeds 15 on Y, so the long-press effect is detached and
		/// the move pans or edits the route.
		/// </summary>
		private readonly int longTapTolerance = 15;
        private readonly LongPressedEffect longPressEffect = new LongPressedEffect();
		/// <summary>
		/// Ids of touches whose press hit the bitmap. Only these ids are forwarded on Moved,
		/// Released and Cancelled.
		/// </summary>
		private readonly List<long> touchIds = new List<long>();

		public MapControl()
		{
			InitializeComponent();
		}

		#endregion

		#region - Properties And Events -

		/// <summary>
		/// Raised instead of handling gestures when the map is Locked, both on paint and on a
		/// context-menu request.
		/// </summary>
		public event EventHandler LockedMapTouched;

		public float AbsoluteZoom => _screenMapRect.AbsoluteZoom;

		/// <summary>
		/// The setter changes only the screen rect and asks for a repaint. UpdateBufferAsync sees
		/// the changed map rectangle and fetches the new tiles.
		/// </summary>
		public float Zoom
		{
			get => _screenMapRect.Zoom;
			set
			{
				_screenMapRect.Zoom = value;
				canvasView.InvalidateSurface();
			}
		}

		/// <summary>
		/// Returns null rather than throwing. A null _screenMapRect makes the await throw
		/// NullReferenceException, which is caught and logged like any other failure.
		/// </summary>
		public async Task<GPGrid_WGS84> GetCentreAsync()
		{
			try
			{
				return await _screenMapRect?.GetCentre();
			}
			catch (Exception exception)
			{
				LoggingHelper.LogException(exception);
			}

			return null;
		}

		/// <summary>
		/// By default clears GeolocationVM.Centred before moving. Pass false to leave that flag
		/// alone.
		/// </summary>
		public async Task SetCentre(GPGrid_WGS84 value, bool SetGPSCentreOff = true)
		{
			if (SetGPSCentreOff)
			{
				App.SharedApp.GeolocationVM.Centred = false;
			}

			await _screenMapRect.SetCentre(value);
			canvasView.InvalidateSurface();
		}

		public int MapTypeId => _screenMapRect.MapTypeId;

		public async Task SetMapTypeId(int value)
		{
			await _screenMapRect.SetMapTypeId(value);
			canvasView.InvalidateSurface();
		}

		public bool Locked { get; set; }

		#endregion
		public async Task<Location> GetLocation()
		{
			var location = await _screenMapRect.GetLocation();

			return location;
		}

		public async Task SetLocation(Location value)
		{
			await _screenMapRect.SetLocation(value);
			canvasView.InvalidateSurface();
		}

		public Waypoint CentreWP { get; private set; }

		/// <summary>
		/// Stores the waypoint even when it is null, but only a non-null value moves the map.
		/// </summary>
		public async Task SetCentreWP(Waypoint value, bool SetGPSCentreOff = true)
		{
			CentreWP = value;
			if (value != null)
			{
				await SetCentre(value.wgs84,SetGPSCentreOff);
				canvasView.InvalidateSurface();
			}
		}

		#region - Constructors And Initialization -

		/// <summary>
		/// Both rects start at the saved map location, so the first UpdateBufferAsync sees a buffer
		/// that already contains the screen and only needs sizing. Each call adds the event
		/// handlers again, so this should run once per control.
		/// </summary>
		public async Task Init()
		{
			canvasView = canvasView1;
			_screenMapRect = new MapRect();
			await _screenMapRect.SetLocation(StaticSettings.MapLocation);
			
			_bufferMapRect = new MapRect();
			await  _bufferMapRect.SetLocation(StaticSettings.MapLocation);
			
			_myMapsService = Startup.ServiceProvider.GetService<IMyMapsService>();
			_tileCacheService = Startup.ServiceProvider.GetService<ITileCacheService>();
			_tileCacheService.tileLoaded += TileCacheOnTileLoaded;

            // Not started here. TileCacheOnTileLoaded, SpeedRender and UpdateBufferAsync start it.
            _timerInvalidatedSurface = new Timer(17);
			_timerInvalidatedSurface.Elapsed += TimerInvalidateSurfaceOnElapsed;

            _timerInvalidatedSurfaceNoInternet = new Timer(1000);
            _timerInvalidatedSurfaceNoInternet.AutoReset = true;
            _timerInvalidatedSurfaceNoInternet.Elapsed += TimerInvalidateSurfaceNoInternetOnElapsed;

            canvasView.InvalidateSurface();

			// Lets other code ask this control to show a chosen map; the request goes through
			// ViewMap.
			Map.OnViewMap += ManageMapsViewModel_OnViewMap;

			// Registers this control as the app-wide map instance; CentreOnGpx reaches it this
			// way.
			StaticDataNew.Map = this;

			ShowAlertCommand = new Command(async () => { await ShowContextMenu(); });

			// XAML bindings, such as ShowAlertCommand, resolve against this control.
			BindingContext = this;

			_downloading = TextTile("downloading");
			_queued = TextTile("Queued");
			_streamingDisabled = TextTile("Streaming Disabled");
			_noAccess = TextTile("No Access");
			_noInternet = TextTile("No Internet");
			// Plain white tile, drawn for statuses that have nothing to show yet.
			_white = TextTile("");

			if (!canvasView.Effects.Contains(longPressEffect))
			{
				canvasView.Effects.Add(longPressEffect);
			}

            // Handles a search result. It converts the result to a map point, turns GPS centring
            // off, moves the view and clears the result, so a later Goto with no new result does
            // nothing.
            FindViewModel.OnGoto += async () =>
            {
                if (StaticDataNew.FindPlaceResult != null)
                {
	                wgs84Pt wgs = _screenMapRect.WGS84ToWGS84Pt(StaticDataNew.FindPlaceResult);
                    Location location = new Location(wgs, MapTypeId);
                    App.SharedApp.GeolocationVM.Centred = false;
                    await _screenMapRect.SetLocation(location);
                    canvasView.InvalidateSurface();
                    StaticDataNew.FindPlaceResult = null;
                }
            };

        }

		/// <summary>
		/// Paints a white 256x256 square with the text centred horizontally; 128 is the baseline,
		/// so the glyphs sit just above the middle.
		/// </summary>
		private SKImage TextTile(string text)
		{
			var _tile = new SKBitmap(256, 256);
			using (var _surface = new SKCanvas(_tile))
			{
				_surface.Clear();
				var _paintn = new SKPaint {Color = new SKColor(255, 255, 255)};
				_surface.DrawRect(0, 0, 256, 256, _paintn);
				var _paint1 = new SKPaint
				{
					TextSize = 20.0f,
					IsAntialias = true,
					Color = Color.Black.ToSKColor(),
					IsStroke = false,
					TextAlign = SKTextAlign.Center
				};
				_surface.DrawText(text, 128, 128, _paint1);
                _surface.Flush();
                return SKImage.FromBitmap(_tile);
            }
		}

        #endregion

        #region - Methods -

        /// <summary>
        /// Converts a pointer position in view units to buffer pixels with y flipped. For example,
        /// with a view 400 high and a buffer 800 high, y = 100 becomes (400 - 100) * 800 / 400 =
        /// 600.
        /// </summary>
        public async Task Hover(float x, float y)
		{
			var point = new SKPoint(
				x * _screenMapRect.BufferWidth / (float) canvasView.Width,
				(float)(canvasView.Height - y) * _screenMapRect.BufferHeight / (float) canvasView.Height);
			var wgs84 = await _screenMapRect.SKPointToWGS84(point);

			await App.SharedApp.MainVM.MousePositionChanged(wgs84, true);
		}

		public void ZoomIn()
		{
			// Each step adds 0.2 through AddZoom. ZoomOut subtracts the same amount.
			_screenMapRect.AddZoom(0.2f);
			canvasView.InvalidateSurface();
		}

		public void ZoomOut()
		{
			_screenMapRect.AddZoom(-0.2f);
			canvasView.InvalidateSurface();
		}

        public void print()
		{
        }

        #endregion

		#region - Input Handling -
        
		/// <summary>
		/// Does nothing while a waypoint is being added to a line. The pending WaypointToAdd is
		/// captured before it is cleared, so the chosen action still receives it. The menu position
		/// is startPoint from the last press, in canvas pixels.
		/// </summary>
		private async Task ShowContextMenu()
        {
            if (StaticDataNew.AddingWpToLine) return;

            var tWaypointToAdd = StaticDataNew.WaypointToAdd;
            if (Locked)
            {
                LockedMapTouched?.Invoke(this, EventArgs.Empty);
                return;
            }

            StaticDataNew.WaypointToAdd = null;
			
			Startup.ServiceProvider.GetService<IRouteService>().SetMenuOpen(true);
			await Startup.ServiceProvider.GetService<IRouteService>().OnLeftMouseUpAsync(_screenMapRect, AbsoluteZoom);

            var point = await _screenMapRect.SKPointToWGS84(startPoint);

            // MousePositionChanged is called with true and then with false; the action sheet title
            // is whatever MousePositionText holds after the second call.
            await App.SharedApp.MainVM.MousePositionChanged(point,true);
            var itemsList = StylesHelper.GetMenuItemsForMap();

            await App.SharedApp.MainVM.MousePositionChanged(point,false);

            var choice = await Application.Current.MainPage.DisplayActionSheet(App.SharedApp.MainVM.MousePositionText, "Cancel", null, itemsList.ToArray());
			// A null choice (sheet dismissed) ends here; any other text, including the cancel
			// label, goes to ProcessContextMenuActionForMap.
			if (choice == null) return;
			
			await StylesHelper.ProcessContextMenuActionForMap(choice, startPoint, _screenMapRect, AbsoluteZoom, tWaypointToAdd);
        }

        public ICommand ShowAlertCommand { get; set; }

        #endregion

		#region - Drawing -

		/// <summary>
		/// Runs on the main thread. It stops the timer so it fires once, and sets _newTileLoaded so
		/// UpdateBufferAsync does not take its nothing-changed early exit.
		/// </summary>
		private void TimerInvalidateSurfaceOnElapsed(object sender, ElapsedEventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				_timerInvalidatedSurface?.Stop();
				_newTileLoaded = true;
				canvasView.InvalidateSurface();
            });
		}

		/// <summary>
		/// Ticks on a timer thread every second while offline. Once connectivity is back, the main
		/// thread stops the poll, tells the cache the internet is on, and forces a buffer pass.
		/// </summary>
		private void TimerInvalidateSurfaceNoInternetOnElapsed(object sender, ElapsedEventArgs e)
        {
	        try
	        {
		        if (CoreDeviceServices.Connectivity)
		        {
			        Device.BeginInvokeOnMainThread(() =>
			        {
				        _timerInvalidatedSurfaceNoInternet?.Stop();
				        _tileCacheService?.InternetOn();
				        _newTileLoaded = true;
				        canvasView?.InvalidateSurface();
			        });
		        }
	        }
	        catch (Exception exception)
	        {
		        throw LoggingHelper.LogException(exception);
	        }
        }

		/// <summary>
		/// Tile-loaded notifications only start the 17 ms timer on the main thread, so a burst of
		/// loads leads to a repaint shortly after rather than one per tile.
		/// </summary>
		private void TileCacheOnTileLoaded()
		{
			try
			{
				Device.BeginInvokeOnMainThread(() => { _timerInvalidatedSurface?.Start(); });
			}
			catch (Exception exception)
			{
				throw LoggingHelper.LogException(exception);
			}
		}
		

		/// <summary>
		/// Writes the image as PNG and overwrites any existing file of that name (FileMode.Create).
		/// </summary>
		public static void SKImageToFile(SKImage skImage, string fileName)
        {
            using (var sKData = skImage.Encode(SKEncodedImageFormat.Png, 100))
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    sKData.SaveTo(fs);
                }
            }
        }

        /// <summary>
        /// Draws one tile at its quad's rectangle in buffer pixels. Statuses without their own
        /// image get the white tile, and a Loaded tile with a null image draws nothing. Only Loaded
        /// and White are recorded in _loadedTiles, so every other status is submitted again on the
        /// next pass. An unlisted status throws, and the exception is logged and rethrown.
        /// </summary>
        private EnumStatus DrawTile(CacheTile cacheTile, SKCanvas canvas)
        {
			try
			{
                EnumStatus cacheTileStatus = cacheTile.Status;

                SKRect dest = _bufferMapRect.RenderQuad(cacheTile.Quad);

                switch (cacheTileStatus)
                {
                    case EnumStatus.Looking:
                        canvas.DrawImage(_white, _src, dest, _skPaint);
                        break;
                    case EnumStatus.Loading:
                        canvas.DrawImage(_white, _src, dest, _skPaint);
                        break;
                    case EnumStatus.White:
	                    canvas.DrawImage(_white, _src, dest, _skPaint);
                        break;
                    case EnumStatus.NoAccess:
                        canvas.DrawImage(_noAccess, _src, dest, _skPaint);
                        break;
                    case EnumStatus.NoInternet:
                        canvas.DrawImage(_noInternet, _src, dest, _skPaint);
                        break;
                    case EnumStatus.Queued:
                        canvas.DrawImage(_queued, _src, dest, _skPaint);
                        break;
                    case EnumStatus.StreamingDisabled:
                        canvas.DrawImage(_streamingDisabled, _src, dest, _skPaint);
                        break;
                    case EnumStatus.DownLoading:
                        canvas.DrawImage(_downloading, _src, dest, _skPaint);
                        break;
                    case EnumStatus.Loaded:
						if(cacheTile.Image != null)
                            canvas.DrawImage(cacheTile.Image, _src, dest, _skPaint);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }


				if (cacheTileStatus == EnumStatus.Loaded || cacheTileStatus == EnumStatus.White)
                {
                    _loadedTiles.Add(cacheTile.Quad);
                }

                return cacheTileStatus;
            }
            catch (Exception exception)
            {
				throw LoggingHelper.LogException(exception);
            }
        }

        private async Task UpdateBufferAsync()
		{
			try
			{
				// Called before the early exit so the screen rect always tracks the current canvas
				// size. It returns true only when the size changed.
				var canvasSizeChanged = _screenMapRect.SetBufferSize((int)canvasView.CanvasSize.Width, (int)canvasView.CanvasSize.Height);
				// Skips the pass when no tile arrived, no redraw was requested, the size is
				// unchanged and the view has not moved.
				if (!_newTileLoaded && !_forceReDraw && !canvasSizeChanged && _lastScreenPointRect == _screenMapRect.Map)
				{
					return;
				}

				var bufferContainsScreen = _bufferMapRect.Contains(_screenMapRect);

				if (canvasSizeChanged || !bufferContainsScreen)
				{
					// Pending requests for the old buffer area are cancelled before the buffer is
					// moved.
					_tileCacheService.Cancel();
					var canvasSizeChangedTri =
						_bufferMapRect.SetBufferSize(_screenMapRect.BufferWidth * BufferMultiplier,
							_screenMapRect.BufferHeight * BufferMultiplier);

					// Keeps the buffer at three times the canvas in each dimension; for example, a
					// 400x300 canvas gives a 1200x900 bitmap.
					if (_buffer is null || canvasSizeChangedTri)
					{
						_buffer?.Dispose();
						_buffer = new SKBitmap(_bufferMapRect.BufferWidth, _bufferMapRect.BufferHeight);
						bitmap = new TouchManipulationBitmap(_buffer);
					}

					// Re-aligns the buffer rect on the screen rect. The old pixels no longer match
					// it, hence the forced redraw.
					await _bufferMapRect.Set(_screenMapRect);

					_forceReDraw = true;
				}

                if (_forceReDraw)
                {
                    BlankBuffer();
                }

                // Recomputes the required quads only after a move. The intersection drops loaded
                // entries that fell off screen, so the count comparison at the end stays
                // meaningful.
                if (_screenMapRect.Map != _lastScreenPointRect)
                {
                    _requiredTiles = _screenMapRect.Quads(out _lastScreenPointRect);
					_loadedTiles = _loadedTiles.Intersect(_requiredTiles).ToList();
				}

                var queueRefresh = false;
                var checkConnectivity = false;

                {
                    using (var canvas = new SKCanvas(_buffer))
                    {

                        // After a blank every required quad is drawn again; otherwise only quads
                        // not yet loaded are submitted.
                        await foreach (var cacheTile in _tileCacheService.SubmitQuads(_forceReDraw
	                        ? _requiredTiles.ToList()
	                        : _requiredTiles.Except(_loadedTiles).ToList(),
	                        MapTypeId))
                        {
	                        EnumStatus status = DrawTile(cacheTile, canvas);
							// Any tile drawn this pass marks the buffer dirty, so the overlays
							// below are redrawn on top of it.
							_forceReDraw = true;
							switch (status)
                            {
                                case EnumStatus.StreamingDisabled:
                                case EnumStatus.NoInternet:
                                    checkConnectivity = true;
                                    break;
                                case EnumStatus.Looking:
                                case EnumStatus.Queued:
                                case EnumStatus.Loading:
                                case EnumStatus.DownLoading:
                                    queueRefresh = true;
                                    break;
                            }
                        }

                        var coverage = _myMapsService?.SelectedMapCoverage;
                        // The pages to print, while the print panel is open.
                        _printRects = Startup.ServiceProvider.GetService<IPrintService>()?.GetRectangles();

                        if (_forceReDraw || _printRects != null || coverage != null)
                        {
                            // Overlays go after the tiles so they stay visible; print rects are
                            // converted from map points to buffer pixels.
                            await DrawUserData.DrawGPXData(canvas, _bufferMapRect);
                            foreach (var page in _printRects ?? new List<OPointRect>())
                            {
                                var topLeft = await _bufferMapRect.OPointToSkPoint(page.TL);
                                var bottomRight = await _bufferMapRect.OPointToSkPoint(page.BR);
                                canvas.DrawRect(new SKRect(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y), _printPaint);
                            }
                        }

                        canvas.Flush();
                    }
                }
                // Both flags are cleared only after a full pass, so a pass that throws leaves them
                // set for the next paint.
                _forceReDraw = false;
				_newTileLoaded = false;

                if (checkConnectivity)
                {
                    _timerInvalidatedSurfaceNoInternet?.Start();
                }
				
				// Schedules another pass while tiles are pending or missing; for example, 12
				// required and 9 loaded restarts the 17 ms timer.
				if (queueRefresh || _requiredTiles.Count != _loadedTiles.Count)
				{
					// we have tiles that need updating
					TileCacheOnTileLoaded();
				}
			}
			catch (Exception exception)
			{
				throw LoggingHelper.LogException(exception);
			}
		}

		private OPointRect _lastScreenPointRect;
        private bool _newTileLoaded;
		private bool _forceReDraw;

        /// <summary>
        /// Forgets all loaded quads because their pixels are wiped; the next submission then covers
        /// every required quad.
        /// </summary>
        private void BlankBuffer()
        {
	        try
	        {
		        _loadedTiles.Clear();

		        using (var canvas = new SKCanvas(_buffer))
		        {
			        canvas.Clear();

			        var whitePaint = new SKPaint {Color = Color.White.ToSKColor()};

			        canvas.DrawRect(0, 0, _buffer.Width, _buffer.Height, whitePaint);
			        canvas.Flush();
		        }
	        }
	        catch (Exception exception)
	        {
				throw LoggingHelper.LogException(exception);
	        }
        }

        private async void CanvasView_OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
	        await OnPaintSurface(args.Surface.Canvas);
        }

		/// <summary>
		/// Press position in canvas pixels. The move tolerance, the route service and the context
		/// menu all use it.
		/// </summary>
		private SKPoint startPoint;

		/// <summary>
		/// Only left-button touches are processed; every touch is marked handled. Pressed
		/// re-attaches the long-press effect, which a previous drag may have removed.
		/// </summary>
		private async void OnTouch(object sender, SKTouchEventArgs args)
		{
			StaticDataNew.IsMapFocused = true;
			if (args.MouseButton == SKMouseButton.Left)
			{
				// Convert touch location to Cartesian coordinates
				var location = args.Location;

				switch (args.ActionType)
				{
					case SKTouchAction.Pressed:
						startPoint = args.Location;
						if (!canvasView.Effects.Contains(longPressEffect))
						{
							canvasView.Effects.Add(longPressEffect);
						}
						

						// Find which bitmap was touched by the touched location, add to collection
						if (bitmap.HitTest(location))
						{
							touchIds.Add(args.Id);
							bitmap.ProcessTouchEvent(args.Id, args.ActionType, location);
						}

						await Startup.ServiceProvider.GetService<IRouteService>().OnLeftMouseDownAsync(startPoint, _screenMapRect, AbsoluteZoom);

                        break;

					case SKTouchAction.Moved:
						var diff = args.Location - startPoint;
						if (Math.Abs(diff.X) > longTapTolerance || Math.Abs(diff.Y) > longTapTolerance)
						{
							if (canvasView.Effects.Contains(longPressEffect))
							{
								canvasView.Effects.Remove(longPressEffect);
							}

							// Check to see if there's a bitmap being manipulated and 
							//     let that bitmap process the input
							if (StaticDataNew.MovingWaypoint != null || StaticDataNew.AddingWpToLine)
							{
								_disableMap = true;
								Startup.ServiceProvider.GetService<IRouteService>().OnMouseMove(args.Location, _screenMapRect, true, AbsoluteZoom);
								canvasView.InvalidateSurface();
							}
							else
							{
								StaticDataNew.WaypointToAdd = null;
								_disableMap = false;
								if (touchIds.Contains(args.Id))
								{
									bitmap.ProcessTouchEvent(args.Id, args.ActionType, location);

									canvasView.InvalidateSurface();
								}
							}

							App.SharedApp.GeolocationVM.UserMovedMap();
						}

						break;

					case SKTouchAction.Released:
					case SKTouchAction.Cancelled:

						// Signal the end of manipulation for the touched bitmap or view
						if (touchIds.Contains(args.Id))
						{
							bitmap.ProcessTouchEvent(args.Id, args.ActionType, location);
							touchIds.Remove(args.Id);
							canvasView.InvalidateSurface();
						}

						await Startup.ServiceProvider.GetService<IRouteService>().OnLeftMouseUpAsync(_screenMapRect, AbsoluteZoom);
						if (Startup.ServiceProvider.GetService<IRouteService>().IsMenuOpen())
						{
							Startup.ServiceProvider.GetService<IRouteService>()?.SetMenuOpen(false);
						}

						// Ends the pinch state on release, as well as the flag set during waypoint
						// moves.
						if (_pinching || StaticDataNew.MovingWaypoint != null)
						{
							_pinching = false;
						}

                        if (StaticDataNew.PlottingRoute)
                        {
							await Startup.ServiceProvider.GetService<StatisticsViewModel>().Refresh(false);
                        }

                        break;
				}
			}
			args.Handled = true;
		}

		private async Task ManageMapsViewModel_OnViewMap(Map mapViewModel)
		{
			await ViewMap(mapViewModel);
		}

		/// <summary>
		/// Pops the current page even when mapViewModel is null. The pop is not awaited, so the
		/// repaint request follows immediately.
		/// </summary>
		public async Task ViewMap(Map mapViewModel)
		{

			if (mapViewModel != null)
			{
                App.SharedApp.GeolocationVM.Centred = false;
                Location location;

				wgs84Pt wgs = await mapViewModel.GetCentre();
				location = new Location(wgs, mapViewModel.MapTypeId);
				await _screenMapRect.SetLocation(location);
			}

			_ = App.SharedApp.MainPage.Navigation.PopAsync(true);
			canvasView.InvalidateSurface();
        }

		private bool _disableMap;

        #endregion
		/// <summary>
		/// On the main thread, sets the redraw flag and starts the 17 ms timer. With the default
		/// true, the next pass blanks the buffer and redraws every tile.
		/// </summary>
		public void SpeedRender(bool forceRedraw = true)
		{
			try
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					_forceReDraw = forceRedraw;
					_timerInvalidatedSurface.Start();
				});
			}
			catch (Exception exception)
			{
				throw LoggingHelper.LogException(exception);
			}
		}

		/// <summary>
		/// Centres on the GPX start waypoint through the registered map instance and turns GPS
		/// centring off; errors are logged, not rethrown.
		/// </summary>
		public async Task CentreOnGpx(GPX aGpx)
		{
			if (aGpx == null) return;

			try
			{
				var waypoint = aGpx.Start();

				if (waypoint != null)
				{
					await StaticDataNew.Map.SetCentreWP(waypoint);
					canvasView.InvalidateSurface();
				}
			}
			catch (Exception exception)
			{
				LoggingHelper.LogException(exception);
			}
		}

        /// <summary>
        /// Scale takes priority: a matrix ScaleX of 1.25 calls AlterZoom(1.25) and ignores
        /// translation for that frame. Translation is divided by zoom to turn pixels into map
        /// units, so TransX 40 at zoom 2 moves the map by -20.
        /// </summary>
        private async Task OnPaintSurface(SKCanvas canvas)
        {
	        if (!Locked)
	        {
		        if (bitmap != null)
		        {
			        if (Math.Abs(bitmap.Matrix.ScaleX - 1) > 0.01)
			        {
				        _screenMapRect.AlterZoom(bitmap.Matrix.ScaleX);
				        _pinching = true;
			        }
			        else if (Math.Abs(bitmap.Matrix.TransX) > 0.01 || Math.Abs(bitmap.Matrix.TransY) > 0.01)
			        {
				        float transX = bitmap.Matrix.TransX / _screenMapRect.Zoom;
				        float transY = bitmap.Matrix.TransY / _screenMapRect.Zoom;

				        if (!_disableMap)
				        {
					        _screenMapRect.Move(-transX, -transY);
				        }
			        }


			        // Resets the matrix so the next gesture delta starts from zero.
			        bitmap.Matrix = SKMatrix.MakeTranslation(0, 0);
			        bitmap.Matrix = SKMatrix.MakeScale(1, 1);

		        }

	        }
	        else
	        {
		        LockedMapTouched?.Invoke(this, EventArgs.Empty);
	        }

	        try
	        {
		        await UpdateBufferAsync();

		        // Offset of the screen's top-left inside the buffer, in buffer pixels. For
		        // example, Map.Left values of 110 and 100 at zoom 2 give an X offset of 20.
		        float bufferOffsetX = (_screenMapRect.Map.Left - _bufferMapRect.Map.Left) * _screenMapRect.Zoom;
		        float bufferOffsetY = (_screenMapRect.Map.Top - _bufferMapRect.Map.Top) * _screenMapRect.Zoom;

		        var screenRect = new SKRect(bufferOffsetX, bufferOffsetY,
			        bufferOffsetX + _screenMapRect.BufferWidth, bufferOffsetY + _screenMapRect.BufferHeight);

		        var screenDevice = new SKRect(
			        0,
			        0,
			        _screenMapRect.BufferWidth,
			        _screenMapRect.BufferHeight);
		        
		        // Copies the canvas-sized window at that offset onto the whole canvas. The GPS
		        // circle is drawn afterwards, directly in screen coordinates.
		        canvas.DrawBitmap(_buffer, screenRect, screenDevice);
		        await DrawUserData.DrawGPSLocationCircle(canvas, _screenMapRect);
            }
            catch (Exception)
	        {
	        }
        }

        /// <summary>
        /// Maps the display rotation to an orientation name; an unlisted rotation returns null.
        /// </summary>
        public string GetOrientation()
        {
	        string orientation = null;
	        var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
	        switch (displayInfo.Rotation)
	        {
		        case Xamarin.Essentials.DisplayRotation.Rotation0:
			        orientation = "Portrait";
			        break;
		        case Xamarin.Essentials.DisplayRotation.Rotation90:
			        orientation = "Landscape";
			        break;
		        case Xamarin.Essentials.DisplayRotation.Rotation180:
			        orientation = "Reversed Portrait";
			        break;
		        case Xamarin.Essentials.DisplayRotation.Rotation270:
			        orientation = "Reversed Landscape";
			        break;
	        }

	        return orientation;
        }

        /// <summary>
        /// When Locked, also pushes the locked orientation to IXFService. When the setting is
        /// unrecognised (-1), it falls back to the device rotation with 90 and 270 swapped,
        /// matching GetRotation, where "Landscape" gives 270.
        /// </summary>
        public int Rotation()
        {
	        if (Locked)
	        {
		        Startup.ServiceProvider.GetService<IXFService>().CurrentOrientation = StaticDataNew.LockedOrientation;
		        return GetRotation(StaticDataNew.LockedOrientation);
	        }

	        int rotation = GetRotation(App.SharedApp.SettingsVM.SupportedOrientation);
	        if (rotation == -1)
	        {
		        switch (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Rotation)
		        {
			        case Xamarin.Essentials.DisplayRotation.Rotation0:
				        rotation = 0;
				        break;
			        case Xamarin.Essentials.DisplayRotation.Rotation90:
				        rotation = 270;
				        break;
			        case Xamarin.Essentials.DisplayRotation.Rotation180:
				        rotation = 180;
				        break;
			        case Xamarin.Essentials.DisplayRotation.Rotation270:
				        rotation = 90;
				        break;
		        }
	        }

	        return rotation;
        }

        /// <summary>
        /// Exact, case-sensitive names; anything else returns -1. The argument must not be null,
        /// since Equals is called on it.
        /// </summary>
        private int GetRotation(string currentOrientation)
        {
	        int rotation = -1;
	        if (currentOrientation.Equals("Portrait"))
	        {
		        rotation = 0;
	        }
	        else if (currentOrientation.Equals("Reversed Portrait"))
	        {
		        rotation = 180;
	        }
	        else if (currentOrientation.Equals("Landscape"))
	        {
		        rotation = 270;
	        }
	        else if (currentOrientation.Equals("Reversed Landscape"))
	        {
		        rotation = 90;
	        }

	        return rotation;
        }

        public async Task ChangeMap(int mapTypeId)
        {
	        // Ignores the current map type and any id below 1, so no repaint is requested for
	        // them.
	        if (_screenMapRect.MapTypeId == mapTypeId || mapTypeId < 1) return;

	        await _screenMapRect.SetMapTypeId(mapTypeId);
	        canvasView.InvalidateSurface();
        }

        public async Task AddWaypointAsync(GPGrid_WGS84 wGS84)
        {
	        await Startup.ServiceProvider.GetService<IRouteService>().AddWaypointAsync(_screenMapRect, wGS84);
        }

        private bool _pinching;
    }

}
