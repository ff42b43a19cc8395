/*
 * Mobile service row describing a gazetteer entry: a match string, a URL, and two integer figures,
 * Size and Compressed, with id and version columns.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System;

namespace OMN3Core.DataObject
{
    public class GazetteerDb
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }

        public string Match { get; set; }
        public string Url { get; set; }
        public int Size { get; set; }
        public int Compressed { get; set; }

    }
}
