/*
 * Mobile service table row for a cartographer, holding its name, license text and logo image bytes
 * beside the standard id and version columns.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System;

namespace OMN3Core.DataObject
{
    public class CartographerDb
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }
        public string Name { get; set; }
        public string LicenseText { get; set; }
        public Byte[] Logo { get; set; }
    }
}
