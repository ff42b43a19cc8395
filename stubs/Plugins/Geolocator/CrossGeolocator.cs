// Stand-in for Plugin.Geolocator: the phone's geolocator, fed by a GPX file named in OMN3_GPS_REPLAY; without it no fix arrives.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }

    /// <summary>
    /// While listening, gives the next replayed point every minimumTime (1 s, a receiver's rate, when zero).
    /// The replay keeps its place across stop and start, as a walk goes on while nobody listens.
    /// Heading is always given (from the file's course, else the bearing from the previous fix).
    /// </summary>
    public sealed class GeolocatorImplementation
    {
        readonly object gate = new object();
        Timer timer;
        GpxReplay replay;
        double minimumDistance;

        public event EventHandler<PositionEventArgs> PositionChanged;

        public event EventHandler<PositionErrorEventArgs> PositionError;

        /// <summary>Metres; the replay's points are as accurate as the file says, whatever is asked.</summary>
        public double DesiredAccuracy { get; set; } = 100;

        public bool IsListening { get; private set; }

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
        {
            if (minimumTime < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(minimumTime));
            if (minimumDistance < 0)
                throw new ArgumentOutOfRangeException(nameof(minimumDistance));
            lock (gate)
            {
                if (IsListening)
                    throw new InvalidOperationException("This Geolocator is already listening");
                IsListening = true;
                this.minimumDistance = minimumDistance;
                var path = Environment.GetEnvironmentVariable("OMN3_GPS_REPLAY");
                if (!string.IsNullOrEmpty(path))
                {
                    var interval = minimumTime > TimeSpan.Zero ? minimumTime : TimeSpan.FromSeconds(1);
                    timer = new Timer(_ => Tick(path), null, interval, interval);
                }
            }
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            lock (gate)
            {
                timer?.Dispose();
                timer = null;
                IsListening = false;
            }
            return Task.FromResult(true);
        }

        void Tick(string path)
        {
            Position position = null;
            var failed = false;
            lock (gate)
            {
                if (timer == null)
                    return;
                try
                {
                    if (replay == null || replay.Path != path)
                        replay = new GpxReplay(path);
                    position = replay.Next(minimumDistance);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[Geolocator] cannot replay " + path + ": " + e.Message);
                    failed = true;
                }
                if (position == null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
            if (failed)
                PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.PositionUnavailable));
            else if (position != null)
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
        }
    }
}
