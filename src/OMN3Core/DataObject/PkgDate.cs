using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace OMN3Core.DataObject
{
    /// <summary>
    /// Gba date
    /// </summary>
    public class PkgDateGba
    {
        /// <summary>
        /// Synced date and Gba bytes for one map type.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }
        public int MapTypeId { get; set; }
        public DateTime Date { get; set; }

        public Byte[] Gba { get; set; }


    }



    /// <summary>
    /// Gbd date
    /// </summary>
    public class PkgDateGbd
    {
        /// <summary>
        /// Synced date and Gbd bytes for one map type.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }
        public int MapTypeId { get; set; }
        public DateTime Date { get; set; }

        public Byte[] Gbd { get; set; }

    }



    /// <summary>
    /// Gbs date
    /// </summary>
    public class PkgDateGbs
    {
        /// <summary>
        /// Synced date and Gbs bytes for one map type.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }


        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }
        /// <summary>
        /// from mapDb is mapTypeId for Gbs
        /// </summary>
        public int MapTypeId { get; set; }
        public DateTime Date { get; set; }

        public Byte[] Gbs { get; set; }

    }



    /// <summary>
    /// Gba date
    /// </summary>
    public class PkgDateZoomGba
    {
        /// <summary>
        /// Synced date and Gba bytes keyed by map type zoom id rather than map type id.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }


        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }



        /// <summary>
        /// From mapDb  is MapTypeZoomId for Gba
        /// </summary>
        public int MapTypeZoomId { get; set; }
        public DateTime Date { get; set; }

        public Byte[] Gba { get; set; }

    }



    /// <summary>
    /// PkgDateZoomGbs
    /// </summary>
    public class PkgDateZoomGbs
    {
        /// <summary>
        /// Synced date and Gbs bytes keyed by map type zoom id.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }


        /// <summary>
        /// From mapDb  is MapTypeZoomId for Gbs
        ///  with MapTypeZoomId below offset is base MapType 
        /// </summary>
        public int MapTypeZoomId { get; set; }
        public DateTime Date { get; set; }

        public Byte[] Gbs { get; set; }

    }
 
 

    /// <summary>
    /// PkgDateZoomGbsMerge
    /// </summary>
    public class PkgDateZoomGbsMerge
    {
        /// <summary>
        /// Synced date and merged Gbs bytes keyed by map type zoom id.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }


        /// <summary>
        /// From mapDb  is MapTypeZoomId for Gbs
        ///  with MapTypeZoomId below offset is base MapType 
        /// </summary>
        public int MapTypeZoomId { get; set; }
        public DateTime Date { get; set; }

        public Byte[] GbsMerge { get; set; }

    }
}
