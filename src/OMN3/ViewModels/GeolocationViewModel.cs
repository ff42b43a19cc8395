/*
 * Drives the map's GPS button by combining the GPS service's on/off flag, fix accuracy and a saved
 * Centred flag into one of five states, which pick the icon name and decide what a tap does. The
 * GPS service is resolved once in the constructor, and its location and tracklog events trigger
 * icon refreshes, recentring and map repaints. Centred is kept in Preferences, so it survives
 * restarts. Tracklog start, pause, resume and stop forward to the service, refresh any open window
 * and the stats view, raise the IconName change, set a repaint flag on StaticDataNew and log to
 * analytics.
 */
using System;
using System.Collections.Generic;
using OMN3.Utils;
using Xamarin.Essentials;
using OMN3Core.Interfaces;
using OMN3Core.Interfaces.CoreWindows;
using OMN2.Grids.GPs;
using System.Threading.Tasks;
using omn3Functions.Shared.Suppot.Utils;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.DependencyInjection;

namespace OMN3.ViewModels
{
	public class GeolocationViewModel : BaseViewModel
	{
		#region Private Members

		/// <summary>
		/// Resolved in the constructor and then read by every state getter; Status and
		/// TracklogStatus use it without a null check, so the service must be registered.
		/// </summary>
		IGPSConnectionService _gpsConnectionService;
		

		#endregion


		#region Constructor

