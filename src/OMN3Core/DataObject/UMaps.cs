/*
 * Data shapes for records exchanged through the Azure Mobile Services client and serialized by
 * Newtonsoft.Json: user map entries, web links, purchased maps and subscription payloads. Each
 * class maps its Id to a lowercase id and has a version property for concurrency checks. Each also
 * has a parameterless constructor for deserialization.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System;

namespace OMN3Core.DataObject
{
    public class UMaps
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// The Version attribute marks this as the concurrency token. The server supplies it, and
        /// an update with an outdated value is rejected as a conflict.
        /// </summary>
        [JsonProperty(PropertyName = "version"), Version]
        public string Version { get; set; }
        public int UserId { get; set; }
        public string MapId { get; set; }
        public int MapTypeId { get; set; }
        public DateTime PurchasedDate { get; set; }
        public string ProductName { get; set; }
        public string MapName { get; set; }
        public bool MyMaps { get; set; }
        public DateTime ExpiryDate { get; set; }
        public UMaps()
        {
        }
    }

    public class WebLinks
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "version"), Version]
        public string Version { get; set; }
        public string Url { get; set; }

        public WebLinks()
        {
        }

    }

    public class OMN3Map
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "version"), Version]
        public string Version { get; set; }
        public int ProductId { get; set; }
        public int MapDefId { get; set; }
        public int UserId { get; set; }
        public int PurchasedMapId { get; set; }
        public DateTime Purchased { get; set; }
        public string ProductName { get; set; }
        public string MapName { get; set; }
        public int MapTypeId { get; set; }
        /// <summary>
        /// Json.NET writes byte arrays as base64 strings, so Polygons travels as text.
        /// </summary>
        public byte[] Polygons { get; set; }

        public OMN3Map()
        {
        }
    }

    public class OMN3Subs
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "version"), Version]
        public string Version { get; set; }
        public string Name { get; set; }
        public byte[] SubBytes { get; set; }
        public int UserId { get; set; }
        public OMN3Subs()
        {
        }
    }
}
