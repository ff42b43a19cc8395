/*
 * Mobile service row holding a user's GPX file bytes under a folder and file name. Unless an id is
 * passed to the constructor, the first read of Id builds one from the user id, folder, file name
 * and current UTC ticks and stores it for later reads.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using OMN3.Util;
using OMN3Core.Utils;
using System;

namespace OMN3Core.DataObject
{
    public class GpxDb
    {

        string _id;


        public GpxDb() { }

        public GpxDb(string fileName, string folder, string aId)
        {
            _id = aId;
            this.FileName = fileName;
            this.Folder = folder;
        }

        public GpxDb(string fileName, string folder)
        {
            this.FileName = fileName;
            this.Folder = folder;
        }

        public GpxDb(string version)
        {
            this.Version = version;
        }

        [JsonProperty(PropertyName = "id")]
        public string Id
        {
            get
            {
                if(string.IsNullOrEmpty(_id))
                {
                    string folder = string.IsNullOrEmpty(this.Folder) ? "" : this.Folder;
                    string fileName = string.IsNullOrEmpty(this.FileName) ? "" : this.FileName;
                    // A null or empty folder becomes an empty segment; e.g. user 3, folder "Trips"
                    // and file "Walk.GPX" give "3-trips-walk.gpx-" plus the tick count,
                    // lower-cased.
                    Id = (string.Format("{0}-{1}-{2}-{3}", StaticSettings.UserId, folder, this.FileName, DateTime.UtcNow.Ticks)).ToLower();
                }

                return _id;
            }
            set {

                _id = value;
            }
        }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }
        public int UserId { get; set; }
        public string Folder { get; set; }
        public string FileName { get; set; }
        public Byte[] GpxBytes { get; set; }
    }
}
