// Stand-in for Xamarin.Essentials Connectivity: the phone is online over WiFi.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
    }

    public enum NetworkAccess
    {
        Internet
    }

    public enum ConnectionProfile
    {
        WiFi,
        Cellular
    }
}
