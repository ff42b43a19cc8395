/*
 * Runs Android's GPSService (live position) and TracklogService (tracklog recording) through
 * intents, and reads their positions and trackpoints from a Realm database named gps.realm. The
 * GPSOn, TracklogRecording and TracklogPaused flags are stored in Preferences, so they persist
 * between app runs. Realm notifications on RealmGPSLocation update Location, with a height lookup.
 * Realm notifications on RealmTrackpoint append waypoints to the current GPX track segment, and a
 * 10-second timer saves the GPX. The start and resume methods check permissions and location
 * services before connecting Realm and starting a service; stop and pause save the GPX and clear
 * state.
 */
using Android.Content;
using Android.OS;
using OMN2.Grids.Height;
using OMN2.Map;
using static OMN3.App;
using OMN3.Droid.DataObject;
using OMN3.Map;
using OMN3.Util;
using OMN3.Utils;
using OMN3Core.Interfaces;
using OMN3Core.Services;
using OMN3Core.Utils;
using OMN3Core.DataObject;
using Realms;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OMN3Core.Models;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Essentials;
using Timer = System.Timers.Timer;

namespace OMN3Core.Services
{
	public class GPSConnectionService : IGPSConnectionService
	{
		#region statics and fields

		/// <summary>
		/// Set while the "GPS not accessible" box is being awaited, so a repeated StartGPSAsync
		/// call does not open a second box on top of it.
		/// </summary>
		bool showingPermissionNeededBox = false;
		#endregion

		#region Utility Methods

