/*
 * Stores a GPS point in a Realm database under an integer primary key, with a name and the same
 * fix fields that GPSLocation copies. Altitude is a plain double here, so GPSLocation treats
 * Double.MinValue in it as no altitude. The Preserve attribute keeps every member from being
 * removed by the linker.
 */
using System;
using OMN3.Map;
using Realms;

namespace OMN3Core.DataObject
{
    [Preserve(AllMembers = true, Conditional = false)]
    public class RealmGPSLocation : RealmObject
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; } //Name of Point
        public double Accuracy { get; set; }
        public double Altitude { get; set; }
        public double Heading { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Speed { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public double AltitudeAccuracy { get; set; }
    }
}
