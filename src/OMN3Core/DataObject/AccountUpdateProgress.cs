/*
 * Carries one user's account update progress, a percent and a status text, as a mobile service
 * table row with the usual id and version columns.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System;

namespace OMN3Core.DataObject
{
    public class AccountUpdateProgress
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }

        public int UserId { get; set; }
        public float Percent { get; set; }
        public string Status { get; set; }

    }
}