		/// <summary>
		/// Checks only the GPS provider. When it is off, this shows a message and pauses recording
		/// or stops the GPS before returning false, so callers only need to return.
		/// </summary>
		async Task<bool> LocationServicesAreEnabled()
		{
			try
			{
				var locationManager = (Android.Locations.LocationManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.LocationService);
				if (!locationManager.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider))
				{
					await MessageBoxShared.ShowAsync("Please turn Android Location Services on in Settings so that OMN3 can access the GPS.", "Enable Android Location Services");
					if (TracklogRecording)
						await PauseTracklogAsync();
					else
						await StopGPSAsync();
					return false;
				}

				return true;
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		#endregion

		#region GPS Methods

		// Switch on the GPS if it is not already switched on
		public async Task StartGPSAsync()
		{
			try
			{
				// While recording, the TracklogRecording setter has already forced GPSOn true, so
				// nothing more is started here.
				if (TracklogRecording)
					return;

				var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

				if (status != PermissionStatus.Granted)
				{
					await MessageBoxShared.ShowAsync(
						"To show your position on the map Outdoor Map Navigator needs access to location data whilst it is the foreground app",
						"Permission Needed");
					status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
				}

				if (status == PermissionStatus.Granted)
				{
					var LocationServicesOn = await LocationServicesAreEnabled();
					if (!LocationServicesOn)
						return;

					// Clearing old RealmGPSLocation rows stops UpdateGPSPosition from reporting a
					// stale position when the GPS service starts again.
					ConnectToRealm();
					_realm?.Write(() =>
					{
						_realm.RemoveAll<RealmGPSLocation>();
					});

					Intent intent = new Intent(Android.App.Application.Context, typeof(GPSService));
					Android.App.Application.Context.StartService(intent);

					GPSOn = true;
				}
				else
				{
					// Before startup completes, a refusal is silent. Afterwards, any tracklog is
					// stopped, because it cannot continue without location access.
					if (StaticDataNew.StartupComplete && !showingPermissionNeededBox)
					{
						await StopTracklogAsync();
						showingPermissionNeededBox = true;
						await MessageBoxShared.ShowAsync(
							"OMN can not show your position on the map if you do not grant OMN access to the device location. Please use Settings in Android to grant OMN Location permissions.",
							"GPS not accessible");
						showingPermissionNeededBox = false;
					}
				}
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// True sends the action to TracklogService and sets GPSOn. False stops the service, and
		/// GPSOn false also clears Location. TracklogRecording is then set to the value, which
		/// raises RecordingTracklogStatusChanged.
		/// </summary>
		void SendTracklogServiceIntent(bool value, string intent)
		{
			try
			{
				if (value)
				{
					SendTracklogServiceIntent(intent);
					GPSOn = true;
				}
				else if (!value)
				{
					Intent stopGpsServiceIntent = new Intent(Android.App.Application.Context, typeof(TracklogService));
					Android.App.Application.Context.StopService(stopGpsServiceIntent);
					GPSOn = false;
				}

				TracklogRecording = value;
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		void StopGPSService()
		{
			try
			{
				Intent stopGpsServiceIntent = new Intent(Android.App.Application.Context, typeof(GPSService));
				Android.App.Application.Context.StopService(stopGpsServiceIntent);
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// Always stops GPSService and closes Realm. TracklogService is stopped here only below API
		/// 26, because at API 26 and above it was started with StartForegroundService and is not
		/// stopped by this method.
		/// </summary>
		public async Task OnDestroyAsync()
		{
			try
			{
				StopGPSService();
				DisconnectFromRealm();
				if (TracklogRecording && Build.VERSION.SdkInt < BuildVersionCodes.O)
				{
					Intent stopGpsServiceIntent = new Intent(Android.App.Application.Context, typeof(TracklogService));
					Android.App.Application.Context.StopService(stopGpsServiceIntent);
				}
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// Passes the action and the recording interval to TracklogService. Picker index 0 zeroes
		/// the seconds and index 1 zeroes the metres; any other index, including the default -1,
		/// sends both. For example, GpsMetres 20 and GpsSeconds 30 with index 0 send 20 metres and
		/// 0 seconds.
		/// </summary>
		private void SendTracklogServiceIntent(string action)
		{
			try
			{
				Intent gpsServiceIntent = new Intent(Android.App.Application.Context, typeof(TracklogService));
				gpsServiceIntent.PutExtra("action", action);
				int meters = OMN3.App.SharedApp.SettingsVM.GpsMetres;
				int seconds = OMN3.App.SharedApp.SettingsVM.GpsSeconds;
				var selectedIndex = Preferences.Get("TracklogPickerIndex", -1);
				if (selectedIndex == 0)
					seconds = 0;
				if (selectedIndex == 1)
					meters = 0;
				gpsServiceIntent.PutExtra("RecordPointEveryXMetres", meters);
				gpsServiceIntent.PutExtra("RecordPointEveryXSeconds", seconds);

				if ((int)Build.VERSION.SdkInt >= 26)
					Android.App.Application.Context.StartForegroundService(gpsServiceIntent);
				else
					Android.App.Application.Context.StartService(gpsServiceIntent);
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// Resends the service intent with action "restart", but only while a tracklog is
		/// recording.
		/// </summary>
		public async Task RestartIfNeededAsync()
		{
			try
			{
				if (TracklogRecording)
					SendTracklogServiceIntent(true, "restart");
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		#endregion

		#region Servie Connections (Droid Only)

		public event NotifyLocationChanged LocationChanged;

		public event NotifyTracklogStatusChanged RecordingTracklogStatusChanged;

		/// <summary>
		/// Shared by AddTrackPoints and the timer save, so a GPX file is never saved while points
		/// are being appended to it.
		/// </summary>
		private static readonly SemaphoreSlim _addTrackPoint = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Serialises LoadTracklogGpxAsync, so concurrent calls cannot each open or create the
		/// track and segment.
		/// </summary>
		private static readonly SemaphoreSlim access = new SemaphoreSlim(1, 1);

		public GPX TracklogGpx { get; set; }

		public Track TracklogTrk { get; set; }

		public trkseg TracklogTrkseg { get; set; }

		/// <summary>
		/// Persisted in Preferences. Setting false clears Location, which raises LocationChanged
		/// with null.
		/// </summary>
		public bool GPSOn
		{
			get => Preferences.Get("GPSOn", false);
			private set
			{
				try
				{
					Preferences.Set("GPSOn", value);
					if (!value)
						Location = null;
				}
				catch (Exception ex)
				{
					throw LoggingHelper.LogException(ex);
				}
			}
		}

		/// <summary>
		/// Setting true also turns GPSOn on and clears TracklogPaused, so recording and paused are
		/// never both true. Setting false leaves GPSOn unchanged. The status event fires on every
		/// set.
		/// </summary>
		public bool TracklogRecording
		{
			get => Preferences.Get("TracklogRecording", false);
			private set
			{
				try
				{
					if (value)
					{
						if (!GPSOn)
							GPSOn = true;
						if (TracklogPaused)
							TracklogPaused = false;
					}

					Preferences.Set("TracklogRecording", value);
					RecordingTracklogStatusChanged?.Invoke();
				}
				catch (Exception ex)
				{
					throw LoggingHelper.LogException(ex);
				}
			}
		}

		/// <summary>
		/// Pausing a running recording first sets TracklogRecording false, so listeners receive two
		/// status events.
		/// </summary>
		public bool TracklogPaused
		{
			get => Preferences.Get("TracklogPaused", false);
			set
			{
				try
				{
					if (value && TracklogRecording)
						TracklogRecording = false;

					Preferences.Set("TracklogPaused", value);
					RecordingTracklogStatusChanged?.Invoke();
				}
				catch (Exception ex)
				{
					throw LoggingHelper.LogException(ex);
				}
			}
		}

		/// <summary>
		/// Sends the current interval settings to a running TracklogService; it does nothing when
		/// not recording.
		/// </summary>
		public void UpdateSettings()
		{
			try
			{
				if (TracklogRecording)
					SendTracklogServiceIntent(true, "updatesettings");
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// Raises LocationChanged on every set, including null or an unchanged value.
		/// </summary>
		public GPSLocation Location
		{
			get => _location;
			set
			{
				try
				{
					this._location = value;
					LocationChanged?.Invoke();
				}
				catch (Exception ex)
				{
					throw LoggingHelper.LogException(ex);
				}
			}
		}

		// Stop the GPS sensor
		public async Task StopGPSAsync()
		{
			try
			{
				StopGPSService();
				if (!TracklogRecording)
				{
					Location = null;
					GPSOn = false;
				}
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// Needs the LocationAlways permission, unlike StartGPSAsync, which asks only for
		/// LocationWhenInUse.
		/// </summary>
		public async Task StartTracklogAsync()
		{
			try
			{
				var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();

				if (status != PermissionStatus.Granted)
				{
					await MessageBoxShared.ShowAsync(
						"To record a tracklog of your journey and show your position on the map Outdoor Map Navigator needs continuous access to location data. The app only collects location data in the background if a tracklog is being recorded.",
						"Permission Needed");
					status = await Permissions.RequestAsync<Permissions.LocationAlways>();
				}

				if (status == PermissionStatus.Granted)
				{
					var LocationServicesOn = await LocationServicesAreEnabled();
					if (!LocationServicesOn)
						return;

					// Create the file on the disk
					ConnectToRealm();
					// All three tables are emptied so that trackpoints left from an earlier
					// recording are not copied into the new segment, and a stale recording row is
					// not reloaded.
					EmptyRealmDatabase();
					StopGPSService();
					// The file name is the current local time in yyyy-MM-dd HH-mm-ss form.
					var saveFileName = $"{DateTime.Now:yyyy-MM-dd HH-mm-ss}";

					TracklogGpx =
						await GPXManager.NewGPXAsync(false, saveFileName, StaticSettings.GpsBaseFolder);

					// guid refers to the same object as TracklogGpx, so the cloud id is stored on
					// TracklogGpx itself.
					var guid = TracklogGpx;
					string cloudFileName = await GPXManager.CloudSaveAsync(TracklogGpx, StaticSettings.GpsBaseFolder,
						saveFileName);
					guid.DatabaseID = cloudFileName;
					guid = null;
					TracklogGpx.metadata.time = DateTime.Now;
					TracklogGpx.metadata.timeSpecified = true;
					// An empty DatabaseID means the cloud save failed. The exception stops the
					// start before any service or Realm row is created.
					if (string.IsNullOrEmpty(TracklogGpx?.DatabaseID))
					{
						LoggingHelper.TrackEvent("Failed to create initial tracklog file");
						throw new Exception("Failed to create initial tracklog file");
					}

					TracklogTrk = new Track() { name = "Track" };
					TracklogGpx?.Tracks.Add(TracklogTrk);
					TracklogTrkseg = new trkseg();
					TracklogTrk?.trkseg?.Add(TracklogTrkseg);
					await GPXManager.SaveAsync(TracklogGpx);

					// Row Id 1 is the only recording row. Add with update true replaces it, and
					// LoadTracklogGpxAsync reads it to reopen this file after a restart.
					_realm?.Write(() =>
					{
						_realm.Add<RealmGpxRecording>(
							new RealmGpxRecording
							{
								Id = 1,
								DatabaseId = TracklogGpx.DatabaseID,
								Created = DateTime.UtcNow
							}, true);
					});
					SendTracklogServiceIntent(true, "start");
					GPSOn = true;
					TracklogPaused = false;
					_timer?.Start();
					saveFileName = null;
				}
				else
				{
					await MessageBoxShared.ShowAsync(
						"OMN can not record a tracklog unless you grant OMN access to the device location all the time. Please use Settings in Android to grant OMN 'Allow all the time' access to Location.",
						"Tracklog not recording");
				}
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// The false call stops TracklogService and sets TracklogRecording false. The partially
		/// recorded GPX is then saved and the timer is halted until ResumeTracklogAsync.
		/// </summary>
		public async Task PauseTracklogAsync()
		{
			try
			{
				SendTracklogServiceIntent(false, "stop");
				TracklogPaused = true;
				await GPXManager.SaveAsync(TracklogGpx);
				Location = null;
				GPSOn = false;
				_timer?.Stop();
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// Resuming continues the same GPX and track, but in a new segment.
		/// </summary>
		public async Task ResumeTracklogAsync()
		{
			try
			{
				var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();

				if (status != PermissionStatus.Granted)
				{
					status = await Permissions.RequestAsync<Permissions.LocationAlways>();
				}

				if (status == PermissionStatus.Granted)
				{
					var LocationServicesOn = await LocationServicesAreEnabled();
					if (!LocationServicesOn)
						return;

					// While TracklogTrkseg is null, AddTrackPoints skips its work. This keeps the
					// notifications from the trackpoint removal below from appending into the old
					// segment.
					TracklogTrkseg = null;
					ConnectToRealm();
					StopGPSService();
					_realm?.Write(() =>
					{
						// AddTrackPoints pairs Realm rows with segment points by index. The new
						// segment starts at 0, so old rows must go, or they would be copied into
						// it.
						_realm.RemoveAll<RealmTrackpoint>();
					});
					TracklogTrkseg = new trkseg();
					TracklogTrk?.trkseg?.Add(TracklogTrkseg);
					await GPXManager.SaveAsync(TracklogGpx);
					SendTracklogServiceIntent(true, "start");
					_timer?.Start();
				}
				else
				{
					await MessageBoxShared.ShowAsync(
						"OMN can not record a tracklog unless you grant OMN access to the device location all the time. Please use Settings in Android to grant OMN 'Allow all the time' access to Location.",
						"Tracklog not recording");
				}
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// Pending Realm trackpoints are flushed into the segment before the service stops and the
		/// final save. The recording row is then removed so nothing reloads this file; Realm itself
		/// stays connected.
		/// </summary>
		public async Task StopTracklogAsync()
		{
			try
			{
				await AddTrackPoints();
				SendTracklogServiceIntent(false, "stop");
				await GPXManager.SaveAsync(TracklogGpx);
				TracklogGpx = null;
				TracklogTrk = null;
				TracklogTrkseg = null;
				EmptyRealmDatabase();
				TracklogPaused = false;
				Location = null;
				GPSOn = false;
				_timer?.Stop();
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// On return to the foreground, this reopens Realm, restores the recording GPX, catches up
		/// on points recorded while away, and restarts whichever service was running.
		/// </summary>
		public async Task OnResumeAsync()
		{
			try
			{
				bool gpsOn = Preferences.Get("GPSOn", false);
				if (gpsOn || TracklogRecording)
				{
					ConnectToRealm();
					if (TracklogRecording)
						await LoadTracklogGpxAsync();

					// A null TracklogGpx here means loading failed; LoadTracklogGpxAsync has
					// already stopped the tracklog in that case.
					if (TracklogRecording && TracklogGpx == null)
						return;

					if (TracklogRecording)
						await AddTrackPoints();

					var LocationServicesOn = await LocationServicesAreEnabled();
					if (!LocationServicesOn)
						return;

					if (TracklogRecording)
					{
						// The service is stopped and started again so it picks up a permission or
						// location-services state that may have changed while the app was away.
						SendTracklogServiceIntent(false, "stop");
						var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();

						if (status != PermissionStatus.Granted)
						{
							status = await Permissions.RequestAsync<Permissions.LocationAlways>();
						}

						if (status == PermissionStatus.Granted)
						{
							SendTracklogServiceIntent(true, "start");
						}
						else
						{
							await MessageBoxShared.ShowAsync(
								"OMN can not record a tracklog unless you grant OMN access to the device location all the time. Please use Settings in Android to grant OMN 'Allow all the time' access to Location.",
								"Tracklog not recording");
						}
					}
					else if (gpsOn)
						await StartGPSAsync();

					RecordingTracklogStatusChanged?.Invoke();
				}
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// Only the foreground GPSService stops when the app is paused; a recording TracklogService
		/// keeps running.
		/// </summary>
		public async Task OnPauseAsync()
		{
			try
			{
				StopGPSService();
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// Expects Realm to be connected already, as OnResumeAsync does before calling it. It
		/// returns at once before startup completes, when not recording, or when the file, track
		/// and segment are all already loaded.
		/// </summary>
		public async Task LoadTracklogGpxAsync()
		{
			if (!StaticDataNew.StartupComplete)
				return;

			await access.WaitAsync();
			try
			{
				// Check if we are recording
				if (!TracklogRecording)
					return;

				if (TracklogGpx != null && TracklogTrk != null && TracklogTrkseg != null)
					return;

				// Load the gpx file to record to
				this.TracklogGpx = null;
				this.TracklogTrk = null;
				this.TracklogTrkseg = null;

				var connection = _realm.Find<RealmGpxRecording>(1);
				if (!string.IsNullOrEmpty(connection?.DatabaseId))
				{
					// An already open GPX is reused from GPXManager.GPXS so that two instances of
					// the same file are not edited.
					if (GPXManager.IsOpen(connection.DatabaseId))
					{
						this.TracklogGpx = GPXManager.GPXS?.First(x => x.DatabaseID == connection.DatabaseId);
					}
					else
					{
						this.TracklogGpx = await GPXManager.OpenGpxFromDbAsync(connection.DatabaseId);
					}

					// If the file cannot be opened, the recording is stopped, because there is
					// nothing to append to.
					if (this.TracklogGpx == null)
					{
						LoggingHelper.TrackEvent("Failed to LoadTracklogGpxAsync");
						await this.StopTracklogAsync();
					}

					if (this.TracklogGpx != null)
					{
						// Recording continues in the last track and last segment, and each is
						// created if the file has none, so AddTrackPoints can resume from that
						// segment's point count.
						if (this.TracklogGpx.Tracks != null && this.TracklogGpx.Tracks.Any())
						{
							this.TracklogTrk = this.TracklogGpx.Tracks.Last();
						}
						else
						{
							this.TracklogTrk = new Track { name = "Track" };
							TracklogGpx?.Tracks?.Add(TracklogTrk);
						}
					}

					if (TracklogTrk != null)
					{
						if (this.TracklogTrk.trkseg != null && this.TracklogTrk.trkseg.Any())
						{
							this.TracklogTrkseg = this.TracklogTrk.trkseg.Last();
						}
						else
						{
							this.TracklogTrkseg = new trkseg();
							this.TracklogTrk?.trkseg?.Add(TracklogTrkseg);
						}
					}

					await AddTrackPoints();
				}
				else
				{
					// With no recording row there is nothing to restore, so the Realm connection
					// and its subscriptions are released.
					DisconnectFromRealm();
				}
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
			finally
			{
				access.Release();
			}
		}

		// Every 10 seconds save the gpx file containing any new trackpoints
		private async void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				// Stopping and starting restarts the 10-second interval, so elapsed events do not
				// stack while a slow save runs.
				_timer?.Stop();
				_timer?.Start();
				await _addTrackPoint.WaitAsync();
				try
				{
					if (TracklogGpx != null)
					{
						await GPXManager.SaveAsync(TracklogGpx);
					}
				}
				finally
				{
					_addTrackPoint.Release();
				}
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// Static, so every instance shares one connection. ConnectToRealm opens it only when it is
		/// null.
		/// </summary>
		static Realm _realm;

		readonly Timer _timer;

		/// <summary>
		/// The timer fires every 10000 ms once started. It stays disabled until a tracklog starts
		/// or resumes.
		/// </summary>
		public GPSConnectionService()
		{
			_timer = new Timer
			{
				AutoReset = true,
				Enabled = false
			};
			_timer.Elapsed += TimerOnElapsed;
			_timer.Interval = 10000d;
		}

		GPSLocation _location;

		/// <summary>
		/// Opens gps.realm once and subscribes both tables. A change to RealmTrackpoint runs
		/// AddTrackPoint, and a change to RealmGPSLocation runs UpdateGPSPosition; the tokens are
		/// kept for DisconnectFromRealm.
		/// </summary>
		private void ConnectToRealm()
		{
			try
			{
				if (_realm == null)
				{
					RealmConfiguration config = new RealmConfiguration("gps.realm");

					_realm = Realm.GetInstance(config);
					_points = _realm.All<RealmTrackpoint>().SubscribeForNotifications(AddTrackPoint);
					_locations = _realm.All<RealmGPSLocation>().SubscribeForNotifications(UpdateGPSPosition);
				}
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// Only the row with key 1 is read, whatever the change set holds. The altitude comes from
		/// HeightsAccesor for the longitude and latitude, not from the Realm row.
		/// </summary>
		private async void UpdateGPSPosition(IRealmCollection<RealmGPSLocation> sender, ChangeSet changes, Exception error)
		{
			try
			{
				if (!StaticDataNew.StartupComplete)
					return;

				ConnectToRealm();
				var location = _realm.Find<RealmGPSLocation>(1);
				if (location != null)
				{
					var point = new wgs84Pt(location.Longitude, location.Latitude);
					double? height = await HeightsAccesor.GetHeight(point);
					Location = new GPSLocation(location) { Altitude = height };
				}
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// The change set is ignored; every notification runs the full catch-up in AddTrackPoints.
		/// </summary>
		private async void AddTrackPoint(IRealmCollection<RealmTrackpoint> sender, ChangeSet changes, Exception error)
		{
			if (!StaticDataNew.StartupComplete)
				return;

			await AddTrackPoints();
		}

		/// <summary>
		/// Copies the Realm rows that are not yet in the current segment into GPX waypoints. The
		/// start index is the segment's point count, so a segment with 5 points and 8 Realm rows
		/// gets rows 5, 6 and 7. This requires Realm rows and segment points to match one to one
		/// since the segment began.
		/// </summary>
		private async Task AddTrackPoints()
		{
			if (!StaticDataNew.StartupComplete)
				return;

			await _addTrackPoint.WaitAsync();
			try
			{
				if (this.TracklogGpx != null && this.TracklogTrk != null && TracklogTrkseg != null)
				{
					ConnectToRealm();
					var trackpoints = _realm.All<RealmTrackpoint>();

					// Returning here still passes through the finally block, so the semaphore is
					// released.
					if (!trackpoints.Any())
						return;

					var count = trackpoints.Count();

					for (int i = TracklogTrkseg?.TrackPoints?.Count ?? 0; i < count; i++)
					{
						var realmTrackpoint = trackpoints.ElementAt(i);
						using (var loc = new GPSLocation(realmTrackpoint))
						{
							Waypoint tmpWp = new Waypoint(TracklogTrkseg.TrackPoints, StaticSettings.DefaultTkIcon,
								loc.GridPoint.yValue, loc.GridPoint.xValue)
							{
								timeSpecified = true,
								name = $"Wp {realmTrackpoint.Count:D4}"
							};
							try
							{
								tmpWp.time = realmTrackpoint.Timestamp.UtcDateTime;
							}
							catch (Exception ex)
							{
								throw LoggingHelper.LogException(ex);
							}

							if (StaticSettings.AddAccuracyToTrackPointComment)
								tmpWp.cmt = "Accuracy: " + OMN3Core.Utils.DisplayStrings.Height(loc.Accuracy);
							TracklogTrkseg.AddWaypoint(tmpWp);
						}
					}

					// A repaint is requested whenever Realm holds rows, even if this pass added no
					// new point.
					StaticDataNew.ForceRepaint = true;
				}
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
			finally
			{
				_addTrackPoint.Release();
			}
		}

		IDisposable _locations;
		IDisposable _points;

		/// <summary>
		/// Disposes the subscriptions and the Realm, and resets _realm to null so the next
		/// ConnectToRealm reopens the database and subscribes again.
		/// </summary>
		private void DisconnectFromRealm()
		{
			try
			{
				_points?.Dispose();
				_locations?.Dispose();

				if (_realm != null)
				{
					_realm?.Dispose();
					_realm = null;
				}
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		/// <summary>
		/// Each table is cleared in its own write transaction. When Realm is not connected, each
		/// call does nothing.
		/// </summary>
		private static void EmptyRealmDatabase()
		{
			try
			{
				_realm?.Write(() =>
				{
					_realm.RemoveAll<RealmGPSLocation>();
				});
				_realm?.Write(() =>
				{
					_realm.RemoveAll<RealmGpxRecording>();
				});
				_realm?.Write(() =>
				{
					_realm.RemoveAll<RealmTrackpoint>();
				});
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}

		#endregion
	}
}
