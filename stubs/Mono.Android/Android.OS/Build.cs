// Stand-in for Android.OS.Build and BuildVersionCodes: the stand-in phone runs Android 13
// (API level 33).
namespace Android.OS
{
    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always 33, unlike Android, which reports the device's level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public enum BuildVersionCodes
    {
        JellyBean = 16,
        JellyBeanMr1 = 17,
        JellyBeanMr2 = 18,
        Kitkat = 19,
        KitkatWatch = 20,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
    }
}
