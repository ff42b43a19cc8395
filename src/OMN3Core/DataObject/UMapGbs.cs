/*
 * Mobile service row tying a Gbs byte payload to a user, a map id and a map type zoom id, with the
 * standard id and version columns.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System;

namespace OMN3Core.DataObject
{
    public class UMapGbs
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }

        public int UserId { get; set; }
        public int MapId { get; set; }

        public int MapTypeZoomId { get; set; }

        public Byte[] Gbs { get; set; }
    }
}
