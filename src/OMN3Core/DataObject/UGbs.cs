using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System;

namespace OMN3Core.DataObject
{
    /// <summary>
    /// Synced Gbs bytes for one user, keyed by map type zoom id.
    /// </summary>
    public class UGbs
    {

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }
        public int UserId { get; set; }



        /// <summary>
        /// This MapTypeZoomId is for the Gbs
        /// For the Gbd it is just MapTypeId
        /// </summary>
        public int MapTypeZoomId { get; set; }

        public Byte[] Gbs { get; set; }

         
    }
}
