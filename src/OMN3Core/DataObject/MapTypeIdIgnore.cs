/*
 * Mobile service row holding a single map type id alongside the standard id and version columns.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System;

namespace OMN3Core.DataObject
{
    public class MapTypeIdIgnore
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }
        public int MapTypeId { get; set; }
    }
}
