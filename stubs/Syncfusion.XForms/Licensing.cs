// Stand-in for Syncfusion.Licensing: the key is kept as given and never validated.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        internal static string RegisteredKey { get; private set; }

        /// <summary>Keeps the key; nothing here validates it or treats it as a licence.</summary>
        public static void RegisterLicense(string licenseKey)
        {
            RegisteredKey = licenseKey;
        }
    }
}
