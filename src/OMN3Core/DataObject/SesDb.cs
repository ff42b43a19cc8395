/*
 * Mobile service row holding a user's named session bytes. When no id is set, reading Id builds
 * one from the user id, name and UTC ticks and stores it, so later reads agree.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using OMN3.Util;
using System;

namespace OMN3Core.DataObject
{
    public class SesDb
    {
        string _id;

        /// <summary>
        /// Set to empty
        /// </summary>
        public SesDb()
        {
           // blank string need if blanl string not sent version is left in db
            Name = "";
        }

        /// <summary>
        /// Leaves Name null; string.Format renders null as empty, so a generated id looks like
        /// "5--" followed by the ticks.
        /// </summary>
        public SesDb(string version)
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

              _id=value;
            }
        }

        [Version]

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        public string Name { get; set; }
        public int UserId { get; set; }

        public Byte[] SesBytes { get; set; }

    }
}
