/*
 * Mobile service row describing one map type: scale, tile format and side, datum, country, zoom,
 * centimetre figures, package size and cartographer number. The lower-case property names are
 * serialized as they stand, so renaming them changes the JSON field names.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System;

namespace OMN3Core.DataObject
{
    public class MapTypesDb
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }


        public int mapTypeID { get; set; }
        public string name { get; set; }
        public float scale { get; set; }
        public int tileFormat { get; set; }
        public int mapDatum { get; set; }
        public string shortName { get; set; }
        public int countryID { get; set; }
        public float zoom { get; set; }
        public int tileSide { get; set; }
        public float cmPerPixel { get; set; }
        public int pkgSize { get; set; }
        public float cmTileSide { get; set; }
        public int cartographer { get; set; }
    }
}