		/// <summary>
		/// Subscribes to the service events so that location fixes and tracklog changes reach this
		/// view model; any failure is logged and rethrown.
		/// </summary>
		public GeolocationViewModel()
		{
			try
			{
				_gpsConnectionService = Startup.ServiceProvider.GetService<IGPSConnectionService>();

				_gpsConnectionService.LocationChanged += LocationUpdated;

				_gpsConnectionService.RecordingTracklogStatusChanged += GpsConnectionServiceOnRecordingTracklogStatusChanged;
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}



		/// <summary>
		/// Tracklog state picks between the plain and Tracklog icon variants, so the icon is
		/// refreshed and a full repaint is requested.
		/// </summary>
		public void GpsConnectionServiceOnRecordingTracklogStatusChanged()
		{
			NotifyPropertyChanged(nameof(IconName));

			StaticDataNew.ForceRepaint = true;
		}



		#endregion

		#region Public Properties
		/// <summary>
		/// Stored in Preferences under the key "Centred" and false if never set; the setter
		/// refreshes the icon because centred and not-centred states use different icons.
		/// </summary>
		public bool Centred
		{
			get
			{
				return Preferences.Get(nameof(Centred), false);
			}

			set
			{
				try
				{
					Preferences.Set(nameof(Centred), value);

					NotifyPropertyChanged(nameof(IconName));
				}
				catch (Exception ex)
				{
					throw LoggingHelper.LogException(ex);
				}


			}
		}


		/// <summary>
		/// True only when a location exists and its accuracy is under 10; with a null service or
		/// location the lifted comparison gives false, so a missing fix counts as delayed.
		/// </summary>
		bool AccurateLocation
		{
			get
			{
				return _gpsConnectionService?.Location?.Accuracy < 10;
			}
		}


		/// <summary>
		/// GPS off is checked first and wins regardless of Centred; otherwise Centred and accuracy
		/// give four combinations, for example centred with accuracy 25 gives OnDelayedCentred.
		/// </summary>
		GeolocationStatus Status
		{
			get
			{
				if (!_gpsConnectionService.GPSOn)
				{
					return GeolocationStatus.Off;
				}

				if (Centred)
				{
					if (!AccurateLocation)
					{
						return GeolocationStatus.OnDelayedCentred;
					}
					return GeolocationStatus.OnCentred;
				}

				if (!AccurateLocation)
				{
					return GeolocationStatus.OnDelayedNotCentred;
				}

				return GeolocationStatus.OnNotCentred;
			}
		}



		/// <summary>
		/// Recording is tested before Paused, so if the service reports both, Recording wins;
		/// neither flag means Stopped.
		/// </summary>
		public TracklogStatus TracklogStatus
		{
			get
			{
				if (_gpsConnectionService.TracklogRecording)
				{
					return ViewModels.TracklogStatus.Recording;
				}

				if (_gpsConnectionService.TracklogPaused)
				{
					return ViewModels.TracklogStatus.Paused;
				}


				return ViewModels.TracklogStatus.Stopped;
			}
		}


		/// <summary>
		/// The trailing return is reached only for an enum value that none of the cases match.
		/// </summary>
		public List<string> TracklogMenuItems
		{
			get
			{
				try
				{
					switch (TracklogStatus)
					{
						case TracklogStatus.Stopped:
							return new List<string> { "Start Tracklog" };

						case TracklogStatus.Paused:
							return new List<string> { "Resume Tracklog", "Stop Tracklog" };

						case TracklogStatus.Recording:
							return new List<string> { "Pause Tracklog", "Stop Tracklog" };
					}


					return new List<string> { "Start Tracklog" };

				}
				catch (Exception ex)
				{
					throw LoggingHelper.LogException(ex);
				}
			}
		}


		/// <summary>
		/// True for either delayed state, that is GPS on without a fix under the accuracy limit.
		/// </summary>
		bool SignalDelayed
		{
			get
			{
				return Status == GeolocationStatus.OnDelayedCentred || Status == GeolocationStatus.OnDelayedNotCentred;
			}
		}



		public string IconName
		{
			get
			{
				try
				{

					// Starts as GpsOff so an unmatched state still yields an icon; a paused
					// tracklog also selects the Tracklog variant, for example OnDelayedNotCentred
					// while paused gives RecenterTracklogOrange.
					string iconName = "GpsOff";

					switch (Status)
					{
						case GeolocationStatus.OnCentred:
							if (TracklogStatus != TracklogStatus.Stopped)
							{
								iconName = "GpsOnTracklogGreen";
							}
							else
							{
								iconName = "GpsOnGreen";
							}
							break;

						case GeolocationStatus.OnNotCentred:
							if (TracklogStatus != TracklogStatus.Stopped)
							{
								iconName = "RecenterTracklogGreen";
							}
							else
							{
								iconName = "RecenterGreen";
							}
							break;

						case GeolocationStatus.OnDelayedCentred:
							if (TracklogStatus != TracklogStatus.Stopped)
							{
								iconName = "GpsOnTracklogOrange";
							}
							else
							{
								iconName = "GpsOnOrange";
							}
							break;

						case GeolocationStatus.OnDelayedNotCentred:
							if (TracklogStatus != TracklogStatus.Stopped)
							{
								iconName = "RecenterTracklogOrange";
							}
							else
							{
								iconName = "RecenterOrange";
							}
							break;

						case GeolocationStatus.Off:
							if (TracklogStatus != TracklogStatus.Stopped)
							{
								//This should not happen !
								iconName = "GpsOffTracklog"; 
							}
							else
							{
								iconName = "GpsOff";
							}
							break;

					}

					return iconName;
				}
				catch (Exception ex)
				{
					throw LoggingHelper.LogException(ex);
				}
			}
		}


		#endregion



		public void UserMovedMap()
		{
			try
			{
				// Leaves follow mode: with Centred false, LocationUpdated stops recentring the
				// map.
				Centred = false;

				NotifyPropertyChanged(nameof(IconName));
			}
			catch (Exception ex)
			{
				throw LoggingHelper.LogException(ex);
			}
		}



		#region Exposed Commands

		/// <summary>
		/// Status is evaluated once in the switch, so setting Centred inside a branch does not fall
		/// into another case; each tap moves Off to centred, centred to not centred, and not
		/// centred back to centred.
		/// </summary>
		public async Task ExecuteLocationUpdateCommand()
		{

			try
			{
				switch (Status)
				{

					case GeolocationStatus.Off:
						{

							await _gpsConnectionService.StartGPSAsync();

							//When off FIRST click put it on centred
							Centred = true;

							break;
						}

					case GeolocationStatus.OnCentred:
					case GeolocationStatus.OnDelayedCentred:
						{
							//If not recording then turn off
							if (TracklogStatus != TracklogStatus.Recording)
							{
								// GPS stays on while a tracklog is recording, so the track keeps
								// receiving fixes; in that case only centring is dropped.
								await _gpsConnectionService.StopGPSAsync();

								StatsViewModel.SharedVM?.UpdateUI();
							}

							//When On and CENTRED then turn to NOT Centred
							Centred = false;

							break;
						}

					case GeolocationStatus.OnNotCentred:
					case GeolocationStatus.OnDelayedNotCentred:
						{
							//Make sure we have a location before centreing
							if (_gpsConnectionService.Location != null && _gpsConnectionService.Location.GridPoint != null)
							{
								// Arguments go in yValue, xValue order, the same order
								// LocationUpdated uses; without a grid point the map is left where
								// it is but Centred is still set.
								await StaticDataNew.Map.SetCentre(new GPGrid_WGS84(_gpsConnectionService.Location.GridPoint.yValue, _gpsConnectionService.Location.GridPoint.xValue), false);
							}

							Centred = true;
							break;
						}
				}

				NotifyPropertyChanged(nameof(IconName));

				StaticDataNew.ForceRepaint = true;


			}
			catch (Exception ex)
			{
				Analytics.TrackEvent("GeolocationViewModel->ExecuteLocationUpdateCommand : Exception " + ex.Message);

				throw LoggingHelper.LogException(ex);
			}
		}

		#endregion





		/// <summary>
		/// Event handler, so it is async void: exceptions rethrown here have no Task for the
		/// service to observe.
		/// </summary>
		private async void LocationUpdated()
		{
			try
			{
				//No grid point so ignore the update
				if (_gpsConnectionService?.Location?.GridPoint == null)
				{
					return;
				}

				// Follow mode: the map recentres on each fix while Centred is true.
				if (Centred)
				{
					await StaticDataNew.Map.SetCentre(new GPGrid_WGS84(_gpsConnectionService.Location.GridPoint.yValue, _gpsConnectionService.Location.GridPoint.xValue), false);
				}


				NotifyPropertyChanged(nameof(IconName));

				StatsViewModel.SharedVM?.UpdateUI();

				// Location updates set this repaint flag rather than ForceRepaint, which the
				// state-changing actions use.
				StaticDataNew.ForceRepaintNoForceRedraw = true;

			}
			catch (Exception ex)
			{
				Analytics.TrackEvent("GeolocationViewModel->LocationUpdated : Exception " + ex.Message);

				throw LoggingHelper.LogException(ex);
			}
		}






		/// <summary>
		/// The end event is tracked only when no exception occurs, since the catch rethrows.
		/// </summary>
		public async Task TracklogStartAsync()
		{
			try
			{
				Analytics.TrackEvent("GeolocationViewModel->TracklogStart : Start");

				await _gpsConnectionService.StartTracklogAsync();

				//Refresh the winddow if one is open
				Startup.ServiceProvider.GetService<IOpenWindow>().Refresh();

				StatsViewModel.SharedVM?.UpdateUI();

				//When recording centre mater what the map status is
				Centred = true;

				NotifyPropertyChanged(nameof(IconName));

				StaticDataNew.ForceRepaint = true;
			}
			catch (Exception ex)
			{
				Analytics.TrackEvent("GeolocationViewModel->TracklogStart : Exception " + ex.Message);

				throw LoggingHelper.LogException(ex);
			}

			Analytics.TrackEvent("GeolocationViewModel->TracklogStart : End");
		}


		public async Task TracklogPauseAsync()
		{
			// The start event is tracked before the try, so it is logged even if pausing fails;
			// unlike start and resume, pause leaves Centred unchanged.
			Analytics.TrackEvent("GeolocationViewModel->TracklogPause : Start");

			try
			{
				await _gpsConnectionService.PauseTracklogAsync();

				//Refresh the window if one is open
				Startup.ServiceProvider.GetService<OMN3Core.Interfaces.CoreWindows.IOpenWindow>().Refresh();

				StatsViewModel.SharedVM?.UpdateUI();

				NotifyPropertyChanged(nameof(IconName));

				StaticDataNew.ForceRepaint = true;
			}
			catch (Exception ex)
			{
				Analytics.TrackEvent("GeolocationViewModel->TracklogPause : Exception " + ex.Message);

				throw LoggingHelper.LogException(ex);
			}

			Analytics.TrackEvent("GeolocationViewModel->TracklogPause : End");
		}

		public async Task TracklogResumeAsync()
		{
			Analytics.TrackEvent("GeolocationViewModel->TracklogResume : Start");

			try
			{
				await _gpsConnectionService.ResumeTracklogAsync();

				//Refresh the winddow if one is open
				Startup.ServiceProvider.GetService<IOpenWindow>().Refresh();

				StatsViewModel.SharedVM?.UpdateUI();

				//When recording centre mater what the map status is
				Centred = true;

				NotifyPropertyChanged(nameof(IconName));

				StaticDataNew.ForceRepaint = true;
			}
			catch (Exception ex)
			{
				Analytics.TrackEvent("GeolocationViewModel->TracklogResume : Exception " + ex.Message);

				throw LoggingHelper.LogException(ex);
			}

			Analytics.TrackEvent("GeolocationViewModel->TracklogResume : End");
		}


		/// <summary>
		/// Stop changes neither Centred nor the GPS state; the icon loses its Tracklog variant once
		/// the service reports neither recording nor paused.
		/// </summary>
		public async Task TracklogStopAsync()
		{
			Analytics.TrackEvent("GeolocationViewModel->TracklogStop : Start");

			try
			{
				await _gpsConnectionService.StopTracklogAsync();

				//Refresh the winddow if one is open
				Startup.ServiceProvider.GetService<IOpenWindow>().Refresh();

				StatsViewModel.SharedVM?.UpdateUI();

				NotifyPropertyChanged(nameof(IconName));

				StaticDataNew.ForceRepaint = true;
			}
			catch (Exception ex)
			{
				Analytics.TrackEvent("GeolocationViewModel->TracklogStop : Exception " + ex.Message);

				throw LoggingHelper.LogException(ex);
			}

			Analytics.TrackEvent("GeolocationViewModel->TracklogStop : End");
		}
	}
}
