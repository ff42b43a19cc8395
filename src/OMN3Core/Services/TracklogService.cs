/*
 * Runs a foreground Android service, in its own process, that records GPS trackpoints into the
 * Realm file gps.realm. OnCreate takes a partial wake lock, initialises GPSServiceCore and starts
 * geolocator listening; each start intent reads the recording intervals and posts the foreground
 * notification again. PositionChanged forwards fixes with accuracy up to 100 to GPSServiceCore and
 * keeps the best fix at 30 or better, starting a one-second timer. When the timer fires,
 * SaveTrackpointToDatabase stores that fix only if the time or distance rule allows it, then
 * updates the notification text. A static semaphore keeps the position handler and the timer
 * handler from running together, since both read and reset the shared position fields.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using OMN3.Droid;
using OMN3.Droid.Services;
using OMN3Core.DataObject;
using omn3Functions.Shared.Suppot.Utils;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Realms;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;
using Xamarin.Essentials;
using Android.Widget;

[assembly: Android.App.PermissionAttribute(Name = "signature", ProtectionLevel = Android.Content.PM.Protection.Signature)]

namespace OMN3Core.Services
{
    [Service(Name = "com.melvatra.omn3.tracklogservice", Permission = "signature", Process = "com.melvatra.servicetest.tracklogservice_process", Exported = true)]
    public class TracklogService : Service
    {
        /// <summary>
        /// Recording interval in seconds from the last intent; starts at -1 so that the first value
        /// received counts as a change and shows the toast.
        /// </summary>
        private double _seconds = -1;
        /// <summary>
        /// Minimum distance in metres between saved trackpoints; starts at -1 for the same reason.
        /// </summary>
        private double _metres = -1;
        /// <summary>
        /// Rebuilt by OnStartCommand and reused by SaveTrackpointToDatabase to change the
        /// notification text.
        /// </summary>
        private static NotificationCompat.Builder _builder;
        private static readonly int NOTIFICATION_ID = 1000;
        private static readonly string CHANNEL_ID = "location_notification";
        private NotificationManagerCompat _notificationManager;
        /// <summary>
        /// Partial wake lock held from OnCreate to OnDestroy, keeping the CPU running while the
        /// screen is off.
        /// </summary>
        private PowerManager.WakeLock wakeLock;
        /// <summary>
        /// One-shot delay: started by the first accurate fix, then stopped by its own handler after
        /// one save attempt.
        /// </summary>
        private Timer _accurateTimer;
        /// <summary>
        /// Last fix accepted by PositionChanged, used to drop repeated fixes that carry the same
        /// timestamp.
        /// </summary>
        private Position _lastPosition;
        /// <summary>
        /// Fix with the lowest accuracy value seen since the timer was started; the timer handler
        /// saves it and then clears it.
        /// </summary>
        private Position _accuratePosition;
        /// <summary>
        /// True while the timer is pending, so later fixes only improve _accuratePosition instead
        /// of starting the timer again.
        /// </summary>
        private bool _accuratePositionSave;
        /// <summary>
        /// Serialises PositionChanged and AccurateTimerOnElapsed; both are async void and could
        /// otherwise overlap.
        /// </summary>
        private static readonly SemaphoreSlim _access = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Last fix actually saved; CheckTime and CheckDistance measure from it, and when it is
        /// null both return true.
        /// </summary>
        private Position _lastTrackPoint;

        public override StartCommandResult OnStartCommand(Android.Content.Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                // A null intent returns before the notification is posted and before
                // StartForeground is called.
                if (intent == null)
                {
                    return StartCommandResult.RedeliverIntent;
                }

                var action = intent?.GetStringExtra("action");
                // Defaults apply when the extras are missing: 5 metres and 30 seconds.
                var metres = intent.GetIntExtra("RecordPointEveryXMetres", 5);
                var seconds = intent.GetIntExtra("RecordPointEveryXSeconds", 30);

                // A start action clears the three positions, so the first qualifying fix of a new
                // track is saved whatever the intervals.
                if (string.Compare(action, "start") == 0)
                {
                    _lastTrackPoint = null;
                    _lastPosition = null;
                    _accuratePosition = null;
                }

                // The toast appears only when a setting changes, e.g. the first intent with 30 s
                // and 5 m, since both fields start at -1.
                if (seconds != _seconds || _metres != metres)
                {
                    _seconds = seconds;
                    _metres = metres;
                    ShowSettingsToast();
                }

                // Clears the pending flag so the next accurate fix starts the timer again.
                _accuratePositionSave = false;

                CreateNotificationChannel();

                var notificationIntent = new Intent(this, typeof(MainActivity)); // This is the activity to be shown when clicked  
                notificationIntent.AddFlags(ActivityFlags.ClearTop);
                notificationIntent.AddFlags(ActivityFlags.SingleTop);
                // From Android 12 (API level S) a pending intent must state its mutability, so
                // Immutable is passed there and no flag on older versions.
                var pendingFlags = (Build.VERSION.SdkInt >= BuildVersionCodes.S) ? PendingIntentFlags.Immutable : 0;
                var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, pendingFlags);

                _builder = new NotificationCompat.Builder(this, CHANNEL_ID)
                    .SetAutoCancel(false)
                    .SetContentIntent(pendingIntent)
                    .SetContentTitle("GPS Location")
                    .SetSmallIcon(Resource.Drawable.GPSlockedIcon)
                    .SetPriority(NotificationCompat.PriorityHigh)
                    .SetVisibility(NotificationCompat.VisibilityPublic);

                _notificationManager = NotificationManagerCompat.From(this);

                var notification = _builder.Build();
                _notificationManager.Notify(NOTIFICATION_ID, notification);

                // The same ID as the Notify call above, so the later Notify calls in
                // SaveTrackpointToDatabase update this foreground notification's text.
                StartForeground(NOTIFICATION_ID, notification);

                return StartCommandResult.RedeliverIntent;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public override async void OnCreate()
        {
            try
            {
                base.OnCreate();

                // Created disabled with a one-second interval; PositionChanged starts it.
                _accurateTimer = new Timer()
                {
                    Enabled = false,
                    Interval = 1000
                };

                _accurateTimer.Elapsed += AccurateTimerOnElapsed;

                // Releases any lock already held before a new one is created.
                wakeLock?.Release();

                var pm = (PowerManager)GetSystemService(Context.PowerService);

                // PackageName serves as the wake lock tag; if the power service is unavailable no
                // lock is taken.
                wakeLock = pm?.NewWakeLock(WakeLockFlags.Partial, PackageName);

                wakeLock?.Acquire();

                GPSServiceCore.Init();

                await StartListeningAsync();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public override Android.OS.IBinder OnBind(Android.Content.Intent intent)
        {
            return null;
        }

        public override async void OnDestroy()
        {
            try
            {
                await StopListeningAsync();

                GPSServiceCore.Stop();
                wakeLock?.Release();
                wakeLock = null;

                // CancelAll removes every notification of the app, not only the tracklog one.
                _notificationManager?.CancelAll();

                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    StopForeground(StopForegroundFlags.Remove);
                }

                StopSelf();
                base.OnDestroy();

                // Below API 26 (Oreo) the service broadcasts this restart action after it has shut
                // down.
                if ((int)Build.VERSION.SdkInt < 26)
                {
                    var restartService = new Intent("com.melvatra.omn3.RESTARTSERVICE");
                    SendBroadcast(restartService);
                }

            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void CreateNotificationChannel()
        {
            try
            {
                // Notification channels exist from Android 8.0 (API 26); older versions skip this
                // step.
                if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                {
                    return;
                }

                var name = "OMNTracklogService";
                var descriptionText = "OMN tracklog service";
                // On API 26 and above the channel's Low importance governs, while the builder's
                // PriorityHigh applies only on older versions.
                var channel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.Low) { Description = descriptionText, };

                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                if (notificationManager != null)
                {
                    notificationManager.CreateNotificationChannel(channel);
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private async Task StartListeningAsync()
        {
            try
            {
                // Returns without attaching handlers if the geolocator is already listening, so
                // the handlers are attached once.
                if (CrossGeolocator.Current.IsListening)
                {
                    return;
                }

                await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(1), 0, true);

                CrossGeolocator.Current.PositionChanged += PositionChanged;
                CrossGeolocator.Current.PositionError += PositionError;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private async void PositionChanged(object sender, PositionEventArgs e)
        {
            // Waits while the timer handler runs, so _accuratePosition is not replaced in the
            // middle of a save.
            await _access.WaitAsync();

            try
            {
                var position = e.Position;

                // A fix whose timestamp matches the previous accepted fix is ignored.
                if (_lastPosition is Position && position.Timestamp == _lastPosition.Timestamp)
                {
                    return;
                }

                // Accuracy is a radius in metres; fixes worse than 100 are dropped and not even
                // forwarded.
                if (position is null || position.Accuracy > 100)
                {
                    return;
                }

                _lastPosition = position;

                // Fixes with accuracy up to 100 reach GPSServiceCore; only those at 30 or better
                // can become trackpoints.
                await GPSServiceCore.PositionChangedAsync(position);

                if (position.Accuracy > 30)
                {
                    return;
                }

                // Keeps the smaller accuracy value, e.g. 12 replaces 20, but 25 does not replace
                // 12.
                if (_accuratePosition is null || position.Accuracy < _accuratePosition?.Accuracy)
                {
                    _accuratePosition = position;
                }

                // The timer is already pending; the improved fix will be saved when it fires.
                if (_accuratePositionSave)
                {
                    return;
                }

                _accuratePositionSave = true;

                _accurateTimer.Start();
                return;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            finally
            {
                _access.Release();
            }
        }

        private async void AccurateTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            await _access.WaitAsync();

            try
            {
                // Saves the best fix gathered during the last second; an exception here is logged
                // and not thrown on.
                await SaveTrackpointToDatabase(_accuratePosition);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }
            finally
            {
                // Clearing the state and stopping the timer lets the next accurate fix open a
                // fresh one-second window, whether or not the save succeeded.
                _accuratePosition = null;
                _accuratePositionSave = false;
                _accurateTimer.Stop();

                _access.Release();
            }
        }

        private void ShowSettingsToast()
        {
            // A zero setting is left out of the message, e.g. seconds 0 and metres 5 gives
            // "Recording every 5 metres."
            if (_seconds != 0 && _metres != 0)
            {
                Toast.MakeText(this, $"Recording every {_seconds} seconds or every {_metres} metres.", ToastLength.Short)?.Show();
            }
            else
            {
                if (_seconds == 0)
                {
                    Toast.MakeText(this, $"Recording every {_metres} metres.", ToastLength.Short)?.Show();
                }
                else
                {
                    if (_metres == 0)
                    {
                        Toast.MakeText(this, $"Recording every {_seconds} seconds.", ToastLength.Short)?.Show();
                    }
                }
            }
        }

        private async Task SaveTrackpointToDatabase(Position position)
        {
            try
            {
                if (position is null)
                {
                    return;
                }

                // Fixes within 0.001 degrees of latitude 0 and longitude 0 are not saved.
                if (Math.Abs(position.Latitude) < 0.001 && Math.Abs(position.Longitude) < 0.001)
                {
                    return;
                }

                // With both limits set, passing either one is enough: with 30 s and 5 m, a fix 31
                // s later is saved even if it is only 2 m away. With one limit set, only that one
                // applies; with neither above zero, every fix passes.
                if (_metres > 0 && _seconds > 0)
                {
                    if (!CheckDistance(position) && !CheckTime(position))
                    {
                        return;
                    }
                }
                else
                {
                    if (_seconds > 0)
                    {
                        if (!CheckTime(position))
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (_metres > 0)
                        {
                            if (!CheckDistance(position))
                            {
                                return;
                            }
                        }
                    }
                }


                // Set before the write, so the next interval is measured from this fix even if the
                // write fails.
                _lastTrackPoint = position;

                var _realmconfiguration = new RealmConfiguration("gps.realm");

                using (var realm = await Realm.GetInstanceAsync(_realmconfiguration))
                {
                    // The new number is the stored total plus one and is used both as Count and in
                    // the name, e.g. 41 stored points give "waypoint 42".
                    var count = realm.All<RealmTrackpoint>().Count() + 1;

                    realm.Write(() =>
                    {
                        // The false argument adds the object without update mode, so no existing
                        // object is overwritten.
                        realm?.Add(new RealmTrackpoint()
                        {
                            Name = string.Format("waypoint {0}", count),
                            Count = count,
                            Accuracy = position.Accuracy,
                            Heading = position.Heading,
                            Latitude = position.Latitude,
                            Longitude = position.Longitude,
                            Speed = position.Speed,
                            Timestamp = position.Timestamp
                        }, false);
                    });

                    // Updates the foreground notification; the f5 format prints coordinates with
                    // five decimals.
                    _builder.SetContentText(string.Format("Trackpoint {0} recorded at lat: {1:f5} lon: {2:f5}.", count, position.Latitude, position.Longitude));
                    _notificationManager.Notify(NOTIFICATION_ID, _builder.Build());
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private bool CheckTime(Position position)
        {
            try
            {
                if (_lastTrackPoint is null)
                {
                    return true;
                }

                long overalldiff = (long)(position.Timestamp.Ticks - _lastTrackPoint.Timestamp.Ticks);
                // Ticks are divided as long integers before conversion to double, so seconds are
                // whole: 30.9 s becomes 30 and does not exceed a 30 s interval.
                double sec = overalldiff / TimeSpan.TicksPerSecond;

                return sec > _seconds;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private bool CheckDistance(Position position)
        {
            try
            {
                if (_lastTrackPoint is null)
                {
                    return true;
                }

                // Xamarin.Essentials returns kilometres, which are converted to metres; the
                // distance must be strictly greater than _metres.
                var haversinedistance = Location.CalculateDistance(_lastTrackPoint.Latitude, _lastTrackPoint.Longitude, position.Latitude, position.Longitude, DistanceUnits.Kilometers) * 1000;

                return haversinedistance > _metres;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void PositionError(object sender, PositionErrorEventArgs e)
        {
            try
            {
                LoggingHelper.TrackEvent("Position error " + e.Error.ToString());
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private async Task StopListeningAsync()
        {
            try
            {
                // Handlers are attached only while listening, so when not listening there is
                // nothing to detach.
                if (!CrossGeolocator.Current.IsListening)
                {
                    return;
                }

                await CrossGeolocator.Current.StopListeningAsync();

                CrossGeolocator.Current.PositionChanged -= PositionChanged;
                CrossGeolocator.Current.PositionError -= PositionError;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
    }
}
