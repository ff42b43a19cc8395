// Stand-in for the smaller Android namespaces that src/ calls: Android.Locations.LocationManager
// (the stand-in phone has its location providers switched on), Android.Net.Uri (over System.Uri),
// Android.Runtime.ResourceIdManager and Android.Util.ComplexUnitType.
using System;

namespace Android.Locations
{
    public sealed class LocationManager
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";

        internal LocationManager()
        {
        }

        /// <summary>True for the providers the phone has, all switched on in its settings.</summary>
        public bool IsProviderEnabled(string provider) =>
            provider == GpsProvider || provider == NetworkProvider || provider == PassiveProvider;
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly System.Uri _uri;
        readonly string _text;

        Uri(string text)
        {
            _text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out _uri);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public string Scheme => _uri?.Scheme;

        public string Path => _uri == null ? null : System.Uri.UnescapeDataString(_uri.AbsolutePath);

        public override string ToString() => _text;
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>On Android this copies the app's resource ids into the library assemblies'
        /// Resource classes; here no library carries Android resources, so there is nothing to
        /// copy.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5,
    }
}
