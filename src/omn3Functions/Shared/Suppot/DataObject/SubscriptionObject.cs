using System;
using System.Text;
using Newtonsoft.Json;

namespace omn3Functions.Shared.Suppot.DataObject
{
    /// <summary>
    /// A subscription as the cloud stores it in a subscription row's bytes: UTF-8 JSON. UserId is
    /// the owner, or the standard map subscription's id for the maps every user gets.
    /// </summary>
    public class SubscriptionObject
    {
        public string Name { get; set; }
        public long UserId { get; set; }
        public string MapTypeIds { get; set; }
        public string MibProductIds { get; set; }
        public bool DesktopDownload { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Null when the bytes are not a subscription.
        /// </summary>
        public static SubscriptionObject Load(byte[] aBytes)
        {
            try
            {
                return JsonConvert.DeserializeObject<SubscriptionObject>(Encoding.UTF8.GetString(aBytes));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
