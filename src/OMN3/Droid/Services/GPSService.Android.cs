/*
 * Holds the most accurate recent location fix and writes it to a Realm database every 250 ms.
 * PositionChangedAsync replaces the held fix only with a more accurate one. On each tick the timer
 * saves that fix to gps.realm as a RealmGPSLocation with Id 1, if it is accurate to 30 or better
 * and not at 0,0, and then clears it. A one-slot semaphore makes the two take turns on the shared
 * fix. Init starts the timer; without it, fixes are held but never saved, and Stop halts the timer
 * and drops the held fix.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using omn3Functions.Shared.Suppot.Utils;

using OMN3Core.DataObject;

using Plugin.Geolocator.Abstractions;

using Realms;

namespace OMN3.Droid.Services
{
    public static class GPSServiceCore
    {
        #region Fields

        /// <summary>
        /// One permit, so only one of PositionChangedAsync or the timer handler uses _position at a
        /// time.
        /// </summary>
        static readonly SemaphoreSlim _access = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Best fix since the last tick; null means no fix is waiting.
        /// </summary>
        static Position _position;
        static System.Timers.Timer _timer;

        #endregion


        #region Methods

        public static void Init()
        {
            try
            {
                _position = null;

                // A 250 ms interval gives at most four saves per second.
                _timer = new System.Timers.Timer { Interval = 250 };
                _timer.Elapsed += TimerOnElapsed;
                _timer.Start();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public static void Stop()
        {
            try
            {
                _timer?.Stop();
                _timer = null;
                _position = null;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public static async Task PositionChangedAsync(Position position)
        {
            await _access.WaitAsync();

            try
            {
                // ignore rubbish data
                if (position != null &&
                    (_position == null ||
                     position.Accuracy < _position?.Accuracy))
                {
                    _position = position;
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
            finally
            {
                _access.Release();
            }
        }

        /// <summary>
        /// Async void handler: an exception is logged here, as no caller observes it.
        /// </summary>
        static async void TimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            await _access.WaitAsync();

            try
            {
                // Only save if the accuracy is 30 metres or better else ignore
                if (_position != null &&
                    _position.Accuracy <= 30.0 &&
                    !(_position.Latitude == 0 &&
                     _position.Longitude == 0))
                {
                    // A Realm instance is opened and disposed on each tick, on the timer's thread.
                    var config = new RealmConfiguration("gps.realm");

                    if (config != null)
                    {
                        using (Realm realm = Realm.GetInstance(config))
                        {
                            realm?.Write(() =>
                            {
                                RealmGPSLocation mylocation = null;

                                try
                                {
                                    mylocation = new RealmGPSLocation
                                    {
                                        Id = 1,
                                        Accuracy = _position.Accuracy,
                                        Heading = _position.Heading,
                                        Latitude = _position.Latitude,
                                        Longitude = _position.Longitude,
                                        Speed = _position.Speed * 3.6,
                                        Timestamp = _position.Timestamp
                                    };
                                }
                                catch (Exception)
                                { }

                                // mylocation is null only when building it threw, and then nothing
                                // is written. Adding with update true replaces the stored object
                                // with the same key, so saves keep rewriting the single record
                                // with Id 1.
                                if (mylocation != null)
                                    realm?.Add(mylocation, true);
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                // Clearing on every tick, saved or not, restarts the accuracy comparison, so each
                // 250 ms window chooses its own best fix.
                _position = null;
                _access?.Release();
            }
        }

        #endregion
    }
}
