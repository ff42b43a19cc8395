using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN2.Grids.GPs;
using OMN3.Util;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Utils;

namespace OMN3.ViewModels
{
    /// <summary>
    /// The live figures of the stats bar on the map: the last GPS fix, the compass and the
    /// distance of the tracklog being recorded, each as the text the bar shows. UpdateUI announces
    /// them all.
    /// </summary>
    public class StatsViewModel : BaseViewModel
    {
        public static StatsViewModel SharedVM { get; } = new StatsViewModel();

        /// <summary>
        /// What a slot of the bar can show; the first entry empties the slot.
        /// </summary>
        public string[] StatsItems { get; } = new[]
        {
            "No Data / Clear",
            "Accuracy",
            "Altitude",
            "Compass Direction",
            "Direction",
            "Distance",
            "Grid Location",
            "Speed",
            "Time",
            "Vertical Accuracy"
        };

        private string _accuracy = "";
        private string _altitude = "";
        private string _verticalAccuracy = "";
        private string _speed = "";
        private string _direction = "";
        private string _gridLocation = "";
        private string _time = "";
        private double _compassDirection;

        public string Accuracy
        {
            get => _accuracy;
            private set => _accuracy = value;
        }

        public string Altitude
        {
            get => _altitude;
            private set => _altitude = value;
        }

        public string Vertical_Accuracy
        {
            get => _verticalAccuracy;
            private set => _verticalAccuracy = value;
        }

        public string Speed
        {
            get => _speed;
            private set => _speed = value;
        }

        /// <summary>
        /// The heading of travel from the GPS.
        /// </summary>
        public string Direction
        {
            get => _direction;
            private set => _direction = value;
        }

        public string Grid_Location
        {
            get => _gridLocation;
            private set => _gridLocation = value;
        }

        /// <summary>
        /// The local time of the fix.
        /// </summary>
        public string Time
        {
            get => _time;
            private set => _time = value;
        }

        /// <summary>
        /// The compass heading in degrees, set as the compass reads.
        /// </summary>
        public double CompassDirection
        {
            get => _compassDirection;
            set
            {
                if (SetProperty(ref _compassDirection, value))
                {
                    RaisePropertyChanged(nameof(CompassDirectionFormatted));
                }
            }
        }

        public string CompassDirectionFormatted => DisplayStrings.BearingDegrees(_compassDirection, true);

        /// <summary>
        /// The length of the tracklog being recorded; empty when none is.
        /// </summary>
        public async Task<string> GetDistance()
        {
            IGPSConnectionService tGps = Startup.ServiceProvider.GetService<IGPSConnectionService>();
            if (tGps == null || !tGps.TracklogRecording || tGps.TracklogTrk == null)
            {
                return "";
            }
            return DisplayStrings.Distance(await tGps.TracklogTrk.GetDistance());
        }

        /// <summary>
        /// Reads the GPS service again. With the GPS off or no fix yet the fix figures are empty.
        /// </summary>
        public void UpdateUI()
        {
            IGPSConnectionService tGps = Startup.ServiceProvider.GetService<IGPSConnectionService>();
            GPSLocation tLocation = tGps != null && tGps.GPSOn ? tGps.Location : null;

            if (tLocation == null)
            {
                Accuracy = "";
                Altitude = "";
                Vertical_Accuracy = "";
                Speed = "";
                Direction = "";
                Grid_Location = "";
                Time = "";
            }
            else
            {
                Accuracy = DisplayStrings.Height(tLocation.Accuracy);
                Altitude = DisplayStrings.Height(tLocation.Altitude);
                Vertical_Accuracy = DisplayStrings.Height(tLocation.AltitudeAccuracy);
                // The GPS service stores the speed in km/h.
                Speed = DisplayStrings.Speed(tLocation.Speed);
                Direction = DisplayStrings.BearingDegrees(tLocation.Heading, true);

                GP tPoint = tLocation.GridPoint;
                tPoint.ConvertTo(StaticSettings.Datum);
                Grid_Location = tPoint.coordinatePoint.ToString();

                Time = tLocation.Timestamp.ToLocalTime().ToString("HH:mm:ss");
            }

            // Every figure is announced, so a slot picked since the last fix shows it at once.
            foreach (var name in new[] { nameof(Accuracy), nameof(Altitude), nameof(Vertical_Accuracy), nameof(Speed), nameof(Direction), nameof(Grid_Location), nameof(Time), "Distance" })
                RaisePropertyChanged(name);
        }
    }
}
