/*
 * Mobile service row tying a Gbdd byte payload to a user, a map id and a map type id, with the
 * standard id and version columns.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System;

namespace OMN3Core.DataObject
{
    public class UMapGbdd
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }

        public int UserId { get; set; }
        public int MapId { get; set; }
        public int MapTypeId { get; set; }

        public Byte[] Gbdd { get; set; }
    }
}
