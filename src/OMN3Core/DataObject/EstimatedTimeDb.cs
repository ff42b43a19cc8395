/*
 * Mobile service row holding a user's named speed, ascent and descent values. When no id was
 * passed in, the first read of Id builds one from the user id, name and current UTC ticks, so rows
 * made without an id still get one.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using OMN3.Util;
using System;

namespace OMN3Core.DataObject
{
    public class EstimatedTimeDb
    {

        string _id;

        public EstimatedTimeDb() { }

        public EstimatedTimeDb(string aName, string aId)
        {
            _id = aId;
            this.Name = aName;
        }


        public EstimatedTimeDb(string version)
        {
            this.Version = version;
        }


        [JsonProperty(PropertyName = "id")]
        public string Id
        {
            get
            {
                if (string.IsNullOrEmpty(_id))
                {
                    // Assigned through the setter so later reads return the same value; e.g. user
                    // 5 with name "Hike" gives "5-hike-" followed by the tick count, all lower
                    // case.
                    Id = (string.Format("{0}-{1}-{2}", StaticSettings.UserId, this.Name, DateTime.UtcNow.Ticks)).ToLower();
                }

                return _id;
            }
            set
            {

                _id = value;
            }
        }
        public int UserId { get; set; }
        public string Name { get; set; }
        public double Speed { get; set; }
        public double Ascent { get; set; }
        public double Descent { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }
    }

}
