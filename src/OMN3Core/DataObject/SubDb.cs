/*
 * Mobile service row holding a user's named SubBytes payload. The id is generated on first read
 * from user id, name and UTC ticks, lower-cased, unless already set; the setter stores it so
 * repeat reads match.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using OMN3.Util;
using System;

namespace OMN3Core.DataObject
{
    public class SubDb
    {
        string _id;

        public SubDb() { }

        /// <summary>
        /// Sets only the version; Name stays null, which the id format renders as an empty segment.
        /// </summary>
        public SubDb(string version)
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
                    Id = (string.Format("{0}-{1}-{2}", StaticSettings.UserId, this.Name, DateTime.UtcNow.Ticks)).ToLower();
                }

                return _id;
            }
            set
            {

                _id = value;
            }
        }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }

        public string Name { get; set; }
        public int UserId { get; set; }

        public Byte[] SubBytes { get; set; }



    }

}
